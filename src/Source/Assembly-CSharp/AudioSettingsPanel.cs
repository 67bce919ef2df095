/*
 * Keeps four volume levels (master, background music, sound effects, vocals) in ArborPlayerPrefs
 * and shows them on a panel of sliders and labels. The static getters read stored values with
 * their own defaults, so other code can use them with or without a panel. On Start the panel
 * becomes the static instance, finds its child sliders and labels by name, loads the stored values
 * and then listens for changes. Each change writes the value back to prefs and refreshes all four
 * percentage labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsPanel : MonoBehaviour {

	// ---------------------------
	// STATIC
	// ---------------------------

	static AudioSettingsPanel instance = null;

	Slider master_slider;
	Slider bgm_slider;
	Slider sfx_slider;
	Slider vocals_slider;

	Text master_text;
	Text bgm_text;
	Text sfx_text;
	Text vocals_text;

	const string mastervolume_playerprefs_key = "__audio_settings_mastervolume";
	const string bgmvolume_playerprefs_key = "__audio_settings_bgmvolume";
	const string sfxvolume_playerprefs_key = "__audio_settings_sfxvolume";
	const string vocalsvolume_playerprefs_key = "__audio_settings_vocalsvolume";

	/// <summary>
	/// Defaults for unset keys are master 1.0, music 0.75, effects 0.9 and vocals 1.0. Start uses
	/// the same defaults when filling the sliders.
	/// </summary>
	public static float GetMasterVolumeFactor() { return ArborPlayerPrefs.GetFloat(mastervolume_playerprefs_key, 1.0f); }
	public static float GetBGMVolumeFactor() { return ArborPlayerPrefs.GetFloat(bgmvolume_playerprefs_key, 0.75f); }
	public static float GetSFXVolumeFactor() { return ArborPlayerPrefs.GetFloat(sfxvolume_playerprefs_key, 0.9f); }
	public static float GetVocalsVolumeFactor() { return ArborPlayerPrefs.GetFloat(vocalsvolume_playerprefs_key, 1.0f); }

	/// <summary>
	/// Clamps the value, moves the slider if a panel exists, then saves directly so the value is
	/// stored even with no panel. For example, 1.3 is stored as 1.0.
	/// </summary>
	public static void SetMasterVolume(float v) {
		v = Mathf.Clamp01(v);
		if (instance != null && instance.master_slider != null) instance.master_slider.value = v;
		_OnMasterChanged(v);
	}

	void Start() {
		instance = this;

		master_slider = transform.FindDescendentWithName("master_slider").GetComponent<Slider>();
		bgm_slider = transform.FindDescendentWithName("bgm_slider").GetComponent<Slider>();
		sfx_slider = transform.FindDescendentWithName("sfx_slider").GetComponent<Slider>();
		vocals_slider = transform.FindDescendentWithName("vocals_slider").GetComponent<Slider>();
		master_text = transform.FindDescendentWithName("master_text").GetComponent<Text>();
		bgm_text = transform.FindDescendentWithName("bgm_text").GetComponent<Text>();
		sfx_text = transform.FindDescendentWithName("sfx_text").GetComponent<Text>();
		vocals_text = transform.FindDescendentWithName("vocals_text").GetComponent<Text>();

		// The sliders are filled before their listeners are attached, so loading does not write
		// values back to prefs.
		master_slider.value = ArborPlayerPrefs.GetFloat(mastervolume_playerprefs_key, 1.0f);
		bgm_slider.value = GetBGMVolumeFactor();
		sfx_slider.value = GetSFXVolumeFactor();
		vocals_slider.value = ArborPlayerPrefs.GetFloat(vocalsvolume_playerprefs_key, 1.0f);

		master_slider.onValueChanged.AddListener(_OnMasterChanged);
		bgm_slider.onValueChanged.AddListener(_OnBGMChanged);
		sfx_slider.onValueChanged.AddListener(_OnSFXChanged);
		vocals_slider.onValueChanged.AddListener(_OnVocalsChanged);

		RefreshText();
	}

	/// <summary>
	/// Rebuilds all four labels from the slider values as rounded percentages. For example, an
	/// effects value of 0.9 shows "Sound Effects (90%)".
	/// </summary>
	static void RefreshText() {
		if (instance == null) return;
		instance.master_text.text = "Master Audio (" + Mathf.RoundToInt(instance.master_slider.value * 100.0f) + "%)";
		instance.bgm_text.text = "Background Music (" + Mathf.RoundToInt(instance.bgm_slider.value * 100.0f) + "%)";
		instance.sfx_text.text = "Sound Effects (" + Mathf.RoundToInt(instance.sfx_slider.value * 100.0f) + "%)";
		instance.vocals_text.text = "Vocals (" + Mathf.RoundToInt(instance.vocals_slider.value * 100.0f) + "%)";
	}

	static void _OnMasterChanged(float new_value) {
		ArborPlayerPrefs.SetFloat(mastervolume_playerprefs_key, new_value);
		RefreshText();
	}

	static void _OnBGMChanged(float new_value) {
		ArborPlayerPrefs.SetFloat(bgmvolume_playerprefs_key, new_value);
		RefreshText();
	}

	static void _OnSFXChanged(float new_value) {
		ArborPlayerPrefs.SetFloat(sfxvolume_playerprefs_key, new_value);
		RefreshText();
	}

	static void _OnVocalsChanged(float new_value) {
		ArborPlayerPrefs.SetFloat(vocalsvolume_playerprefs_key, new_value);
		RefreshText();
	}
}
