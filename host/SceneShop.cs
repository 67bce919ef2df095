// The `shop` scene: only a camera. Its screens are the persistent ArborPaymentsManager (premium currency deals)
// and ArborGachaManager (shown while the shop scene is active), built in BootServices.
using UnityEngine;

namespace Host
{
	public static partial class Game
	{
		static void BuildShop()
		{
			// Tagged MainCamera so Camera.main returns it.
			new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0f, 0f, -10f);
		}
	}
}
