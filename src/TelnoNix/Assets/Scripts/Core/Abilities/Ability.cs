/*
 * Base for player abilities: subclasses supply start, update and end hooks plus name, description
 * and icon, while the base holds cooldown state and, once a button is bound, queues itself with
 * AbilitiesManager on every click of it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class Ability : IArborDebuggable
{
	public float cooldown_sec = 5.0f;
	public float cooldown_timer = 5.0f;
	public bool finished = false;
	public Button associated_button = null;

	public abstract void OnStart();
	public abstract void OnUpdate();
	public abstract void OnEnd();

	public abstract string GetName();
	public abstract string GetDescription();
	public abstract Sprite GetIcon();

	public void SetCooldown(float duration_sec)
	{
		cooldown_sec = duration_sec;
		cooldown_timer = 0.0f;
	}

	public void SetAssociatedButton(Button b)
	{
		associated_button = b;
		// Each call adds another listener, so binding the same button twice queues the ability
		// twice per click.
		b.onClick.AddListener(delegate { AbilitiesManager.QueueAbility(this); });
	}

	public override string ToString()
	{
		return GetName();
	}

	public List<IArborDebuggable> GetChildren()
	{
		return null;
	}
}
