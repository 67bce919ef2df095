/*
 * Drifts a UI element forever around its starting anchored position, gliding for 3 seconds to each
 * random point inside a circle whose radius is 2.5% of the screen height (27 pixels on a
 * 1080-pixel screen).
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBobbleMovement : MonoBehaviour {

	private Vector2 next_pos = Vector2.zero;
	private Vector2 initial_pos;
	private RectTransform rt;

	private void Start() {
		rt = GetComponent<RectTransform>();
		initial_pos = rt.anchoredPosition;
		StartCoroutine(Move());
	}

	private IEnumerator Move(){
		while(true){

			GenerateNextPosition();

			// Each leg starts from the current position, so legs chain without jumps.
			yield return StartCoroutine(MoveToNextPosition(rt.anchoredPosition,next_pos,3));
		}
	}

	private IEnumerator MoveToNextPosition(Vector2 pos, Vector2 dest, float dur_sec){
		float initial_time = Time.time;
		float progress = (Time.time-initial_time)/dur_sec;
		while(progress < 1){
			progress = (Time.time-initial_time)/dur_sec;
			rt.anchoredPosition = Vector2.Lerp(pos,dest, progress);
			yield return null;
		}
		// Progress here is at least 1 and Vector2.Lerp clamps t, so the element lands exactly on
		// dest.
		rt.anchoredPosition = Vector2.Lerp(pos,dest,progress);
	}

	private void GenerateNextPosition(){
		//y is always constant for x/y progress, not sure if the ideal approach...
		next_pos = initial_pos + (UnityEngine.Random.insideUnitCircle*Screen.height*0.025f);
	}
}
