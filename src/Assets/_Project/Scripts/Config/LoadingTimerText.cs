/*
 * Displays the wall-clock time since Start as hh:mm:ss every frame. Days are not shown, so the
 * hours wrap after 24.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTimerText : MonoBehaviour {
	private Text t;
	private System.DateTime start_dt;

	void Start () {
		start_dt = System.DateTime.Now;
		t = GetComponent<Text>();
	}

	void Update () {
		System.TimeSpan ts = System.DateTime.Now - start_dt;
		t.text = ts.ToString("hh\\:mm\\:ss");
	}
}
