/*
 * Shows a database sprite as a mesh background with a slight wobble. Enabling moves it to the
 * origin and waits for the config refresh callback. Setup then builds the mesh once and
 * unregisters itself.
 */
using UnityEngine;

public class BackgroundFromSpreadsheet : MonoBehaviour {
	public string db_key;
	public string sheet_name;

	void OnEnable() {
		this.transform.position = Vector3.zero;
		ArborConfig.RegisterOnRefreshedCallback(Setup);
	}

	void OnDisable() {
		ArborConfig.UnRegisterOnRefreshedCallback(Setup);
	}

	void Setup() {
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if (mr == null) mr = gameObject.AddComponent<MeshRenderer>();

		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf == null) mf = gameObject.AddComponent<MeshFilter>();

		YMeshUtilities.GetAndApplyMeshFromSprite(ArborConfig.DBSprite(db_key, sheet_name), 1.0f, mr, mf);

		ArborConfig.UnRegisterOnRefreshedCallback(Setup);
	}

	void Update() {
		Animate();
	}

	float radius = 0.1f;
	float distance = 1.0f;
	float speed = 1.0f;

	void Animate() {
		// Aims at a point one unit ahead that circles with radius 0.1. This tilts the object about
		// 5.7 degrees and completes a loop every 2π/speed, about 6.3 seconds.
		Vector3 target = this.transform.position + Vector3.forward * distance + new Vector3(Mathf.Cos(Time.time * speed), Mathf.Sin(Time.time * speed), 0.0f) * radius;
		Quaternion new_rot = new Quaternion();
		new_rot.SetLookRotation(target - this.transform.position, Vector3.up);
		this.transform.rotation = new_rot;
	}
}
