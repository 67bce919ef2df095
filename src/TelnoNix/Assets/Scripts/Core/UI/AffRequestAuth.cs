/*
 * Menu choice, labelled by a settable message, that asks the auth manager to start authentication;
 * it is offered in every scene except gameplay.
 */
using UnityEngine;

public class AffRequestAuth : Affordance
{
	public string request_auth_message = "Register Account";

	public override string GetDisplayName()
	{
		return request_auth_message;
	}

	public override bool ShouldBeAvailable()
	{
		return SceneTransitionManager.GetCurrentSceneName() != "gameplay";
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		return false;
	}

	public override void OnSelected()
	{
		ArborAuthManager.RequestAuth();
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
