// Stand-in for Unity's Input System package: a keyboard and a mouse that read the host's input state; no gamepad, no touchscreen.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
	public enum Key
	{
		None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
		Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
		NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter,
		F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
	}

	public class InputControl
	{
		public string name { get; protected set; } = "";
		/// <summary>Whether the control (or any control of a device) is away from its default.</summary>
		public virtual bool IsActuated(float threshold = 0f) { return false; }
	}
	public abstract class InputControl<T> : InputControl where T : struct
	{
		public abstract T ReadValue();
	}

	/// <summary>
	/// No device here overrides IsActuated, so Keyboard.current.IsActuated() and
	/// Mouse.current.IsActuated() always return false. In the Input System, a device counts as
	/// actuated when any of its controls is.
	/// </summary>
	public class InputDevice : InputControl { }

	public class Keyboard : InputDevice
	{
		public static Keyboard current { get; } = new Keyboard();
		readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
		Keyboard() { name = "Keyboard"; }
		public KeyControl this[Key key]
		{
			get
			{
				if (!keys.TryGetValue(key, out var c)) keys[key] = c = new KeyControl(ToKeyCode(key));
				return c;
			}
		}
		/// <summary>The legacy KeyCode of an Input System key (KeyCode.None if the stand-in has no such key).</summary>
		public static KeyCode ToKeyCode(Key key)
		{
			string n = key.ToString();
			if (n.StartsWith("Digit")) n = "Alpha" + n.Substring(5);
			else if (key == Key.Enter) n = "Return";
			else if (key == Key.NumpadEnter) n = "KeypadEnter";
			else if (key == Key.Backquote) n = "BackQuote";
			else if (n.EndsWith("Ctrl")) n = n.Replace("Ctrl", "Control");
			return Enum.TryParse(n, out KeyCode k) ? k : KeyCode.None;
		}
	}

	public class Pointer : InputDevice
	{
		public Vector2Control position { get; } = new Vector2Control(() => InputState.mouse);
	}

	public class Mouse : Pointer
	{
		public static Mouse current { get; } = new Mouse();
		Mouse() { name = "Mouse"; }
		public Vector2Control scroll { get; } = new Vector2Control(() => InputState.scroll);
	}

	/// <summary>No gamepad is ever connected: current is null and all is empty.</summary>
	public class Gamepad : InputDevice
	{
		public static Gamepad current { get { return null; } }
		public static IReadOnlyList<Gamepad> all { get; } = new Gamepad[0];
		Gamepad() { }
		public StickControl leftStick { get; } = new StickControl(() => Vector2.zero);
		public StickControl rightStick { get; } = new StickControl(() => Vector2.zero);
		public ButtonControl aButton { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl bButton { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl xButton { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl yButton { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl leftShoulder { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl rightShoulder { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl leftTrigger { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl rightTrigger { get; } = new ButtonControl(KeyCode.None);
		public ButtonControl startButton { get; } = new ButtonControl(KeyCode.None);
		public float low_motor_speed, high_motor_speed;
		/// <summary>
		/// This only stores the two speeds in the public fields and drives no hardware. In the
		/// Input System, SetMotorSpeeds sends a rumble command to the gamepad.
		/// </summary>
		public void SetMotorSpeeds(float low, float high) { low_motor_speed = low; high_motor_speed = high; }
	}

	/// <summary>No touchscreen is present: current is null.</summary>
	public class Touchscreen : Pointer
	{
		public static Touchscreen current { get { return null; } }
		Touchscreen() { }
		public TouchControl primaryTouch { get; } = new TouchControl();
	}
}

namespace UnityEngine.InputSystem.Controls
{
	/// <summary>A button reading a key (or mouse button) of the host's input state.</summary>
	public class ButtonControl : InputControl<float>
	{
		readonly KeyCode key;
		public ButtonControl(KeyCode key) { this.key = key; name = key.ToString(); }
		public bool isPressed { get { return InputState.Held(key); } }
		public bool wasPressedThisFrame { get { return InputState.Down(key); } }
		public bool wasReleasedThisFrame { get { return InputState.Up(key); } }
		public override float ReadValue() { return isPressed ? 1f : 0f; }
		public override bool IsActuated(float threshold = 0f) { return ReadValue() > threshold; }
	}
	public class KeyControl : ButtonControl
	{
		public KeyControl(KeyCode key) : base(key) { }
	}
	public class AxisControl : InputControl<float>
	{
		readonly Func<float> read;
		public AxisControl(Func<float> read) { this.read = read; }
		public override float ReadValue() { return read(); }
	}
	public class Vector2Control : InputControl<Vector2>
	{
		readonly Func<Vector2> read;
		public Vector2Control(Func<Vector2> read) { this.read = read; x = new AxisControl(() => read().x); y = new AxisControl(() => read().y); }
		public AxisControl x { get; }
		public AxisControl y { get; }
		public override Vector2 ReadValue() { return read(); }
	}
	public class StickControl : Vector2Control
	{
		public StickControl(Func<Vector2> read) : base(read) { }
	}
	public class TouchControl : InputControl
	{
		public ButtonControl tap { get; } = new ButtonControl(KeyCode.None);
	}
}

namespace UnityEngine.InputSystem.UI
{
	/// <summary>The Input System's UI input module; the pointer reaches UI through EventSystem's stand-in calls.</summary>
	public class InputSystemUIInputModule : EventSystems.BaseInputModule { }
}
