/*
 * Menu action that lists every MonoBehaviour subclass found in the game assembly and adds the
 * chosen one to this object; it reports itself as unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using RSG;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffAddComponent : Affordance {
    public override string GetDisplayName() {
        return "Add Component";
    }

    public override bool ShouldBeAvailable() {
        return false;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        List<Type> tooltippable_subclasses = GetTypesDerivedFromClass<MonoBehaviour>();
        List<string> names = new List<string>();
        List<Action> callbacks = new List<Action>();

        foreach (Type t in tooltippable_subclasses) {
            names.Add(t.Name);
            // Each foreach iteration gets its own t, so every callback adds the type listed beside
            // it.
            callbacks.Add(() => {
                gameObject.AddComponent(t);
            });
        }

        ArborUIManager.SimpleMenu(null, names, callbacks, "add_component", false, true, 250f, 0f, false, true);
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }


    public static List<Type> GetTypesDerivedFromClass<T>() where T : class
    {
        List<Type> result = new List<Type>();
        // Scans the assembly that contains ArborConfigManager and logs each match; IsSubclassOf
        // counts indirect subclasses but not T itself.
        foreach (var myType in Assembly.GetAssembly(typeof(ArborConfigManager)).GetTypes().Where(myType => myType.IsSubclassOf(typeof(T))))
        {
            result.Add(myType);
            ArborDebug.Log("FOUND CLASS [" + myType.FullName + "]");
        }

      return result;
    }
}
