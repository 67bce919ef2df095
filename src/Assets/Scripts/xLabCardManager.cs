using UnityEngine;

public class LabCardManager : MonoBehaviour
{
	// CONFIGURATION VARIABLES ===================================================

	// CLASS STORAGE VARIABLES ===================================================

	// CLASS UTILITY FUNCTIONS ===================================================

	// CLASS CALLBACK FUNCTIONS ==================================================
	void Start() {
	}

	// Update is called once per frame
	void Update () {
		if(ArborConfig.IsInitialized() == false) {
			return;
		}

		ArborUIManager.ExistsAnyView();
	}

}
