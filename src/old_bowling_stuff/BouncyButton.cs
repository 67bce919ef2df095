/*
 * Gives a button a springy scale. Hovering sets the target to the rest scale times
 * hovered_scale_factor, and leaving sets it back to the rest scale. Update eases the scale toward
 * the target every frame. Per-button conditions can block the hover growth, and soft_disable pins
 * the target at rest.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BouncyButton : ClickableBehavior
{
	private float initial_scale = 1;
	private float hovered_scale = 1;
	public float hovered_scale_factor = 1.1f;
	private Vector3 initial_scale_v;
	private float desired_scale = 1;
	private List<DelegateBoolNoParam> _conditions = new List<DelegateBoolNoParam>();
	public bool soft_disable = false;

	float current_scale = 1;
	float velocity = 0;

	public void RegisterCondition(DelegateBoolNoParam cond)
	{
		if (!_conditions.Contains(cond))
		{
			_conditions.Add(cond);
		}
	}

	public void UnregisterCondition(DelegateBoolNoParam cond)
	{
		if (_conditions.Contains(cond))
		{
			_conditions.Remove(cond);
		}
	}


	/// <summary>
	/// Replaces the rest scale with a uniform f and resets the current, target and hovered scales
	/// from it.
	/// </summary>
	public void SetInitialScale(float f)
	{
		initial_scale = f;
		initial_scale_v = f*Vector3.one;
		Init();
	}
	private void Awake()
	{
		initial_scale_v = transform.localScale;
		initial_scale = transform.localScale.x;
		Init();
	}

	private void Init()
	{
		hovered_scale = initial_scale*hovered_scale_factor;
		current_scale = initial_scale;
		desired_scale = initial_scale;
	
	}

	private void Update()
	{
		DoAesthetics();
	}

	private bool MayClick()
	{
		foreach (DelegateBoolNoParam cond in _conditions)
		{
			if (cond != null && cond() == false)
			{
				return false;
			}
		}
		return true;
	}

	private void DoAesthetics()
	{
		float accel = 0.4f;
		if (soft_disable)
		{
			desired_scale = initial_scale;
		}
		float diff = desired_scale - transform.localScale.x;
		// Spring step normalised to 60 fps. With a target of 1.1, x at 1.0 and deltaTime 1/60,
		// velocity gains 0.4*0.1 = 0.04, is applied, then keeps 75%.
		velocity += accel*diff*Time.deltaTime*60;
		current_scale += velocity;
		velocity *= 0.75f;
		transform.localScale = current_scale*initial_scale_v.normalized;
	}
	

	public override void OnClickDown()
	{
		return;
	}
	public override void OnClickUp()
	{
		return;
	}
	public override void OnHoverIn()
	{
		// If the button is blocked, the target stays unchanged and the button does not grow.
		if (MayClick())
		{
			desired_scale = hovered_scale;
		}
	}
	public override void OnHoverOut()
	{
		desired_scale = initial_scale;
	}
}
