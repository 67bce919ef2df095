/*
 * Coroutine helpers for HTTP GET and POST through UnityWebRequest, plus a wrapper for CalmeTec API
 * calls and a connectivity probe. The public Get and POST methods start coroutines through
 * ArborCoroutine, and the underscored versions can be yielded directly. Each request polls isDone
 * once per frame to report progress, then calls the success or failure callback and writes the
 * outcome into an ArborWebResult that the caller owns. A request is retried only on the statuses
 * 408, 504 and 598. RequestCalmeTec fills shared request fields, serializes the request to JSON
 * and posts it through the string overload of POST.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System;
using Newtonsoft.Json;

public class ArborWeb : MonoBehaviour
{
    /// <summary>
    /// Holds the surviving component. Awake destroys any later duplicate.
    /// </summary>
    private static ArborWeb instance = null;

    /// <summary>
    /// This wrapper takes the progress callback before the failure callback, the reverse of _Get's
    /// order, and swaps them back when forwarding. It fixes max_attempts at five.
    /// </summary>
    public static void Get(string address, DelegateVoidStringByteParam success_callback, DelegateVoidFloatParam progress_callback, DelegateVoidStringParam failure_callback, ArborWebResult result, int timeout=20, bool should_download_texture=true, bool should_download_text=true, bool should_download_data=true)
    {
        ArborCoroutine.ArborStartCoroutine(_Get(address, success_callback, failure_callback, progress_callback, result, max_attempts: 5, timeout, should_download_texture:should_download_texture, should_download_text:should_download_text, should_download_data:should_download_data), null, "ArborWeb");
    }

    /// <summary>
    /// The coroutine yields no value, so the caller reads the outcome from the result object it
    /// passed in.
    /// </summary>
    public static IEnumerator _Get(string address, DelegateVoidStringByteParam success_callback, DelegateVoidStringParam failure_callback, DelegateVoidFloatParam progress_callback, ArborWebResult result, int max_attempts=5, int timeout=20, bool should_download_texture=true, bool should_download_text=true, bool should_download_data=true)
    {
        // A null address ends the coroutine before any request is made, and no callback is
        // invoked.
        if(address == null)
        {
            result = new ArborWebResult();
            result.error = true;
            result.text = "Provided web address was null";
            yield break;
        }

        if(result == null)
        {
            result = new ArborWebResult();
        }

        UnityWebRequest www = null;


        int attempts = 0;
        // After the first pass, www and result are both non-null, so only a retryable status
        // repeats the loop. Example: attempt 1 ends with 504, status_code becomes 504, and attempt
        // 2 starts. A 404 or a success ends the loop.
        while((www == null || result == null || result.status_code == 408 || result.status_code == 504 || result.status_code == 598) && attempts < max_attempts)
        {
            attempts++;

            if(attempts > 1)
            {
                ArborDebug.LogWarning("Attempt #" + attempts + " for [" + address + "]");
            }

            // The using block disposes each request when its attempt ends. www stays assigned,
            // which keeps the loop condition off its null branch.
            using(www = UnityWebRequest.Get(address))
            {
                www.timeout = timeout;

                // The texture handler is what DownloadHandlerTexture.GetContent below needs.
                // Without it the request keeps its default download handler.
                if(should_download_texture)
                {
                    www.downloadHandler = new DownloadHandlerTexture();
                }

                www.SendWebRequest();
                
                // Polls once per frame, and the progress callback fires on every frame until the
                // request completes.
                while(!www.isDone)
                {
                    if(progress_callback != null)
                    {
                        progress_callback(www.downloadProgress);
                    }
                    yield return null;
                }

                // The failure callback runs on every failed attempt, so a retried request can
                // report failure more than once before it succeeds.
                if(www.isNetworkError || www.isHttpError)
                {
                    if(failure_callback != null)
                    {
                        failure_callback(www.error);
                    }

                    if(result != null)
                    {
                        result.Set(error:true, status_code:(int)www.responseCode, text:www.error, data:null, value:-1, _tex:null);
                    }
                }
                else
                {
                    if(success_callback != null)
                    {
                        // The success callback always gets both text and bytes. The
                        // should_download_* flags only shape what is stored in result.
                        success_callback(www.downloadHandler.text, www.downloadHandler.data);
                    }

                    if(result != null)
                    {
                        Texture2D tex = null;
                        if(should_download_texture)
                        {
                            tex = DownloadHandlerTexture.GetContent(www);
                        }

                        byte[] data = null;
                        if(should_download_data)
                        {
                            data = www.downloadHandler.data;
                        }

                        string text = null;
                        if(should_download_text)
                        {
                            text = www.downloadHandler.text;
                        }

                        result.Set(error:false, status_code:(int)www.responseCode, text:text, data:data, value:-1, _tex:tex);
                    }
                    // Success ends the retry loop at once.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// When result is null, the outcome reaches the caller only through the callbacks.
    /// </summary>
    public static void POST(string endpoint, WWWForm parameters, DelegateVoidStringByteParam success_callback, DelegateVoidStringParam failure_callback, DelegateVoidFloatParam progress_callback, ArborWebResult result=null, int timeout=20)
    {
        ArborCoroutine.ArborStartCoroutine(_POST(endpoint, parameters, success_callback, failure_callback, progress_callback, result, timeout:timeout), null, "ArborWeb");
    }

    /// <summary>
    /// Uses the same retry and polling scheme as _Get but posts a WWWForm. Each failed attempt is
    /// logged as an error.
    /// </summary>
    public static IEnumerator _POST(string endpoint, WWWForm parameters, DelegateVoidStringByteParam success_callback, DelegateVoidStringParam failure_callback, DelegateVoidFloatParam progress_callback, ArborWebResult result=null, int max_attempts=5, int timeout=20)
    {
        if(result == null)
        {
            result = new ArborWebResult();
        }

        UnityWebRequest www = null;

        int attempts = 0;
        while(((www == null || result == null || result.status_code == 408 || result.status_code == 504 || result.status_code == 598) && attempts < max_attempts))
        {
            attempts++;

            using(www = UnityWebRequest.Post(endpoint, parameters))
            {
                www.timeout = timeout;
                www.downloadHandler = new DownloadHandlerTexture();

                www.SendWebRequest();

                while(!www.isDone)
                {
                    if(progress_callback != null)
                    {
                        progress_callback(www.downloadProgress);
                    }
                    yield return null;
                }

                if(www.isNetworkError || www.isHttpError)
                {
                    ArborDebug.LogError("[ArborWeb._POST] Failed to reach [" + endpoint + "] error : [" + www.error + "]");
                    if(failure_callback != null)
                    {
                        failure_callback(www.error);
                    }

                    if(result != null)
                    {
                        result.Set(error:true, status_code:(int)www.responseCode, text:www.error, data:null, value:-1, _tex:null);
                    }
                }
                else
                {
                    if(success_callback != null)
                    {
                        success_callback(www.downloadHandler.text, www.downloadHandler.data);
                    }

                    if(result != null)
                    {
                        // Text, bytes and a decoded texture are all stored; no flags limit them on
                        // this path.
                        result.Set(error:false, status_code:(int)www.responseCode, text:www.downloadHandler.text, www.downloadHandler.data, value:-1, _tex: DownloadHandlerTexture.GetContent(www));
                    }

                    break;
                }
            }   
        }

        yield break;
    }

    /// <summary>
    /// Unlike the form overload, its failure callback also receives the response body and the
    /// status code.
    /// </summary>
    public static void POST(string endpoint, string post_data, DelegateVoidStringByteParam success_callback, DelegateVoidStringStringIntParam failure_callback, DelegateVoidFloatParam progress_callback, ArborWebResult result=null, int max_attempts=5, Dictionary<string, string> headers=null, string content_type="application/json")
    {
        ArborCoroutine.ArborStartCoroutine(_POST(endpoint, post_data, success_callback, failure_callback, progress_callback, result, max_attempts, headers, content_type), null, "ArborWeb");
    }

    /// <summary>
    /// Posts a raw string body with caller headers, using the same retry rule as _Get. The failure
    /// callback gets the error, the response text when a download handler exists, and the numeric
    /// status.
    /// </summary>
    public static IEnumerator _POST(string endpoint, string post_data, DelegateVoidStringByteParam success_callback, DelegateVoidStringStringIntParam failure_callback, DelegateVoidFloatParam progress_callback, ArborWebResult result=null, int max_attempts=5, Dictionary<string, string> headers=null, string content_type="application/json")
    {
        if(result == null)
        {
            result = new ArborWebResult();
        }

        UnityWebRequest www = null;

        int attempts = 0;
        while(((www == null || result == null || result.status_code == 408 || result.status_code == 504 || result.status_code == 598) && attempts < max_attempts))
        {
            attempts++;

            if(attempts > 1)
            {
                ArborDebug.LogWarning("Attempt #" + attempts + " for [" + endpoint + "]");
            }

            using(www = UnityWebRequest.Post(endpoint, post_data))
            {
                // A non-empty body replaces the upload handler with the string's raw UTF-8 bytes,
                // so the body is sent as given rather than form-encoded.
                if(post_data != null && post_data.Length > 0)
                {
                    www.uploadHandler =  new UploadHandlerRaw(new UTF8Encoding().GetBytes(post_data));
                }
                
                www.timeout = 20;

                // Caller headers are applied first, so any Content-Type among them is overwritten
                // by content_type below.
                if(headers != null)
                {
                    foreach(string key in headers.Keys)
                    {
                        www.SetRequestHeader(key, headers[key]);
                    }
                }

                www.SetRequestHeader("Content-Type", content_type);

                www.SendWebRequest();

                while(!www.isDone)
                {
                    if(progress_callback != null)
                    {
                        progress_callback(www.downloadProgress);
                    }
                    yield return null;
                }

                if(www.isNetworkError || www.isHttpError)
                {
                    if(failure_callback != null)
                    {
                        // If downloadHandler is null, the body argument passed here is null.
                        failure_callback(www.error, www.downloadHandler?.text, (int)www.responseCode);
                    }

                    if(result != null)
                    {
                        result.Set(error:true, status_code:(int)www.responseCode, text:www.error, data:null, value:-1, _tex:null);
                    }
                }
                else
                {
                    if(success_callback != null)
                    {
                        success_callback(www.downloadHandler.text, www.downloadHandler.data);

                    }

                    if(result != null)
                    {
                        // No texture is decoded on this path.
                        result.Set(error:false, status_code:(int)www.responseCode, text:www.downloadHandler.text, www.downloadHandler.data, value:-1, _tex:null);
                    }

                    break;
                }
            }   
        }

        yield break;
    }

    /// <summary>
    /// Sends one CalmeTec API call as a JSON POST to a fixed endpoint. The request object is filled
    /// in place with its class name, token, project code and a UTC timestamp. It is then serialized
    /// whole, so every public field becomes part of the body.
    /// </summary>
    public static void RequestCalmeTec(CalmeTecHTTPRequest request, DelegateVoidStringByteParam success_callback=null, DelegateVoidStringStringIntParam failure_callback=null)
    {
        // Missing authorization is only logged; the request is still sent.
        if(request.NeedsAuth() && !ArborAuthManager.IsAuthorized())
        {
            ArborDebug.LogError("[ArborWeb] Request [" + request.GetType().Name + "] requires auth, but we are not yet initialized or do not have it.");
        }

        string endpoint = "https://calmetec-api.example/default";

        // The body's type field is the runtime class name, for example CalmeTecPingRequest.
        request.type = request.GetType().Name;

        // Without a stored token, the jwt field keeps its default value from the request class.
        if(ArborAuthManager.GetAuthJWT() != null)
        {
            request.jwt = ArborAuthManager.GetAuthJWT();
        }

        // An empty project code leaves game_id at its default value.
        if(ArborConfig.GetCurrentProjectShortcode() != "")
        {
            request.game_id = ArborConfig.GetCurrentProjectShortcode();
        }

        request.timestamp = System.DateTime.UtcNow.ToString();

        // The wrapped failure callback handles a 401 by clearing the stored token through
        // ArborAuthManager. It then logs the failure and forwards it to the caller's callback, if
        // one was given.
        POST(endpoint, JsonConvert.SerializeObject(request ), success_callback: success_callback, failure_callback: delegate(string s, string ss, int status_code)
            {
                if(status_code == 401)
                {
                    ArborAuthManager.ClearAuthJWT();
                }
                ArborDebug.LogWarning("CalmeTec Request Failure [" + s + "] [" + ss + "] [" + status_code + "]");

                if(failure_callback != null)
                {
                    failure_callback(s, ss, status_code);
                }
            }, 
            progress_callback:null, 
            result:null, 
            max_attempts: 5, 
            headers:null, 
            content_type:"application/json");

    }

    /// <summary>
    /// Keeps a single ArborWeb: a second instance destroys its whole GameObject and returns before
    /// the persistence call.
    /// </summary>
    void Awake()
    {
        if(instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        ArborGameObject.DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Probes connectivity with a ping request. When the coroutine finishes, result.text holds
    /// "True" or "False" for the caller to read.
    /// </summary>
    public static IEnumerator IsConnectedToInternet(ArborWebResult result)
    {
        if(result == null)
        {
            result = new ArborWebResult();
        }

        if(result == null)
        {
            ArborDebug.LogError("[ArborWeb.IsConnectedToInternet] Please provide a non-null ArborWebResult parameter.");
            yield break;
        }

        // Null means no answer yet; the loop below waits until a callback replaces it.
        result.text = null;
        RequestCalmeTec(new CalmeTecPingRequest(), 
                        success_callback: delegate(string s, byte[] b)
                            {
                                result.text = true.ToString();
                            }, 
                        failure_callback: delegate(string s, string b, int i)
                            {
                                result.text = false.ToString();
                            });

        // The first callback to fire ends the wait. A first failed attempt therefore gives
        // "False", and a later successful retry can overwrite it with "True" after this coroutine
        // has ended.
        while(result.text == null)
        {
            yield return null;
        }

        yield break;
    }
}
