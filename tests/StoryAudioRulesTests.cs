using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The rules the cutscene, dialogue and audio jobs rest on, in one booted game.</summary>
	[Collection("booted")]
	public class StoryAudioRulesTests
	{
		readonly BootedGame game;
		public StoryAudioRulesTests(BootedGame game) { this.game = game; }

		/// <summary>
		/// A cutscene counts as playing while its Canvas is active.
		/// </summary>
		bool CutscenePlaying() { return GameObject.Find("ArborCutsceneManager").transform.Find("Canvas").gameObject.activeSelf; }

		void EndCutscene()
		{
			ArborEventBus.Publish(new EventCutsceneSkipRequest());
			Assert.True(game.RunUntil(() => !CutscenePlaying(), 300));
		}

		// J77: a non-empty column A starts a cutscene, only rows with an image are slides, and the display effect comes from column I.
		[Fact]
		public void CutsceneDefinitionsComeFromTheSheetColumns()
		{
			Assert.True(ArborCutsceneManager.DoesCutsceneExist("pretitle"));
			Assert.Equal(4, ArborCutsceneManager.cutscene_dict["pretitle"].slide_list.Count);
			Assert.Single(ArborCutsceneManager.cutscene_dict["s1_defeat"].slide_list);
			SlideData second = ArborCutsceneManager.cutscene_dict["pretitle"].slide_list[1];
			Assert.Equal("bounce", second.transition_type);
			Assert.Equal("shake_small", second.display_type);
			Assert.Equal("", second.config);
			Assert.Equal(2, ArborCutsceneManager.cutscene_dict["pretitle"].slide_list[3].image_layers.Count);
		}

		// J78: the skip button shows only for a cutscene watched before that has more than three slides.
		[Fact]
		public void SkipIsOfferedOnlyForLongCutscenesWatchedBefore()
		{
			GameObject skip = GameObject.Find("ArborCutsceneManager").transform.Find("Canvas/skip_button").gameObject;
			// The watched flags are deleted, so the first play of each cutscene is unwatched.
			foreach (string id in new[] { "pretitle", "s1_intro" }) ArborPlayerPrefs.DeleteKey("__cutscene__" + id);
			var seen = new List<bool>();
			foreach (string id in new[] { "pretitle", "pretitle", "s1_intro", "s1_intro" })
			{
				ArborCutsceneManager.instance.PlayCutscene(id, (Action)null);
				// The skip button is sampled right after PlayCutscene, before a frame runs.
				seen.Add(skip.activeSelf);
				Assert.True(game.RunUntil(CutscenePlaying, 120));
				EndCutscene();
			}
			// Only the second pretitle play offers skip: it has been watched and has four slides.
			// s1_intro never does.
			Assert.Equal(new[] { false, true, false, false }, seen);
			Assert.True(ArborCutsceneManager.HasWatchedCutsceneBefore("s1_intro"));

			// skip pressed again while the closing fade runs: the cutscene ends once
			int finished = 0;
			ArborCutsceneManager.instance.PlayCutscene("s1_intro", (Action)(() => finished++));
			Assert.True(game.RunUntil(CutscenePlaying, 120));
			// A second skip is published while the first is still closing the cutscene.
			ArborEventBus.Publish(new EventCutsceneSkipRequest());
			EndCutscene();
			// The test waits up to 30 frames for a second callback, which must not come.
			game.RunUntil(() => finished > 1, 30);
			Assert.Equal(1, finished);
		}

		// J80 J79: a node's lines and options run in order, the chosen option's branch follows, commands reach YarnCommands
		// (play_clip, progressionmode, play_track) and `visited` knows the nodes already run.
		[Fact]
		public void YarnNodesRunLinesOptionsAndCommands()
		{
			var texts = new List<string>();
			Text bubble = GameObject.Find("_CharacterStatusCanvas").transform.FindDescendentWithName("dialogue").FindDescendentWithName("dialogue_text").GetComponent<Text>();
			GameObject option_1 = GameObject.Find("_CharacterStatusCanvas").transform.FindDescendentWithName("dialogue_option_1").gameObject;
			bool done = false;
			CharacterStatusCanvas.RequestDialogue(new DialogueRequest("s1", () => done = true));
			int frame = 0;
			Assert.True(game.RunUntil(() =>
			{
				// A line is recorded only when the bubble's text changes.
				if (texts.Count == 0 || texts[texts.Count - 1] != bubble.text) texts.Add(bubble.text);
				// Option 1 is always chosen. Otherwise a tap every 20th frame advances the lines.
				if (option_1.activeInHierarchy) option_1.GetComponent<Button>().onClick.Invoke();
				else if (++frame % 20 == 0) InputState.Tap(KeyCode.Mouse0);
				return done;
			}, 3000));
			Assert.Contains(" So this is where it begins.", texts);
			Assert.Contains(" Then show me what you've got!", texts);
			// This line is in the other option's branch, so it never shows.
			Assert.DoesNotContain(" Hmph. Next time, then.", texts);
			Assert.Contains("Stage s1 intro dialogue", game.Log);
			Assert.Contains(GameObject.Find("_ArborVocalsPlayer").GetComponents<AudioSource>(), s => s.clip == ArborConfig.DBClip("vocal_announcer_ready"));

			done = false;
			CharacterStatusCanvas.RequestDialogue(new DialogueRequest("s1_rematch", () => done = true));
			// Every frame's text is recorded here, duplicates included.
			Assert.True(game.RunUntil(() => { texts.Add(bubble.text); return done; }, 3000));
			Assert.Contains(" Back again? You already beat me once.", texts);
			var sources = GameObject.Find("ArborAudioManager2").GetComponents<AudioSource>();
			Assert.True(game.RunUntil(() => sources.Any(s => s.clip == ArborConfig.DBClip("bgm_gameplay_pretower") && s.isPlaying), 600));
		}

		// J81 J83: every source's volume is its channel's factor times the master factor; music ducks to 40 % under a vocal.
		[Fact]
		public void VolumesFollowTheSavedFactorsAndMusicDucksUnderVocals()
		{
			var sources = GameObject.Find("ArborAudioManager2").GetComponents<AudioSource>();
			ArborAudioManager2.RequestBGMClip(ArborConfig.DBClip("bgm_title"), 0.1f);
			ArborPlayerPrefs.SetFloat("__audio_settings_bgmvolume", 0.5f);
			AudioSettingsPanel.SetMasterVolume(0.5f);
			// Once the cross-fade is over: one source at full music volume (0.5 x 0.5), the other silent.
			Assert.True(game.RunUntil(() => Math.Abs(sources.Max(s => s.volume) - 0.25f) < 0.001f && sources.Min(s => s.volume) == 0f, 900));

			AudioSource vocal = ArborAudioManager2.RequestVocal(ArborConfig.DBClip("vocal_titlecall"));
			game.RunUntil(() => false, 5);
			// Ducked music: 0.4 x 0.25 = 0.1.
			Assert.Equal(0.4f * 0.25f, sources.Max(s => s.volume), 3);
			// The master factor is 0.5 and the vocal reads 0.5, so its channel factor is 1.
			Assert.Equal(0.5f, vocal.volume, 3);
			// Once the vocal is over, the music rises back above 0.2.
			Assert.True(game.RunUntil(() => sources.Max(s => s.volume) > 0.2f, 600));

			AudioSettingsPanel.SetMasterVolume(0f);
			game.RunUntil(() => false, 5);
			Assert.Equal(0f, sources.Max(s => s.volume));
			// Master and music volume are restored, so later tests in the shared game hear the
			// defaults.
			AudioSettingsPanel.SetMasterVolume(1f);
			ArborPlayerPrefs.DeleteKey("__audio_settings_bgmvolume");
		}

		// J82: a unit type's vocal id plays one of its listed clips and returns its length; an empty or unknown entry plays nothing.
		[Fact]
		public void GameplayVocalsPlayTheUnitTypesClips()
		{
			Assert.True(ArborVocalManager.PlayGameplayVocal(1, "attack") > 0f);
			// Unit type 2 has an empty greeting entry, and 99 is not a unit type.
			Assert.Equal(0f, ArborVocalManager.PlayGameplayVocal(2, "greeting"));
			Assert.Equal(0f, ArborVocalManager.PlayGameplayVocal(99, "attack"));
			Assert.Equal(0f, ArborVocalManager.PlayGameplayVocal(1, "attack", 0f));
		}
	}
}
