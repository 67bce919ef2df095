/*
 * Exposes Yarn Spinner dialogue commands that pass script arguments on to game systems: logging,
 * moving spawned units, the results screen, dialogue UI state, cutscene slides and audio. Each
 * command method is registered under the name in its YarnCommand attribute, and its string
 * parameters receive the words written after the command in the script. Awake keeps one persistent
 * instance across scene loads.
 */
using System.Globalization;
using UnityEngine;
using Yarn.Unity;

public class YarnCommands : MonoBehaviour 
{
	private static YarnCommands instance;	
	void Awake () 
	{
		// A later copy destroys its whole game object, including any other components on it, so
		// only the first instance stays alive.
		if(instance != null && instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			instance = this;
			ArborGameObject.DontDestroyOnLoad(this.gameObject);			
		}
	}
	
	[YarnCommand("DebugLog")]
	public void DebugLog(string debug_msg)
	{
		ArborDebug.Log(debug_msg);
	}
	
	[YarnCommand("SetDesiredPosition")]
	public void SetDesiredPosition(string entity_name, string target_entity_name)
	{
		// Both units must be found; if either lookup fails, an error is logged and nothing moves.
		Transform subject_unit =  Unit.FindSpawnedUnit(entity_name);
		if(subject_unit == null)
		{
			ArborDebug.LogError("[YarnCommands.SetDesiredPosition] Failed to find subject entity [" + entity_name + "]");
			return;
		}
		Transform target_unit =  Unit.FindSpawnedUnit(target_entity_name);
		if(target_unit == null)
		{
			ArborDebug.LogError("[YarnCommands.SetDesiredPosition] Failed to find target entity [" + target_entity_name + "]");
			return;
		}

		// This passes the target's position at the moment the command runs, so the subject does
		// not follow the target if it moves later.
		subject_unit.GetComponent<HasDesiredPosition>().SetDesiredPosition(target_unit.position);
	}
	/// <summary>
	/// This overload takes map coordinates instead of a target unit and is registered under the
	/// same command name.
	/// </summary>
	[YarnCommand("SetDesiredPosition")]
	public void SetDesiredPosition(string entity_name, string x_pos, string y_pos)
	{
		Transform subject_unit =  Unit.FindSpawnedUnit(entity_name);
		if(subject_unit == null)
		{
			ArborDebug.LogError("[YarnCommands.SetDesiredPosition] Failed to find subject entity [" + entity_name + "]");
			return;
		}
		// The two script numbers become x and z, and height is fixed at 0.4; for example,
		// "SetDesiredPosition unitA 3 -1.5" gives (3, 0.4, -1.5). Invariant culture means a dot is
		// always the decimal separator, and text that is not a number throws.
		Vector3 target_position = new Vector3(float.Parse(x_pos, CultureInfo.InvariantCulture), 0.4f, float.Parse(y_pos, CultureInfo.InvariantCulture));
		subject_unit.GetComponent<HasDesiredPosition>().SetDesiredPosition(target_position);
	}
	[YarnCommand("GameOver")]
	public void GameOver(string cause)
	{
		ResultsScreenManager.RequestResultsScreen();
	}
	
	[YarnCommand("uichange")]
	public void uichange(string character_display_name, string ui_emote_name)
	{		
		CharacterStatusCanvas.SetDialogueCharacterEmotionalState(character_display_name, ui_emote_name);
	}
	
	
	[YarnCommand("progressionmode")]
	public void progressionmode(string mode)
	{
		// Normalising first makes "Auto ", "AUTO" and "auto" match alike.
		mode = mode.Trim().ToLowerInvariant();
		if(mode == "click")
		{
			CharacterStatusCanvas.SetDialogueProgressionMode(DialogueProgressionMode.CLICK);			
		}
		else if(mode == "auto" || mode == "automatic")
		{
			CharacterStatusCanvas.SetDialogueProgressionMode(DialogueProgressionMode.AUTOMATIC);
		}
		else
		{
			ArborDebug.LogError("[YarnCommands.progressionmode] I don't understand what [" + mode + "] means.");
		}
	}
	
	[YarnCommand("progressionlocation")]
	public void progressionlocation(string location)
	{	
		location = location.Trim().ToLowerInvariant();
		if(location == "character_bubble")
		{
			CharacterStatusCanvas.SetDialogueProgressionLocation(DialogueProgressionLocation.CHARACTER_BUBBLE);			
		}
		else if(location == "center")
		{
			CharacterStatusCanvas.SetDialogueProgressionLocation(DialogueProgressionLocation.CENTER);
		}
		else
		{
			// Any value other than the two names, including a misspelling, selects LOWER_CENTER
			// without logging an error, unlike progressionmode.
			CharacterStatusCanvas.SetDialogueProgressionLocation(DialogueProgressionLocation.LOWER_CENTER);
		}
	}
	[YarnCommand("advancecutscene")]
	public void advancecutscene()
	{
		ArborEventBus.Publish(new EventCutsceneSlideAdvanceRequested());
	}
	
	[YarnCommand("play_track")]
	public void play_track(string track_name, string volume_str = "1.0f")
	{
		float.TryParse(volume_str, NumberStyles.Float, CultureInfo.InvariantCulture, out float volume);
		ArborDebug.Log("YARN PLAY TRACK [" + track_name + "]");
		
		ArborAudioManager2.RequestBGM(track_name, 1.5f, true);
	}
	
	[YarnCommand("play_clip")]
	public void play_clip(string track_name)
	{
		ArborAudioManager2.RequestVocal(track_name);		
	}
	
}
