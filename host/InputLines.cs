// The input lines: what a player does with the mouse and keyboard, set on the engine stand-in's input state.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace Host
{
	public static class InputLines
	{
		/// <summary>Runs one input line; returns how many frames to let pass before the next line.</summary>
		public static int Run(string command, string[] args, Output output)
		{
			string rest = string.Join(" ", args);
			switch (command)
			{
				case "click":
					return Click(rest, output);
				case "clickat":
					if (args.Length < 2 || !TryFloat(args[0], out float x) || !TryFloat(args[1], out float z)) { output.WriteLine("[host] usage: clickat <world x> <world z>"); return 0; }
					return ClickWorld(new Vector3(x, 0f, z), "(" + args[0] + ", 0, " + args[1] + ")", output);
				case "key": case "hold": case "release":
					if (!InputState.TryParseKey(rest, out KeyCode key)) { output.WriteLine("[host] unknown key: " + rest); return 0; }
					if (command == "key") { InputState.Tap(key); return 2; }
					if (command == "hold") InputState.Press(key); else InputState.Release(key);
					return 1;
				case "mouse":
					if (args.Length < 2 || !TryFloat(args[0], out float sx) || !TryFloat(args[1], out float sy)) { output.WriteLine("[host] usage: mouse <screen x> <screen y>"); return 0; }
					EventSystem.StandInExit();
					InputState.MoveMouse(new Vector2(sx, sy));
					return 1;
				case "scroll":
					if (!TryFloat(rest, out float amount)) { output.WriteLine("[host] usage: scroll <amount>"); return 0; }
					InputState.Scroll(amount);
					return 1;
				case "type":
					return Type(args, output);
				case "slide":
					return Slide(args, output);
			}
			return 0;
		}

		static bool TryFloat(string s, out float f) { return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f); }

		/// <summary>The active object with that name (or path), else the button or input field showing that label or placeholder.</summary>
		static GameObject FindActive(string name)
		{
			// "name#2": the second active object of that name (e.g. the second notepad line)
			int hash = name.LastIndexOf('#');
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) && n >= 1)
				return Loop.LiveGameObjects().Where(g => g.activeInHierarchy && g.name == name.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
			// of several with that name, one the player can see (not under a hidden canvas group, on screen) first
			return Loop.LiveGameObjects().Where(g => g.activeInHierarchy && g.name == name).OrderBy(g => Hidden(g) || !OnScreen(g) ? 1 : 0).FirstOrDefault() ?? GameObject.Find(name)
				?? Loop.LiveGameObjects().Where(g => g.activeInHierarchy && (g.GetComponent<UnityEngine.UI.Button>() != null || g.GetComponent<UnityEngine.UI.InputField>() != null)
					&& g.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => System.Text.RegularExpressions.Regex.Replace(t.text ?? "", "<[^>]*>", "").Trim() == name)).OrderBy(g => OnScreen(g) ? 0 : 1).FirstOrDefault(); // a button or input field by its label
		}

		/// <summary>True unless a UI object's rect lies wholly off the 1920x1080 screen: a screen-space canvas's rect is the screen,
		/// a world-space canvas is seen through its camera.</summary>
		public static bool OnScreen(GameObject go)
		{
			var rt = go.transform as RectTransform;
			if (rt == null) return true;
			var canvas = go.GetComponentInParent<Canvas>();
			canvas = canvas != null ? canvas.rootCanvas : null;
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			Vector3[] p;
			if (canvas != null && canvas.renderMode == RenderMode.WorldSpace)
			{
				Camera cam = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
				if (cam == null) return false;
				p = corners.Select(c => cam.WorldToScreenPoint(c)).ToArray();
				if (p.All(c => c.z < 0f)) return false;
			}
			else
			{
				var canvas_rt = canvas != null ? canvas.transform as RectTransform : null;
				Rect r = canvas_rt != null ? canvas_rt.rect : new Rect(0f, 0f, Screen.width, Screen.height);
				p = corners.Select(c => canvas_rt != null ? canvas_rt.InverseTransformPoint(c) : c)
					.Select(l => new Vector3((l.x - r.xMin) / r.width * Screen.width, (l.y - r.yMin) / r.height * Screen.height, 0f)).ToArray();
			}
			return p.Max(c => c.x) > 0f && p.Min(c => c.x) < Screen.width && p.Max(c => c.y) > 0f && p.Min(c => c.y) < Screen.height;
		}

		static bool Hidden(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && (!group.blocksRaycasts || group.alpha <= 0.01f)) return true;
			}
			return false;
		}

		/// <summary>The camera the game's ClickManager raycasts through.</summary>
		static Camera ClickCamera()
		{
			GameObject main = GameObject.Find("Main Camera");
			Camera cam = main != null ? main.GetComponent<Camera>() : null;
			return cam != null ? cam : Camera.main;
		}

		/// <summary>An active button whose label (a Text under it) reads text, for buttons that share a name.</summary>
		static GameObject FindButtonLabelled(string text)
		{
			return Loop.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.GetComponent<UnityEngine.UI.Button>() != null
				&& g.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == text));
		}

		static int Click(string name, Output output)
		{
			GameObject go = FindActive(name) ?? FindButtonLabelled(name);
			if (go == null) { output.WriteLine("[host] no active object named: " + name); return 0; }
			if (!OnScreen(go)) { output.WriteLine("[host] not on screen: " + name); return 0; }
			if (go.transform is RectTransform)
			{
				if (!EventSystem.StandInClick(go)) output.WriteLine("[host] " + name + " took no click");
				return 1;
			}
			Collider collider = go.GetComponentInChildren<Collider>();
			if (collider == null) { output.WriteLine("[host] " + name + " is neither UI nor has a collider"); return 0; }
			return ClickWorld(collider.bounds.center, name, output);
		}

		/// <summary>Moves the mouse over a world point and presses the left button there for one frame.</summary>
		static int ClickWorld(Vector3 world, string what, Output output)
		{
			Camera cam = ClickCamera();
			if (cam == null) { output.WriteLine("[host] no camera to click through"); return 0; }
			Vector3 screen = cam.WorldToScreenPoint(world);
			if (screen.z < 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
			{
				output.WriteLine("[host] " + what + " is off screen at " + screen);
				return 0;
			}
			EventSystem.StandInExit();
			InputState.MoveMouse(new Vector2(screen.x, screen.y));
			InputState.Tap(KeyCode.Mouse0);
			return 2;
		}

		/// <summary>slide &lt;slider name&gt; &lt;value&gt;: drags the slider's handle to that value (clamped to its range).</summary>
		static int Slide(string[] args, Output output)
		{
			GameObject go = args.Length == 2 ? FindActive(args[0]) : null;
			var slider = go != null ? go.GetComponent<UnityEngine.UI.Slider>() : null;
			if (slider == null || !TryFloat(args[1], out float value)) { output.WriteLine("[host] usage: slide <slider name> <value>"); return 0; }
			slider.value = value;
			return 1;
		}

		/// <summary>type &lt;object name&gt; &lt;text&gt;: the longest leading words that name an active InputField.</summary>
		static int Type(string[] args, Output output)
		{
			for (int n = args.Length - 1; n >= 1; n--)
			{
				GameObject go = FindActive(string.Join(" ", args.Take(n)));
				var field = go != null ? go.GetComponent<UnityEngine.UI.InputField>() : null;
				if (field == null) continue;
				string text = string.Join(" ", args.Skip(n));
				field.text = text;
				field.onEndEdit.Invoke(text);
				return 1;
			}
			output.WriteLine("[host] usage: type <input field name> <text>");
			return 0;
		}
	}
}
