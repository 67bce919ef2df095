/*
 * Runs a base visit, one at a time. It makes sure a character is chosen, loads the gameplay scene
 * with stage "b", and shows a tutorial note once. It then waits for a back-button intent and, if
 * asked, fades back to the scene that was active when the visit began. RequestBase only starts
 * DoRequestBase through ArborCoroutine; callers that must wait for the visit to end yield on
 * DoRequestBase instead.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System;
using UnityEngine.Events;
using UnityEngine;

public class SystemBase
{
	/// <summary>
	/// Shared by every caller; a request made while a visit runs ends at once and does not wait for
	/// it.
	/// </summary>
	static bool operation_in_progress;
	static public void RequestBase(bool return_to_requesting_scene=true)
	{
		ArborCoroutine.ArborStartCoroutine(DoRequestBase(return_to_requesting_scene));
	}
	static public IEnumerator DoRequestBase(bool return_to_requesting_scene=true)
	{
		if(operation_in_progress)
		{
			yield break;
		}
		operation_in_progress = true;

		string requesting_scene = SceneTransitionManager.GetCurrentSceneName();

		// An id of -1 or below means no character is selected yet, so the picker runs and is
		// awaited first.
		if(Character.GetSelectedCharacterID() <= -1)
		{
			yield return ArborCoroutine.ArborStartCoroutineAlt(SystemCharacterSelect.DoRequestCharacterSelect(false));
		}
		GameplayManager.LoadGameplay(new LoadGameplayConfig { desired_stage="b" });
		while(SceneTransitionManager.GetCurrentSceneName() != "gameplay")
		{
			yield return null;
		}
		if(!ArborPlayerPrefs.HasKey("__base_tutorial_viewed__")) 
		{
			ArborPlayerPrefs.SetBool("__base_tutorial_viewed__", true);
			yield return new WaitForSeconds(1);
			ArborUIManager.SimpleNotification("Upgrade (Rank Up) units and towers with crafting items earned in stages.\n\nEarn new, stronger units through the story, or pull the gacha at the shop (with crafting items or premium currency).", "Note!", true);
		}
		bool exit_clicked = false;
		// The flag is set by the next back-button intent; the subscription is dropped before any
		// scene change.
		Subscription<EventBackButtonIntent> sub = ArborEventBus.Subscribe<EventBackButtonIntent>((EventBackButtonIntent e) => {
			exit_clicked = true;
		});
		while(!exit_clicked)
		{
			yield return null;
		}
		ArborEventBus.Unsubscribe(sub);
		if(return_to_requesting_scene) {
			SceneTransitionManager.RequestSceneTransitionFade(requesting_scene);
			while(SceneTransitionManager.GetCurrentSceneName() != requesting_scene)
			{
				yield return null;
			}
		}

		operation_in_progress = false;

	}
}
