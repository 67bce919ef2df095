/*
 * Talk action that opens the dialogue node named by dialogue_node_id; it is offered only when that
 * id holds non-whitespace text.
 */
using System;

using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffTalk : Affordance {
    public string dialogue_node_id = "";

    public override string GetDisplayName() {
        return "\"Hey\"";
    }

    public override bool ShouldBeAvailable() {
        return dialogue_node_id != null && dialogue_node_id.Trim() != "";
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        CharacterStatusCanvas.RequestDialogue(new DialogueRequest(dialogue_node_id));
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
