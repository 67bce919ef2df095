/*
 * Keeps player settings in one static JSON object, saves it to a per-user file on the device and
 * mirrors it to a cloud sync request. Each setter changes the JSON and then snapshots it as text
 * with RequestCommitDataToDevice. Update counts down a one-second throttle, and when it runs out
 * ExecuteCommit writes the latest snapshot to disk and, once the cloud load has finished, sends it
 * to the cloud. The first instance's Awake loads the device file, and a later user-identity event
 * replaces the in-memory data with the cloud copy. Values use fixed forms: bools as "T" or "F",
 * vectors as comma-separated invariant-culture text, dates as UTC text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class ArborPlayerPrefs : MonoBehaviour
{
    /// <summary>
    /// The whole store; Initialize replaces it outright, so a child returned earlier by
    /// GetJsonObject belongs to the old tree afterwards.
    /// </summary>
    private static JObject _data = new JObject();
    /// <summary>
    /// Latest serialized snapshot waiting to be written; Initialize fills it, so it stays null only
    /// before the first load.
    /// </summary>
    private static string data_to_commit = null;
    /// <summary>
    /// Seconds left before the next commit may run; starting at 1 means nothing is written in the
    /// first second after loading.
    /// </summary>
    private static float commit_throttle_timer = 1f;
    /// <summary>
    /// Gates cloud uploads in ExecuteCommit; it is set after the cloud load either succeeds or
    /// fails, so a failed load still lets later commits reach the cloud.
    /// </summary>
    private static bool cloud_init_finished = false;
    /// <summary>
    /// Snapshot last acknowledged by the cloud; a snapshot with equal text is skipped entirely,
    /// including the local file write.
    /// </summary>
    private static string last_commit = null;
    
    // Should be called once internally upon the game's startup.
    public static void Initialize(string json_data)
    {
        ArborDebug.Log("ID ISSUE initializing ArborPlayerprefs");

        // Null, empty or two-character input such as "{}" becomes an empty object before parsing.
        if (json_data == null || json_data.Length <= 2)
        {
            json_data = "{}";
        }
        
        _data = JObject.Parse(json_data);

        // Initialize runs again on every cloud load, so without this check each load would add
        // another handler.
        if (on_post_user_identity_established_subscription == null)
        {
            on_post_user_identity_established_subscription = ArborEventBus.Subscribe<EventPostUserIdentityEstablished>(_OnEventPostUserIdentityEstablished);
        }

        // Queues the freshly loaded data, so the next commit writes it to the device file,
        // creating that file on a first run.
        RequestCommitDataToDevice();
    }

    private static void _OnEventPostUserIdentityEstablished(EventPostUserIdentityEstablished e)
    {
        InitializeFromCloud();
    }

    public static void InitializeFromDisk()
    {
        ArborDebug.Log("[ArborPlayerPrefs.InitializeFromDisk] Initialization From Disk Beginning.");
        
        string device_path = GetDeviceFilepath();
        string preload = "{}";
        if (File.Exists(device_path))
        {
            preload = File.ReadAllText(device_path);
        }
        
        Initialize(preload);
        
        ArborDebug.Log("[ArborPlayerPrefs.InitializeFromDisk] Initialization From Disk Finished.");
    }

    public static void InitializeFromCloud()
    {
        // Holds back cloud uploads while the load is pending, so local data is not sent before the
        // cloud copy arrives.
        cloud_init_finished = false;
        // The reply text is treated as the complete store and passed to Initialize, which replaces
        // _data and queues a local write.
        ContactArborCloudSync(
            "{}", 
            delegate(string msg, byte[] _)
            {
                Initialize(msg);
                ArborDebug.Log("CLOUD SYNC2 Success [" + msg + "]");
                cloud_init_finished = true;
                ArborEventBus.Publish(new EventCloudCommitFinished());
            },
            delegate(string error, string msg, int code)
            {
                ArborDebug.Log("CLOUD SYNC2 Failure [" + error + "] [" + msg + "]");
                cloud_init_finished = true;
            }
        );
    }

    public static string GetDeviceFilepath(string user_id = null)
    {
        if (user_id == null)
        {
            return Application.persistentDataPath + "/ " + ArborUserManager.GetUserID() + "_arbor_player_prefs.json";
        }
        else
        {
            return Application.persistentDataPath + "/ " + user_id + "_arbor_player_prefs.json";
        }
    }
    
    public static void RequestCommitDataToDevice()
    {
        // Serializes the whole store at the moment of the call; every setter ends here, so each
        // change re-serializes everything.
        data_to_commit = _data.ToString();
    }

    private static void ExecuteCommit()
    {
        if (commit_throttle_timer > 0)
        {
            return;
        }
        
        // The reset comes before the null and duplicate checks, so there is at most one commit
        // attempt per second, even when nothing is written.
        commit_throttle_timer = 1f;

        if (data_to_commit == null)
        {
            return;
        }
        
        if(last_commit == data_to_commit)
        {
            return;
        }

        // A failed local write is ignored, and the cloud step below still runs.
        try
        {
            // Commit to local device.
            File.WriteAllText(GetDeviceFilepath(), data_to_commit);
        }
        catch (System.Exception)
        {
        }

        if(cloud_init_finished)
        {
            // This local copy lets the success callback record exactly the text that was sent,
            // even if data_to_commit changes before the reply arrives.
            string sent_data = data_to_commit;
            ContactArborCloudSync(
                sent_data,
                delegate(string msg, byte[] _)
                {
                    last_commit = sent_data;
                },
                delegate(string error, string msg, int code)
                {
                    ArborDebug.LogError("CLOUD SYNC Failure [" + error +"] [" + msg + "]");
                }
            );
        }
    }
    
    public static void ContactArborCloudSync(string json_data, DelegateVoidStringByteParam success_callback = null, DelegateVoidStringStringIntParam failure_callback = null)
    {
        ArborWeb.RequestCalmeTec(new CalmeTecSyncRequest(json_data), success_callback, failure_callback);
    }
    
    public static bool HasKey(string key)
    {
        return _data.ContainsKey(key);
    }
    
    public static void DeleteKey(string key)
    {
        if(_data.ContainsKey(key))
        {
            _data.Remove(key);
            RequestCommitDataToDevice();
        }
    }

    public static void DeleteAll()
    {
        if(_data != null)
        {
            _data = new JObject();
            RequestCommitDataToDevice();
        }
    }
    
    /// Typesafe getters
    
    public static float GetFloat(string key, float default_val = 0f)
    {
        // A present key holding non-numeric text makes ToObject throw instead of returning
        // default_val.
        if(_data.ContainsKey(key)) return _data[key].ToObject<float>();
        return default_val;
    }
    
    public static int GetInt(string key, int default_val = 0)
    {
        if(_data.ContainsKey(key)) return _data[key].ToObject<int>();
        return default_val;
    }
    
    public static bool GetBool(string key, bool default_val)
    {
        string v = "";
        // A missing key leaves v empty, so it matches neither marker; any value other than exactly
        // "T" or "F" also falls back to default_val.
        if(_data.ContainsKey(key)) v = _data[key].ToObject<string>();
        
        if(v == "T")
        {
            return true;
        } 
        else if(v == "F")
        {
            return false;
        }
        
        return default_val;
    }
    
    public static string GetString(string key, string default_val = "")
    {
        if(_data.ContainsKey(key)) return _data[key].ToObject<string>();
        return default_val;
    }
    
    public static System.DateTime GetDateTime(string key, System.DateTime default_val)
    {
        if(_data.ContainsKey(key))
        {
            // Parses the zone-less UTC text written by SetDateTime; AssumeUniversal reads it as
            // UTC, and the result comes back converted to local time.
            return System.DateTime.Parse(_data[key].ToObject<string>(),CultureInfo.InvariantCulture,DateTimeStyles.AssumeUniversal);
        }
        return default_val;
    }
    
    // Vector3 functions
    public static Vector3 GetVector3(string key, Vector3 default_val)
    {
        if(_data.ContainsKey(key)) 
        {
            string v = _data[key].ToObject<string>();
            
            string[] comps = v.Split(',');
            
            // For example, "1,2,3" splits into three parts, while "1,2" gives two and falls back
            // to default_val.
            if(comps.Length != 3)
            {
                Debug.LogError("[ArborPlayerPrefs.GetVector3] Found corrupted vector3 string [" + v + "]");
                return default_val;
            }
            
            return new Vector3(
                float.Parse(comps[0],CultureInfo.InvariantCulture),
                float.Parse(comps[1],CultureInfo.InvariantCulture),
                float.Parse(comps[2],CultureInfo.InvariantCulture)
                );
        }
        return default_val;
    }

    public static JObject GetJsonObject(string key)
    {
        if (!_data.ContainsKey(key))
        {
            return null;
        }

        // Returns the stored child itself, so edits to it change _data without queuing a commit; a
        // stored value that is not an object yields null.
        JObject ret = _data[key] as JObject;
        return ret;
    }
    
    ////
    /// Typesafe setters
    
    // Float
    public static void SetFloat(string key, float val)
    {
        if(_data.ContainsKey(key))
        {
            // An unchanged value returns early, which avoids a re-serialization; a stored value
            // that cannot convert to float throws here.
            if(_data[key].Value<float>() == val) return;
        }
            
        _data[key] = val;
        RequestCommitDataToDevice();
    }
    
    // Bool - we force storing bool as a string to prevent malformed data.
    public static void SetBool(string key, bool val)
    {
        if(val) 
        {
            _data[key] = "T";
        } 
        else
        {
            _data[key] = "F";
        }
        
        RequestCommitDataToDevice();
    }
    
    // Vector3
    public static void SetVector3(string key, Vector3 v)
    {
        // Example: (1.5, 0, -2) is stored as "1.5,0,-2", the exact form GetVector3 splits and
        // parses.
        string res = v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture);
        _data[key] = res;
        RequestCommitDataToDevice();
    }
    
    // Int
    public static void SetInt(string key, int val)
    {
        if(_data.ContainsKey(key))
        {
            // Same early return as SetFloat; a stored value that cannot convert to int throws.
            if(_data.Value<int>(key) == val) return;
        }
        
        _data[key] = val;
        RequestCommitDataToDevice();
    }

    // String
    public static void SetString(string key, string val)
    {
        _data[key] = val;
        RequestCommitDataToDevice();
    }
    
    // Datetime
    public static void SetDateTime(string key, System.DateTime val)
    {
        // Converted to UTC before formatting with the invariant culture, which gives zone-less
        // month/day/year text that GetDateTime reads back with AssumeUniversal.
        string value = val.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
        _data[key] = value;
        RequestCommitDataToDevice();
    }

    public static void SetJsonObject(string key, JObject val)
    {
        _data[key] = val;
        RequestCommitDataToDevice();
    }
    
    ////
    /// Update loop
    
    private static ArborPlayerPrefs instance;
    private static Subscription<EventPostUserIdentityEstablished> on_post_user_identity_established_subscription = null;
    
    void Awake()
    {
        // Keeps a single instance across scene loads; a later copy destroys its whole GameObject
        // before it can reload data.
        if (instance != null && instance != this) 
        {
            Destroy(this.gameObject);
            return;
        } 
        instance = this;
        ArborGameObject.DontDestroyOnLoad(this.gameObject);
        // The disk load runs before AnnounceIdentity, and the Initialize it reaches also registers
        // the identity subscription that starts the cloud load.
        InitializeFromDisk();
        ArborUserManager.AnnounceIdentity();
    }

    void Update()
    {
        // Until the config is initialized the timer stays frozen and nothing is committed.
        if (!ArborConfig.IsInitialized())
        {
            return;
        }
        
        // The timer counts down by scaled frame time, so at 60 fps about 60 frames pass; the
        // commit then runs on the first frame after it reaches zero, and that commit resets it to
        // 1.
        if (commit_throttle_timer > 0)
        {
            commit_throttle_timer -= Time.deltaTime;
        }
        else
        {
            ExecuteCommit();
        }
    }
}
