// The start: sets the engine stand-in's settings, builds the first scene's objects, loads `loading`
// and runs the player loop while it reads input lines from stdin.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			bool fast = false;
			for (int i = 0; i < args.Length; i++)
			{
				// Each flag that takes a value consumes the next argument through ++i. A flag
				// given last without its value is ignored, and so is any unknown argument.
				if (args[i] == "--data" && i + 1 < args.Length) Settings.data_path = Path.GetFullPath(args[++i]);
				else if (args[i] == "--server" && i + 1 < args.Length) Settings.server = args[++i].TrimEnd('/');
				else if (args[i] == "--fast") fast = true;
				else if (args[i] == "--scene" && i + 1 < args.Length) Game.start_scene = args[++i];
				else if (args[i] == "--record") Game.playback_mode = ArborInputPlaybackMode.RECORD;
				else if (args[i] == "--playback") Game.playback_mode = ArborInputPlaybackMode.PLAYBACK;
				else if (args[i] == "--assets" && i + 1 < args.Length) Settings.assets_path = Path.GetFullPath(args[++i]);
			}
			Environment.SetEnvironmentVariable("ARBOR_SERVER", Settings.server);
			var output = new Output(Console.Out);
			Settings.console = output;
			Game.Start();

			var lines = new BlockingCollection<string>();
			// stdin is read on a background thread so frames never wait on input and the thread
			// cannot hold the process open. CompleteAdding at end of input lets IsCompleted turn
			// true once the queue drains.
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true };
			reader.Start();

			var commands = new Commands(output);
			var clock = System.Diagnostics.Stopwatch.StartNew();
			long frame = 0;
			while (!Application.quit_requested)
			{
				// While Commands is ready, each queued line runs and the loop restarts without
				// stepping a frame. An empty queue whose input has ended stops the loop; otherwise
				// one frame is stepped.
				if (commands.Ready)
				{
					if (lines.TryTake(out string line)) { commands.Execute(line); continue; }
					if (lines.IsCompleted) break;
				}
				Loop.Step();
				commands.FrameDone();
				frame++;
				// Paces frames at 60 per second by the stopwatch: frame 60 is due at 1000 ms, so
				// at 990 ms elapsed it sleeps 10 ms. A late frame does not sleep, and --fast
				// sleeps 1 ms each frame.
				long due = fast ? 1 : frame * 1000 / 60 - clock.ElapsedMilliseconds;
				if (due > 0) Thread.Sleep((int)due);
			}
			Game.Quit();
			output.Flush();
			return 0;
		}
	}

	/// <summary>The console, remembering what was printed so that `until` can wait for a line.</summary>
	public class Output : TextWriter
	{
		readonly TextWriter inner;
		readonly System.Text.StringBuilder since_mark = new System.Text.StringBuilder();
		readonly object gate = new object();
		public Output(TextWriter inner) { this.inner = inner; }
		public override System.Text.Encoding Encoding { get { return inner.Encoding; } }
		public override void Write(char value) { lock (gate) { inner.Write(value); since_mark.Append(value); } }
		public override void Write(string value) { lock (gate) { inner.Write(value); since_mark.Append(value); } }
		public override void WriteLine(string value) { Write(value + "\n"); }
		public override void Flush() { inner.Flush(); }
		/// <summary>
		/// Checks everything written since the last Mark, or since creation if Mark was never
		/// called. The buffer keeps growing until Mark clears it.
		/// </summary>
		public bool SeenSinceMark(string text) { lock (gate) return since_mark.ToString().Contains(text); }
		public void Mark() { lock (gate) since_mark.Clear(); }
	}
}
