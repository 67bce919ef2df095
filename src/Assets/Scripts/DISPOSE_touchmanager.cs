/*
 * Each frame logs the touch count and moves tap_sphere to every touch's world point with z forced
 * to 0, so the last touch wins. AnalyzePositions compares a new touch list against the stored
 * static one, logs began or ended, then replaces it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Arbor;

public class DISPOSE_touchmanager : MonoBehaviour
{
  GameObject tap_sphere;
  static List<Vector2> touch_positions = new List<Vector2>();
  void Start()
  {
    // Find returns null if no object has this name.
    tap_sphere = GameObject.Find("tap_sphere");
  }
  void Update()
  {
	  ArborDebug.Log(Input.touchCount);
	  for(int i = 0;i < Input.touchCount; ++i) {
		  Touch tmpfinger = Input.GetTouch(i);
		  Vector3 position_world = Camera.main.ScreenToWorldPoint(tmpfinger.position);
		  position_world = new Vector3(position_world.x, position_world.y, 0);
		  tap_sphere.transform.position = position_world;
		  ArborDebug.Log(tmpfinger.fingerId);
	  }
  }

  void AnalyzePositions(List<Vector2> new_touch_positions){
    // Equal counts log nothing, even when positions changed.
    if (new_touch_positions.Count > touch_positions.Count){
      ArborDebug.Log("TOUCH EVENT : TOUCHES BEGAN");
    } else if (new_touch_positions.Count < touch_positions.Count){
      ArborDebug.Log("TOUCH EVENT : Touches ENDED");
    }

    touch_positions.Clear();
    touch_positions.AddRange(new_touch_positions);
  }
}
