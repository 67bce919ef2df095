/*
 * Starts Unity coroutines on a given owner while that owner is active in the hierarchy. Otherwise
 * it uses a hidden host object, made on first use and kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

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
		// An inactive object cannot run coroutines, so the host takes them instead.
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
