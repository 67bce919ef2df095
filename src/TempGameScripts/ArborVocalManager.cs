/*
 * Plays character voice lines through ArborAudioManager2 and counts how many vocals are still
 * running, each for its clip's length. PlayVocal plays one named clip. PlayGameplayVocal picks
 * from comma-separated choices stored per unit type and event, in a table loaded from a database
 * whenever the configuration refreshes. Awake must run first so that the refresh callback is
 * registered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

public class ArborVocalManager : MonoBehaviour
{
	private static ArborVocalManager instance;
	/// <summary>
	/// Goes up when a vocal starts and down after its length has passed, so overlapping vocals are
	/// all counted.
	/// </summary>
	private static int ongoing_vocals = 0;

	/// <summary>
	/// Keyed by unit type id, then by vocal id. Each value is a comma-separated list of clip keys.
	/// </summary>
	private static Dictionary<int, Dictionary<string,string>> gameplay_vocal_data = new Dictionary<int, Dictionary<string,string>>();


	public static void PlayVocal(string key, string sheet_name, string character_name){
		AudioClip vocal = ArborConfig.DBClip(key, sheet_name);
		if(vocal == null){
			ArborDebug.LogWarning("[ArborVocalManager] Failed to play clip with key : " + key + " sheet_name : " + sheet_name + " for character : " + character_name);
			return;
		}

		PlayClip(vocal);
	}

    /// <summary>
    /// Expects a non-null clip. Returns the clip length in seconds, which PlayGameplayVocal passes
    /// back to its caller.
    /// </summary>
    private static float PlayClip(AudioClip vocal){
    	ArborAudioManager2.RequestVocal(vocal);
    	float length = vocal.length;
    	ArborCoroutine.ArborStartCoroutine(ConcludeVocalAfterSeconds(vocal.length));
    	return length;
    }

	private static IEnumerator ConcludeVocalAfterSeconds(float sec){
		//for now, just wait sec
		ongoing_vocals++;

		// WaitForSeconds uses scaled time, so the count holds while timeScale is 0.
		yield return new WaitForSeconds(sec);

		ongoing_vocals--;
	}

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;

		ArborGameObject.DontDestroyOnLoad(this.gameObject);

		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
	}

	void _OnConfigRefreshed(){
        // Each refresh replaces the whole table rather than merging into it.
        gameplay_vocal_data = ArborConfig.ParseLargeDatabase("gameplay_vocals_eng", 702, 900);
    }

	void Update()
	{
	}

	public static float PlayGameplayVocal(int unit_type_id, string vocal_id, float chances_of_playing=1.0f){
		// ensure vocal played rarely as needed such as for repeating events

		float chance_roll = Random.Range(0.0f, 1.0f);
		// Random.Range includes both ends for floats, so a chance of 1 always plays. A chance of
		// 0.25 passes about one call in four.
		if( chance_roll > chances_of_playing ){
			return 0.0f;
		}

		if(!gameplay_vocal_data.ContainsKey(unit_type_id)){
			return 0.0f;
		}
		if(!gameplay_vocal_data[unit_type_id].ContainsKey(vocal_id)){
			return 0.0f;
		}

		// An empty entry becomes one blank choice, which is rejected after the pick.
		List<string> choices = new List<string> (gameplay_vocal_data[unit_type_id][vocal_id].Split(','));
		if(choices.Count <= 0)
			return 0.0f;

		// The choice is keyed by unit and vocal ids. For example, unit 3 and vocal hit give
		// gameplay_vocal_3_hit.
		string res = ArborRandom.ChooseNextDiscoverable(choices, "gameplay_vocal_"+unit_type_id.ToString()+"_"+vocal_id);

		if( res == null || res.Trim() == "" )
			return 0.0f;

        // Returns the played length. Every path that plays nothing returns 0.
        return PlayClip(ArborConfig.GetClip(res, "gameplay_vocals_eng"));
	}

}
