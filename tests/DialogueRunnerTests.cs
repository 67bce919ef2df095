using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	[Collection("booted")]
	public class DialogueRunnerTests
	{
		readonly BootedGame game;
		public DialogueRunnerTests(BootedGame game) { this.game = game; }

		const string yarn = "title: i34_door\ntags: test\n---\n<<DebugLog \"i34 command ran\">>\nGuide: Pick a door.\n-> Left\n    Guide: You went left.\n-> Right\n    Guide: You went right.\nGuide: The end.\n===\n";

		// A Yarn node runs through DialogueRunner: its command reaches YarnCommands, each line waits for its continue,
		// the options are offered and the chosen branch runs, then the dialogue ends.
		[Fact]
		public void AYarnNodeRunsItsLinesAndOptions()
		{
			ArborSheet._yarn_cache["i34_test.yarn"] = yarn;
			var go = new GameObject("dialogue_runner", typeof(YarnCommands));
			DialogueRunner runner = go.AddComponent<DialogueRunner>();
			var seen = new List<string>();
			Action next = null;
			Action<int> choose = null;
			Action<Yarn.Line, Action> on_line = (line, go_on) => { seen.Add(ArborDialogueData.strings[line.ID]); next = go_on; };
			Action<Yarn.OptionSet, Action<int>> on_options = (options, pick) => { seen.Add(string.Join("|", options.Options.Select(o => ArborDialogueData.strings[o.Line.ID]))); choose = pick; };
			DialogueRunner.RegisterForOnLineReached(on_line);
			DialogueRunner.RegisterForOnOptionsReached(on_options);
			try
			{
				Assert.True(DialogueRunner.NodeExists("i34_door"));
				Assert.Contains("test", runner.GetTagsForNode("i34_door"));
				runner.StartDialogue("i34_door");
				Assert.Contains("i34 command ran", game.Log);
				Assert.Equal(new[] { "Guide: Pick a door." }, seen);
				Assert.True(DialogueRunner.IsDialogueRunning);
				next();
				Assert.Equal("Left|Right", seen.Last());
				choose(1);
				next();
				Assert.Equal("Guide: You went right.", seen.Last());
				next();
				Assert.Equal("Guide: The end.", seen.Last());
				next();
				Assert.False(DialogueRunner.IsDialogueRunning);
				Assert.Equal(4, seen.Count);
			}
			finally
			{
				DialogueRunner.UnRegisterForOnLineReached(on_line);
				DialogueRunner.UnRegisterForOnOptionsReached(on_options);
				ArborSheet._yarn_cache.Remove("i34_test.yarn");
				UnityEngine.Object.Destroy(go);
				game.RunUntil(() => false, 1);
			}
		}
	}
}
