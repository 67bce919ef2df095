/*
 * Replaces live mouse input for the UI event system with values read from ArborPlaybackBot.
 * Position and the held state come from the current state. Press and release edges come from
 * comparing the current state with the previous one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

public class ArborPlaybackInput : BaseInput
{
	public override Vector2 mousePosition
	{
		get
		{
			return new Vector2(ArborPlaybackBot.GetCurrentState().mouse_pos_x, ArborPlaybackBot.GetCurrentState().mouse_pos_y);
		}
	}

	/// <summary>
	/// The button index is ignored; every button reports the same mouse_down flag.
	/// </summary>
	public override bool GetMouseButton(int button)
	{
		return ArborPlaybackBot.GetCurrentState().mouse_down == 1;
	}

	/// <summary>
	/// True only on the step where mouse_down goes from 0 to 1.
	/// </summary>
	public override bool GetMouseButtonDown(int button)
	{
		return ArborPlaybackBot.GetPreviousState().mouse_down == 0 && ArborPlaybackBot.GetCurrentState().mouse_down == 1;
	}

	public override bool GetMouseButtonUp(int button)
	{
		return ArborPlaybackBot.GetPreviousState().mouse_down == 1 && ArborPlaybackBot.GetCurrentState().mouse_down == 0;
	}
}
