using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Coroutines that any code can start. The plain, Alt and Lightweight starters run on a hidden persistent
// host, in Unity's frame loop; the "2" starters (ArborCoroutine_Sim.cs) belong to a MonoBehaviour and
// advance once per simulation tick.
public static partial class ArborCoroutine
{
	class ArborCoroutineHost : MonoBehaviour { }

	static ArborCoroutineHost host;

	static MonoBehaviour Host()
	{
		if (host == null)
		{
			GameObject g = new GameObject("_ArborCoroutineHost");
			ArborGameObject.DontDestroyOnLoad(g);
			host = g.AddComponent<ArborCoroutineHost>();
		}
		return host;
	}

	static MonoBehaviour Runner(MonoBehaviour owner)
	{
		return owner != null && owner.gameObject.activeInHierarchy ? owner : Host();
	}

	public static Coroutine ArborStartCoroutine(IEnumerator routine, MonoBehaviour owner = null, string tag = "")
	{
		return Runner(owner).StartCoroutine(routine);
	}

	public static Coroutine ArborStartCoroutineAlt(IEnumerator routine, MonoBehaviour owner = null, string tag = "")
	{
		return Runner(owner).StartCoroutine(routine);
	}

	// Fire and forget, for many parallel jobs such as downloads.
	public static void ArborStartCoroutineLightweight(IEnumerator routine)
	{
		Host().StartCoroutine(routine);
	}
}
