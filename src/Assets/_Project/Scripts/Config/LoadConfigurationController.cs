/*
 * Drives the config loading screen. It picks MoonSharp's interop mode in Awake, ahead of any
 * Start. It then shows a "Loading" toast whose text and lifetime follow a smoothed copy of
 * ArborConfig's completion percentage.
 */
using MoonSharp.Interpreter;
using System;
using UnityEngine;

public class LoadConfigurationController : MonoBehaviour {
	public bool should_use_hardwiring = true;

	private bool transitioning;

	void Awake() {
		if (should_use_hardwiring) {
			// Hardwired access avoids reflection and needs prebuilt descriptors; Reflection is the
			// fallback.
			UserData.DefaultAccessMode = InteropAccessMode.Hardwired;
		}
		else {
			UserData.DefaultAccessMode = InteropAccessMode.Reflection;
		}
	}

	private float percentage_ready_displayed;

	void Start() {
		// The toast stays while ConditionArborConfigIsStillLoading returns true and redraws its
		// text through GetText.
		ToastBlock.CreateWithCondition("Loading...", 0f, ConditionArborConfigIsStillLoading, null, GetText);
		SpriteDepthSorting.CleanUp();
		EntityInfo.CleanUp();
		ArborConfig.RegisterOnRefreshedCallback(_Loaded);
	}

	void _Loaded() {
		ArborConfig.UnRegisterOnRefreshedCallback(_Loaded);
	}

	// String Getters
	private string GetText() {
		// Moves the shown value 10% toward the real percentage per call, so the figure climbs
		// smoothly.
		percentage_ready_displayed = Mathf.Lerp(percentage_ready_displayed, ArborConfig.GetCompletionPercentage(), 0.1f);
		return "Loading " + (percentage_ready_displayed * 100f).ToString("#.##") + "%<size=28>\n" + ArborConfig.GetCompletionMessage() + "</size>";
	}

	// Predicate Functions
	private bool ConditionUserHasntClicked() {
		return !ArborInput.GetMouseButtonDown(0);
	}

	private bool ConditionArborConfigIsStillLoading(string a) {
		// The toast closes once the smoothed value reaches about 99.9%, not when loading itself
		// ends.
		return percentage_ready_displayed < 0.99900001f;
	}
}
