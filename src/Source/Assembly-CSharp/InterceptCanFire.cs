/*
 * Abstract Unity component that maps a list of targets to another list.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InterceptCanFire : MonoBehaviour {
	public abstract List<ArborTarget> InterceptTargets(List<ArborTarget> targets);
}
