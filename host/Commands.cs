// The input lines the host reads: each does what a player or the operator would.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
	/// <summary>
	/// Runs the host's input lines one at a time: the caller checks Ready before each line and
	/// calls FrameDone once per frame, which counts down the waits that wait and the input commands
	/// set, and polls the output for the text an until line waits for.
	/// </summary>
	public class Commands
	{
		readonly Output output;
		/// <summary>
		/// Frames still to pass before Ready: wait sets it (1 if no count is given), and the input
		/// commands set it to the count InputLines.Run returns, such as 2 after a key tap or 0 when
		/// the line failed.
		/// </summary>
		int frames_to_wait;
		/// <summary>
		/// Non-null while an until line waits; it is cleared when the text appears or when
		/// until_limit runs out.
		/// </summary>
		string until_text;
		int until_limit;

		public Commands(Output output) { this.output = output; }

		/// <summary>True when the next input line may run.</summary>
		public bool Ready { get { return frames_to_wait <= 0 && until_text == null; } }

		public void FrameDone()
		{
			if (frames_to_wait > 0) frames_to_wait--;
			if (until_text != null)
			{
				// The mark moves after a match or a give-up, so the next until only sees output
				// written after this point.
				if (output.SeenSinceMark(until_text)) { until_text = null; output.Mark(); }
				else if (--until_limit <= 0) { output.WriteLine("[host] gave up waiting for: " + until_text); until_text = null; output.Mark(); }
			}
		}

		public void Execute(string line)
		{
			// Repeated spaces collapse, so rest is rejoined with single spaces; a first word
			// starting with # makes the line a comment.
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return;
			string rest = string.Join(" ", words.Skip(1));
			switch (words[0])
			{
				case "wait":
					// A count that is not a number makes int.Parse throw.
					frames_to_wait = words.Length > 1 ? int.Parse(words[1]) : 1;
					break;
				case "until":
					until_limit = 3600;
					// The limit is read only when more words follow it, so "until 60 Game Over"
					// waits up to 60 frames, while "until 60" waits up to 3600 frames for the text
					// "60".
					if (words.Length > 2 && int.TryParse(words[1], out int limit)) { until_limit = limit; rest = string.Join(" ", words.Skip(2)); }
					until_text = rest;
					// The text is checked at once, so output already written since the mark needs
					// no frame.
					if (output.SeenSinceMark(until_text)) { until_text = null; output.Mark(); }
					break;
				case "screen":
					PrintScreen();
					break;
				case "quit":
					Application.Quit();
					break;
				case "lua":
					// The operator's Lua console: runs a line as config Lua runs (e.g. a mode tile's on_clicked_lua); what the C# it calls
					// throws is reported as the engine reports a script's exception, and the game goes on.
					try
					{
						var result = ArborLuaManager.ExecuteLuaScript(rest);
						if (result != null && !result.IsNil()) output.WriteLine("[lua] " + result.ToPrintString());
					}
					catch (System.Reflection.TargetInvocationException ex) { Loop.Report(ex.InnerException); }
					catch (Exception ex) { Loop.Report(ex); }
					break;
				case "click": case "clickat": case "key": case "hold": case "release": case "mouse": case "scroll": case "type": case "slide":
					frames_to_wait = InputLines.Run(words[0], words.Skip(1).ToArray(), output);
					break;
				default:
					output.WriteLine("[host] unknown command: " + words[0]);
					break;
			}
		}

		void PrintScreen()
		{
			output.WriteLine("[screen] scene: " + SceneManager.GetActiveScene().name);
			Camera cam = Camera.main;
			// Printed only for a parented camera, as x and z, the ground-plane coordinates.
			if (cam != null && cam.transform.parent != null)
				output.WriteLine("[screen] camera: at (" + cam.transform.position.x.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ", " + cam.transform.position.z.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ") size " + cam.orthographicSize.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
			foreach (GameObject go in Loop.LiveGameObjects().Where(g => g.activeInHierarchy))
			{
				if (!Visible(go) || !InputLines.OnScreen(go)) continue;
				string text = null;
				var ui_text = go.GetComponent<UnityEngine.UI.Text>();
				if (ui_text != null && ui_text.enabled && ui_text.color.a > 0f) text = ui_text.text;
				var mesh_text = go.GetComponent<TextMesh>();
				// A TextMesh's text replaces any UI Text label, and a UI Text counts only when it
				// is enabled and not fully transparent.
				if (mesh_text != null) text = mesh_text.text;
				if (!string.IsNullOrWhiteSpace(text)) output.WriteLine("[screen]   " + go.name + ": " + text.Replace("\n", " | "));
				var button = go.GetComponent<UnityEngine.UI.Button>();
				if (button != null && button.enabled) output.WriteLine("[screen]   [button] " + go.name);
				// Objects without a RectTransform are world objects.
				if (!(go.transform is RectTransform)) PrintWorldObject(go);
			}
		}

		/// <summary>A unit, tower or item in the world: its name, label, grid cell and hp.</summary>
		void PrintWorldObject(GameObject go)
		{
			var data = go.GetComponent<HasData>();
			string label = go.GetComponent<Selectable>() != null ? go.GetComponent<Selectable>().GetTooltip() : "";
			// An item's label becomes its display name and quantity, such as "<name> x3", in place
			// of its tooltip.
			if (go.GetComponent<IsItem>() != null && data != null && data.IsValid()) label = data.GetDatumString("display_name") + " x" + go.GetComponent<IsItem>().GetQuantity();
			if (string.IsNullOrWhiteSpace(label)) return;
			Vector3 p = go.transform.position;
			// The hp part reads, for example, " hp 7.5/10"; it is empty unless the data holds hp.
			string hp = data != null && data.IsValid() && data.HasDatum("hp") ? " hp " + data.GetDatumFloat("hp").ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "/" + data.GetDatumFloat("max_hp").ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : "";
			output.WriteLine("[screen]   [world] " + go.name + ": " + label.Replace("\n", " | ") + " at (" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.z) + ")" + hp);
		}

		/// <summary>False under a hidden canvas group or when the nearest canvas is disabled (a nested canvas draws on its own).</summary>
		static bool Visible(GameObject go)
		{
			bool canvas_seen = false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				// Any enabled group on the way to the root with alpha at or below 0.01 hides the
				// object.
				if (group != null && group.enabled && group.alpha <= 0.01f) return false;
				var canvas = t.GetComponent<Canvas>();
				// Only the nearest canvas's enabled flag counts: an enabled nested canvas under a
				// disabled outer one is still visible.
				if (canvas != null && !canvas_seen && !canvas.enabled) return false;
				canvas_seen |= canvas != null;
			}
			return true;
		}
	}
}
