// Stand-in for Unity: the legacy Input class, KeyCode, Touch and Cursor, reading one input state that the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// The keyboard and mouse. The host changes the wanted state between frames; at the start of each frame
	/// the wanted state becomes the current one, so "down"/"up this frame" last exactly one frame.
	/// Mouse buttons are KeyCode.Mouse0..Mouse2.
	/// </summary>
	public static class InputState
	{
		static readonly HashSet<KeyCode> wanted = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> release_next = new HashSet<KeyCode>();
		static Vector2 wanted_mouse = new Vector2(Screen.width / 2f, Screen.height / 2f), wanted_scroll;
		public static Vector2 mouse { get; private set; } = wanted_mouse;
		/// <summary>Scroll wheel movement this frame (y = wheel, 120 per notch as the Input System reports).</summary>
		public static Vector2 scroll { get; private set; }

		public static void Press(KeyCode k) { wanted.Add(k); release_next.Remove(k); }
		public static void Release(KeyCode k) { wanted.Remove(k); release_next.Remove(k); }
		/// <summary>Down in the next frame, up in the frame after.</summary>
		public static void Tap(KeyCode k) { wanted.Add(k); release_next.Add(k); }
		public static void MoveMouse(Vector2 p) { wanted_mouse = p; }
		public static void Scroll(float amount) { wanted_scroll += new Vector2(0f, amount); }

		internal static void BeginFrame()
		{
			before.Clear(); before.UnionWith(held);
			held.Clear(); held.UnionWith(wanted);
			foreach (var k in release_next) wanted.Remove(k);
			release_next.Clear();
			mouse = wanted_mouse;
			scroll = wanted_scroll;
			wanted_scroll = Vector2.zero;
		}

		public static bool Held(KeyCode k) { return held.Contains(k); }
		public static bool Down(KeyCode k) { return held.Contains(k) && !before.Contains(k); }
		public static bool Up(KeyCode k) { return !held.Contains(k) && before.Contains(k); }

		/// <summary>A key name as the host gives it: a KeyCode name (Alpha1, Return...) or an Input System Key name (Digit1, Enter...).</summary>
		public static bool TryParseKey(string name, out KeyCode k)
		{
			if (Enum.TryParse(name, true, out k) && Enum.IsDefined(typeof(KeyCode), k)) return true;
			if (Enum.TryParse(name, true, out InputSystem.Key key) && Enum.IsDefined(typeof(InputSystem.Key), key)) { k = InputSystem.Keyboard.ToKeyCode(key); return k != KeyCode.None; }
			return false;
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.StandIn;

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	/// <summary>Keyboard and mouse from the host's input state; no touchscreen.</summary>
	public static class Input
	{
		public static bool GetKey(KeyCode k) { return InputState.Held(k); }
		public static bool GetKeyDown(KeyCode k) { return InputState.Down(k); }
		public static bool GetKeyUp(KeyCode k) { return InputState.Up(k); }
		public static bool GetMouseButton(int b) { return InputState.Held(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return InputState.Down(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return InputState.Up(KeyCode.Mouse0 + b); }
		public static Vector3 mousePosition { get { return InputState.mouse; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int i) { throw new ArgumentException("Index out of bounds: no touches."); }

		static float Pair(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
		{
			return (InputState.Held(pos) || InputState.Held(pos2) ? 1f : 0f) - (InputState.Held(neg) || InputState.Held(neg2) ? 1f : 0f);
		}
		/// <summary>The default Input Manager axes, unsmoothed; an axis the stand-in doesn't define reads 0.</summary>
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				case "Horizontal": return Pair(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
				case "Vertical": return Pair(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
				case "Jump": return InputState.Held(KeyCode.Space) ? 1f : 0f;
				case "Fire1": return InputState.Held(KeyCode.Mouse0) || InputState.Held(KeyCode.LeftControl) ? 1f : 0f;
				case "Mouse ScrollWheel": return InputState.scroll.y / 1200f;
				default: return 0f;
			}
		}
	}

	public enum CursorMode { Auto, ForceSoftware }
	public static class Cursor
	{
		public static Texture2D texture { get; private set; }
		public static void SetCursor(Texture2D t, Vector2 hotspot, CursorMode mode) { texture = t; }
	}
}
