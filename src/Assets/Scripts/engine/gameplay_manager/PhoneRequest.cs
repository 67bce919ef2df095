using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A phone call for PhoneManager: the caller's portrait and the lines, in order.
/// </summary>
public class PhoneRequest
{
	public Sprite portrait;
	public List<DialoguePair> lines;

	public PhoneRequest(Sprite _portrait, List<DialoguePair> _lines)
	{
		portrait = _portrait;
		lines = _lines;
	}
}
