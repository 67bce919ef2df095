using UnityEngine;

public static class ArborGameObject
{
	// Keeps a singleton manager alive across scene loads.
	public static void DontDestroyOnLoad(GameObject g)
	{
		Object.DontDestroyOnLoad(g);
	}
}
