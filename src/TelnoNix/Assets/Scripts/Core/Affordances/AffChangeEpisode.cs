/*
 * Menu choice that, when picked, moves the selected character to the first stage of a numbered
 * episode, deletes that character's saved map and fades to the stage-select scene.
 */
using UnityEngine;

public class AffChangeEpisode : Affordance
{
	string episode_name = "???";

	public void SetEpisodeName(string _episode_name)
	{
		episode_name = _episode_name;
	}

	public override string GetDisplayName()
	{
		return "Episode " + episode_name;
	}

	public override bool ShouldBeAvailable()
	{
		return true;
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		return false;
	}

	public override void OnSelected()
	{
		ArborDebug.Log("Request to change episode " + episode_name);
		// An episode is one 15-node map: start its first stage and let the map regenerate for it.
		int episode;
		// A name that isn't a number, such as the default, only logs and does nothing else.
		if (!int.TryParse(episode_name, out episode))
			return;
		int character_id = Character.GetSelectedCharacterID();
		// For episode 2 progression becomes 1 + 2 * 15 = 31.
		ArborPlayerPrefs.SetInt("_episode_progression__" + character_id, 1 + episode * 15);
		ArborPlayerPrefs.DeleteKey("__episode_map__" + character_id + "_A");
		SceneTransitionManager.RequestSceneTransitionFade("lab_stageselect");
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
