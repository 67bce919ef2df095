/*
 * Coroutine that requests a fade to the scene named "generic_scene" unless already there, then
 * yields one frame at a time until that scene is current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenericSceneManager : MonoBehaviour
{
    public static IEnumerator LoadGenericScene(string tag)
    {
        if(SceneTransitionManager.GetCurrentSceneName() != "generic_scene")
        {
            ArborSceneManagerLuaProxy.RequestFade("generic_scene");
        }

        while(SceneTransitionManager.GetCurrentSceneName() != "generic_scene")
        {
            yield return null;
        }
    }
}
