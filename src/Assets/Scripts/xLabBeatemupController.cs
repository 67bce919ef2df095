using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LabBeatemupController : MonoBehaviour
{
	// CONFIGURATION VARIABLES ===================================================

	// CLASS STORAGE VARIABLES ===================================================

	// CLASS UTILITY FUNCTIONS ===================================================

	// CLASS CALLBACK FUNCTIONS ==================================================
	void Start() {
		StartCoroutine(Initialize());
	}
	IEnumerator Initialize() {
		while(ArborConfig.IsInitialized() == false) {
			yield return null;
		}
		GameplayCamera.Create();
		LabGameplayController._CreateNewDefaultArea();
		yield return null;

		GameObject player = UnitLuaProxy._Create(10, 5, 5, true, "player");
		player.AddComponent<UnitNavigationController>();
	}

	// Update is called once per frame
	void Update () {

	}

}
