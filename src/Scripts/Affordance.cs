/*
 * Base for actions that an object offers in its interaction menu. Each subclass supplies its
 * label, whether it is available, what happens when it is picked, and whether the menu then
 * closes. It also says whether it may run directly when it is the only available action.
 */
using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public abstract class Affordance : MonoBehaviour {
    protected GameObject source;
    public bool force_right_click_only = false;

    public abstract bool ShouldBeAvailable();
    public abstract bool ShouldExecuteWithoutMenuIfOnlyAffordance();
    public abstract string GetDisplayName();
    public abstract void OnSelected();
    public abstract bool ShouldCloseAfterSelected();

    public void SetSource(GameObject s) {
        source = s;
    }
}
