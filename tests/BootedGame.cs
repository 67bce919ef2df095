using System;
using System.IO;
using System.Threading;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	/// <summary>One game booted in this process through the host's own start, against the stand-in server.</summary>
	public sealed class BootedGame : IDisposable
	{
		public readonly StandInServer server = new StandInServer();
		readonly StringWriter log = new StringWriter();
		readonly Host.Output output;

		public BootedGame()
		{
			Settings.data_path = Paths.Temp("data");
			Settings.server = server.url;
			Environment.SetEnvironmentVariable("ARBOR_SERVER", server.url);
			Settings.console = output = new Host.Output(TextWriter.Synchronized(log));
			Host.Game.Start();
			if (!RunUntil(() => ArborConfig.IsInitialized(), 20000)) throw new TimeoutException("config did not initialize:\n" + Log);
			// The boot goes on through the pretitle cutscene (skipped here) to the title, where the tests start.
			bool title = RunUntil(() =>
			{
				// The skip is published on every frame tried rather than once, so it also reaches
				// a cutscene that starts a few frames later.
				ArborEventBus.Publish(new EventCutsceneSkipRequest());
				return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "title";
			}, 3000);
			if (!title) throw new TimeoutException("the title did not come:\n" + Log);
			RunUntil(() => false, 30); // its fade in ends (a scene requested while it runs is dropped)
		}

		public string Log { get { return log.ToString(); } }

		/// <summary>Runs frames until the condition holds; false when max_frames pass first.</summary>
		public bool RunUntil(Func<bool> condition, int max_frames = 3000)
		{
			// Checked before each frame and once after the last, so a condition that never holds
			// makes this a plain wait of max_frames frames.
			for (int i = 0; i < max_frames; i++)
			{
				if (condition()) return true;
				Loop.Step();
				Thread.Sleep(1);
			}
			return condition();
		}

		/// <summary>Loads a scene the way the game does and runs until it is the active one.</summary>
		public void InScene(string scene)
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
			Loop.Step();
			if (!RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene, 600)) throw new TimeoutException(scene);
		}

		/// <summary>Types input lines into the host as a player would (see README); returns what the game printed meanwhile.</summary>
		public string Input(params string[] lines)
		{
			int start = log.GetStringBuilder().Length;
			var commands = new Host.Commands(output);
			foreach (string line in lines)
			{
				commands.Execute(line);
				while (!commands.Ready)
				{
					Loop.Step();
					commands.FrameDone();
				}
			}
			lock (log) return log.GetStringBuilder().ToString(start, log.GetStringBuilder().Length - start);
		}

		public void Dispose() { server.Dispose(); }
	}

	/// <summary>
	/// Every test class in the booted collection shares this one game, so whatever a test changes
	/// is still there for the next.
	/// </summary>
	[CollectionDefinition("booted")]
	public class BootedCollection : ICollectionFixture<BootedGame> { }
}
