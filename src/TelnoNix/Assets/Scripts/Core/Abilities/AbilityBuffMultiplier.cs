/*
 * Ability that, when started, puts a stat-scaling buff on the player's entity and draws a
 * translucent blue circle of radius 3 just above the player's position; its name and description
 * are taken from that buff.
 */
using UnityEngine;

public class AbilityBuffMultiplier : Ability
{
	CSharpBuff buff_info;

	public AbilityBuffMultiplier(string datum_name, float factor, float duration_sec)
	{	
		buff_info = new BuffChangeStatByFactor(datum_name, factor, duration_sec);
	}

	public override void OnStart()
	{
		Buff.CreateBuffOnEntity<CSharpBuff>(Unit.GetEntityForPlayer(), buff_info);

		Color c = Color.blue;
		// Keeps blue's colour but sets alpha to 0.7 so the circle is partly see-through.
		c = new Color(c.r, c.g, c.b, 0.7f);
		VisibilityCircleManager.Create(new VisibilityScanRequest(Unit.GetEntityForPlayer().GetView().transform.position + Vector3.up * 0.1f, 3.0f, c, 0.25f, 0.1f), "");
	}

	public override void OnEnd()
	{

	}

	public override void OnUpdate()
	{

	}

	public override string GetName()
	{
		return buff_info.GetName();
	}

	public override string GetDescription()
	{
		return buff_info.GetDescription();
	}

	public override Sprite GetIcon()
	{
		return ArborConfig.DBSprite("img_default_ability_icon", "db_img");
	}
}
