/*
 * Examine action that opens a 400x300 text window showing examine_message. The window is titled
 * with the object's display_name datum, or with its GameObject name when there is none.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class AffExamine : Affordance {
    public string examine_message = "";

    public override string GetDisplayName() {
        return "Examine";
    }

    public override bool ShouldBeAvailable() {
        // Offered only when the message holds non-whitespace text, so null, "" and "  " all hide
        // it.
        return examine_message != null && examine_message.Trim() != "";
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return true;
    }

    public override void OnSelected() {
        string name = gameObject.name;
        HasData data = GetComponent<HasData>();
        if (data != null && data.HasDatum("display_name")) {
            name = data.GetDatumString("display_name");
        }

		ArborUIManager.RequestMenu(new ArborMenuConfig(){
			name = name,
			width = 400, height = 300,
			content_view = new ArborMenuSimpleStringViewInfo(examine_message),
		});
    }

    public void SetExamineMessage(string s) {
        this.examine_message = s;
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
