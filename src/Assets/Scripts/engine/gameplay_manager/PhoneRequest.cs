/*
 * A phone call: a portrait to show and the dialogue lines spoken in order.
 */
using System.Collections.Generic;
using UnityEngine;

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
