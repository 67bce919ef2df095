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
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
