/*
 * Shows queued splash images one at a time through a single persistent manager. CreateRequest is
 * static and only enqueues, so requests made before any manager exists wait until one runs. Update
 * starts DoSplash for the next request only while none is showing. DoSplash slides the image in
 * from the left while fading it in, holds it for the length of its voice clip, slides it out to
 * the right while fading it out, then runs the request's callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SplashRequest
{
	public string image_id;
	public string audio_id;
	public System.Action finished_callback;
	public SplashRequest(string _image_id, string _audio_id, System.Action _finished_callback)
	{
		image_id = _image_id;
		audio_id = _audio_id;
		finished_callback = _finished_callback;
	}
}
public class SplashManager : MonoBehaviour
{
	static Queue<SplashRequest> _request_queue = new Queue<SplashRequest>();
	/// <summary>
	/// Awake destroys any later copy, so only the first manager drains the queue.
	/// </summary>
	static SplashManager instance;
    RectTransform image_rt;
	CanvasGroup cg;

	bool showing = false;
	public static void CreateRequest(string _image_id, string _audioclip_id, System.Action finished_callback = null)
	{
		ArborDebug.Log("CREATING SPLASH REQUEST : "+_image_id);
		_request_queue.Enqueue(new SplashRequest(_image_id, _audioclip_id, finished_callback));
	}
    void Awake()
    {
		if (instance != null && instance != this) 
		{
			Destroy(this.gameObject);
			return;
		} 
		else 
		{
			instance = this;
		}
		ArborGameObject.DontDestroyOnLoad(this.gameObject);
		image_rt = this.transform.FindDescendentWithName("splash_image").GetComponent<RectTransform>();
		cg = GetComponent<CanvasGroup>();
    }

    void Update()
	{
		// StartCoroutine runs DoSplash up to its first yield at once, so showing is already true
		// before the next frame.
		if(!showing && _request_queue.Count > 0)
		{
			SplashRequest r = _request_queue.Dequeue();
			StartCoroutine(DoSplash(r));
		}
		if(!showing)
		{
			// While idle the canvas stays invisible and does not block raycasts.
			cg.alpha = 0;
			cg.blocksRaycasts = false;
		}
	}
    
    IEnumerator DoSplash(SplashRequest request)
    {
		if(showing)
		{
			yield break;
		}
		showing = true;
        yield return new WaitForSeconds(0.1f);
        
        Vector2 initial_pos = Vector2.left*(float)Screen.width*0.25f;
		Vector2	middle_pos = Vector2.zero;
		Vector2 end_pos = Vector2.right*(float)Screen.width*0.25f;
        float slide_duration_sec = 0.25f;
         float exhibit_duration_sec = 0.25f;

		Sprite s = ArborConfig.DBSprite(request.image_id, "db_img");

		image_rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		// Scales by 0.95 until the image fits 1500 by 750 with its aspect kept; for example, 2000
		// by 1000 takes six steps to reach about 1470 by 735.
		while(image_rt.sizeDelta.x > 1500 || image_rt.sizeDelta.y > 750)
		{
			image_rt.sizeDelta = image_rt.sizeDelta*0.95f;
		}
		image_rt.GetComponent<Image>().sprite = s;

		AudioClip a = ArborConfig.DBClip(request.audio_id, "db_aud");
		ArborAudioManager2.RequestVocal(a);
		// Without a clip the hold stays at 0.25 seconds; with one it lasts the clip length plus
		// 0.1 seconds.
		if(a != null)
		{
			exhibit_duration_sec = a.length+0.1f;
		}

		float initial_time = Time.time;
        float progress = (Time.time-initial_time)/slide_duration_sec;
        while(progress < 1.0f){
            progress = (Time.time-initial_time)/slide_duration_sec;
            image_rt.anchoredPosition = Vector2.Lerp(initial_pos, middle_pos, progress);
            
        	cg.alpha = progress;   
            yield return null;
        }
        // Sets the exact end position and alpha, since the last loop frame can stop at any
        // progress of 1 or above.
        image_rt.anchoredPosition = Vector2.Lerp(initial_pos, middle_pos, 1.0f);
		cg.alpha = 1;
        
        yield return new WaitForSeconds(exhibit_duration_sec);
        
        initial_time = Time.time;
        progress = (Time.time-initial_time)/slide_duration_sec;
        while(progress < 1.0f){
            progress = (Time.time-initial_time)/slide_duration_sec;
            image_rt.anchoredPosition = Vector2.Lerp(middle_pos, end_pos, progress);
            
        	cg.alpha = 1.0f-progress;
            yield return null;
        }
        image_rt.anchoredPosition = Vector2.Lerp(middle_pos, end_pos, 1.0f);
		cg.alpha = 0;
		// Cleared before the callback, so a request the callback enqueues can start on the next
		// Update.
		showing = false;
		if(request.finished_callback != null)
		{
			request.finished_callback();
		}
    }
}
