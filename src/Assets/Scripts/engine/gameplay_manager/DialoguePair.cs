/*
 * One spoken line: its text and an optional voice clip to play.
 */
using UnityEngine;

public class DialoguePair
{
	public string text;
	public AudioClip clip;

	public DialoguePair(string _text, AudioClip _clip)
	{
		text = _text;
		clip = _clip;
	}
}
