using System.Collections.Generic;
using UnityEngine;

// A component beside CanFire / CanFireBuffArea that rewrites the target list of each volley before it is fired.
public abstract class InterceptCanFire : MonoBehaviour {
	public abstract List<ArborTarget> InterceptTargets(List<ArborTarget> targets);
}
