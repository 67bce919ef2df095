/*
 * Every two seconds, for as long as the object lives, takes one unit of cur from each visible
 * opponent within sight distance that still has some, and adds the total to item id 7 in an
 * inventory. Units on team player credit the player's entity; others credit their own. For
 * example, three opponents holding cur 5, 0 and 2 yield 2, leaving 4, 0 and 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CanHarvest : MonoBehaviour
{
    private HasVision vision;
    private HasTeam team;

	// Use this for initialization
	void Start ()
    {
        vision = GetComponent<HasVision>();
        team = GetComponent<HasTeam>();
        StartCoroutine(CollectionPolling());
    }

    private IEnumerator CollectionPolling()
    {
        while (true)
        {
            yield return new WaitForSeconds(2);
            Collect();
        }
    }

    private void Collect()
    {
        // Without vision or team nothing is collected, but the polling coroutine keeps running.
        if (vision == null || team == null)
        {
            return;
        }

        var visible_opponents = HasTeam.GetVisibleOpponentsWithinRange(team.GetTeamName(), this.transform.position, vision.GetSightDistance());

        var num_currency_collected = 0f;
        foreach (var visible_opponent in visible_opponents)
        {
            var data = visible_opponent.GetComponent<HasData>();
            var currency = data.GetDatumFloat("cur");
            if (currency <= 0) continue;

            data.SetDatum("cur", currency - 1);
            ++num_currency_collected;
        }

        if (num_currency_collected <= 0)
        {
            return;
        }

        if (team.GetTeamName() == "player")
        {
            Item.ChangeItemInInventory(Unit.GetEntityForPlayer(), 7, (int)num_currency_collected);
        }
        else
        {
            Item.ChangeItemInInventory(GetComponent<HasData>().GetEntity(), 7, (int)num_currency_collected);
        }

        // Shows the amount as a green popup such as $2.
        DebugMiniText.Create(this.transform, "$" + num_currency_collected, Color.green);
    }
}
