/*
 * Runs a cooldown-gated ability system: a fixed set of abilities is built into a static library
 * whenever the config refreshes, each bound to a button found under the "Content" child. Requests
 * come through QueueAbility, either from other code or from the number-key hotkeys, and wait in a
 * queue. On each gameplay update, queued abilities whose cooldown has run out start and join the
 * running list. Running abilities then get OnUpdate, finished ones get OnEnd and leave, and every
 * library cooldown counts down while its button's fill, colour and icon scale are refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AbilitiesManager : MonoBehaviour
{
	List<Button> ability_buttons = new List<Button>();

	public List<float> ability_cooldowns = new List<float>();
	/// <summary>
	/// These lists are static, so every instance of this component shares the same library, queue
	/// and running set.
	/// </summary>
	private static List<Ability> ability_library = new List<Ability>();
	private static List<Ability> abilities_to_start = new List<Ability>();
	private static List<Ability> running_abilities = new List<Ability>();

	void Start()
	{
		// Button order sets the mapping: buttons 0–3 receive the four abilities, so fewer than
		// four buttons makes InitializeAvailableAbilities throw.
		ability_buttons = ArborExtensions.FindDescendentWithName(transform, "Content").GetComponentsInChildren<Button>().ToList();
		ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefresh);
	}

	void _OnConfigRefresh()
	{
		// The library is built only here, not in Start, so until the first config refresh it stays
		// empty and the hotkeys do nothing.
		InitializeAvailableAbilities();
	}

	void InitializeAvailableAbilities()
	{
		// Clearing first keeps a repeated refresh from adding duplicate entries.
		ability_library.Clear();
		// The second argument is the cooldown in seconds, and the list position is the hotkey
		// index, so key 1 triggers this entry.
		AddAbilityToLibrary(new AbilityShoot(30.0f, 25.0f, 1.0f), 5.0f, ability_buttons[0]);
		AddAbilityToLibrary(new AbilityShoot(50.0f, 25.0f, 1.0f), 10.0f, ability_buttons[1]);
		AddAbilityToLibrary(new AbilityShoot(100.0f, 25.0f, 1.0f), 20.0f, ability_buttons[2]);
		AddAbilityToLibrary(new AbilityBuffMultiplier("spd", 2.0f, 4.0f), 40.0f, ability_buttons[3]);
	}

	void AddAbilityToLibrary(Ability ability, float cooldown_sec, Button button)
	{
		ArborDebug.Log("Abilities Initialized [" + ability.GetName() + "]");
		ability.SetAssociatedButton(button);
		ability.SetCooldown(cooldown_sec);
		ability_library.Add(ability);
		ArborExtensions.FindDescendentWithName(button.transform, "inner_image").GetComponent<Image>().sprite = ability.GetIcon();
	}

	public static void QueueAbility(Ability ability)
	{
		ArborDebug.Log("Abilities Launch [" + ability.GetName() + "]");
		// A request is ignored while the ability is cooling down or already queued. The log above
		// runs in either case.
		if (ability.cooldown_timer <= 0.0f && !abilities_to_start.Contains(ability))
		{
			abilities_to_start.Add(ability);
		}
	}

	void OnDestroy()
	{
		ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
		ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefresh);
	}

	/// <summary>
	/// Sets "psd" to "15" in the player's data, then fires from the player's position to the grid
	/// cell, using pos.y as the world z and a height of 0.5.
	/// </summary>
	void OnPositionDecided(Vector2Int pos)
	{
		Dictionary<string, string> metadata = Unit.GetEntityForPlayer().GetData();
		Vector3 player_pos = Unit.GetPlayerUnitPosition();
		metadata["psd"] = "15";
		CanFire.Fire(new Vector3(player_pos.x, 0.5f, player_pos.z), new Vector3(pos.x, 0.5f, pos.y), "0", "player", "", metadata);
	}

	void GameplayUpdate()
	{
		//Start abilities
		for (int i = 0; i < abilities_to_start.Count; ++i)
		{
			// The cooldown is checked again here, and RemoveAt plus --i keeps the loop from
			// skipping the next entry.
			if (abilities_to_start[i].cooldown_timer <= 0.0f)
			{
				running_abilities.Add(abilities_to_start[i]);
				// Resetting the timer as the ability starts is what makes the button fill restart
				// from empty.
				abilities_to_start[i].cooldown_timer = abilities_to_start[i].cooldown_sec;
				abilities_to_start[i].OnStart();
				ArborDebug.Log("Abilities Started [" + abilities_to_start[i].GetName() + "]");
				abilities_to_start.RemoveAt(i);
				--i;
			}
		}

		//Update abilities
		for (int i = 0; i < running_abilities.Count; ++i)
		{
			running_abilities[i].OnUpdate();
		}

		//End abilities
		for (int i = 0; i < running_abilities.Count; ++i)
		{
			if (running_abilities[i].finished)
			{
				running_abilities[i].OnEnd();
				ArborDebug.Log("Abilities Ended [" + running_abilities[i].GetName() + "]");
				running_abilities.RemoveAt(i);
				--i;
			}
		}
		for (int i = 0; i < ability_library.Count; ++i)
		{
			// The timer keeps falling below zero, so the <= 0 test in QueueAbility stays true once
			// the ability is ready.
			ability_library[i].cooldown_timer -= ArborTimeManager.GetDeltaArborTime();

			if (ability_library[i].associated_button != null)
			{
				Transform button_tran = ability_library[i].associated_button.transform;
				// The scale is reset to 1 on every frame, and the cooling branch lowers it again
				// to 0.5.
				ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().desired_scale = 1.0f;

				if (ability_library[i].cooldown_timer > 0)
				{
					// For example, with cooldown_sec 10 and 7.5 seconds left, the fill is 0.25 and
					// the colour sits a quarter of the way from red to blue.
					float lerp = Mathf.Clamp01(1.0f - (ability_library[i].cooldown_timer / ability_library[i].cooldown_sec));
					ability_library[i].associated_button.GetComponent<Image>().fillAmount = lerp;
					ability_library[i].associated_button.GetComponent<Image>().color = Color.Lerp(new Color(1, 0, 0, 0.75f), new Color(0, 0, 1, 0.75f), lerp);
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<Image>().color = Color.black;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<ArborUIIconShadowBackground>().enabled = false;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().desired_scale = 0.5f;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().dampening_factor = 0.8f;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().k = 0.4f;
				}
				else
				{
					// Ready state: the fill is cleared, and the icon turns white with its shadow
					// back on.
					ability_library[i].associated_button.GetComponent<Image>().fillAmount = 0;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<Image>().color = Color.white;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<ArborUIIconShadowBackground>().enabled = true;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().dampening_factor = 0.9f;
					ArborExtensions.FindDescendentWithName(button_tran, "inner_image").GetComponent<HookesScale>().k = 0.2f;
				}
			}
		}

		ProcessHotkeys();
	}

	void ProcessHotkeys()
	{
		// Keys 1–9 map to library indices 0–8, and the Count guards skip keys that have no
		// ability.
		if (Input.GetKeyDown(KeyCode.Alpha1) && ability_library.Count > 0)
		{
			QueueAbility(ability_library[0]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha2) && ability_library.Count > 1)
		{
			QueueAbility(ability_library[1]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha3) && ability_library.Count > 2)
		{
			QueueAbility(ability_library[2]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha4) && ability_library.Count > 3)
		{
			QueueAbility(ability_library[3]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha5) && ability_library.Count > 4)
		{
			QueueAbility(ability_library[4]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha6) && ability_library.Count > 5)
		{
			QueueAbility(ability_library[5]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha7) && ability_library.Count > 6)
		{
			QueueAbility(ability_library[6]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha8) && ability_library.Count > 7)
		{
			QueueAbility(ability_library[7]);
		}
		if (Input.GetKeyDown(KeyCode.Alpha9) && ability_library.Count > 8)
		{
			QueueAbility(ability_library[8]);
		}
	}
}
