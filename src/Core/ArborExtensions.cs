/*
 * Extension helpers that search Transform hierarchies by name or by component. Also helpers that
 * add or remove collection items only when needed.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ArborExtensions
{
	// Depth-first search below t; null when nothing matches.
	public static Transform FindDescendentWithName(this Transform t, string name)
	{
		if (t == null)
			return null;
		// Each child is checked before its own subtree is searched. So a match deep under an
		// earlier child is returned before a direct child that comes later.
		foreach (Transform child in t)
		{
			if (child.name == name)
				return child;
			Transform found = child.FindDescendentWithName(name);
			if (found != null)
				return found;
		}
		return null;
	}

	// t itself, then its parents.
	public static Transform FindAncestorWithName(this Transform t, string name)
	{
		for (Transform current = t; current != null; current = current.parent)
		{
			if (current.name == name)
				return current;
		}
		return null;
	}

	public static T FindAncestorWithComponent<T>(this Transform t) where T : Component
	{
		for (Transform current = t; current != null; current = current.parent)
		{
			T component = current.GetComponent<T>();
			if (component != null)
				return component;
		}
		return null;
	}

	// Searches the whole object that t belongs to: the ancestor directly under root_container_name (or the root).
	public static Transform FindFamilyMemberWithName(this Transform t, string name, string root_container_name)
	{
		Transform family_root = t;
		// Climbs until the parent is the container or there is no parent. E.g. with hand under arm
		// under player under the container, the family root is player.
		while (family_root.parent != null && family_root.parent.name != root_container_name)
			family_root = family_root.parent;
		if (family_root.name == name)
			return family_root;
		return family_root.FindDescendentWithName(name);
	}

	public static void AddIfMissing<T>(this ICollection<T> collection, T item)
	{
		// The check keeps lists free of duplicates; a set's Add already ignores them.
		if (!collection.Contains(item))
			collection.Add(item);
	}

	public static void RemoveIfPresent<T>(this ICollection<T> collection, T item)
	{
		if (collection.Contains(item))
			collection.Remove(item);
	}

	public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items)
	{
		return new HashSet<T>(items);
	}
}
