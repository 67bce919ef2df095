using UnityEngine;

/// <summary>
/// One line of a phone call: the text to show and the clip to play with it (may be null).
/// </summary>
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
