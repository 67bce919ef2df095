using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The purpose of this manager is to keep track of anything that parallaxes.
/// </summary>
public class ArborParallaxManager : MonoBehaviour
{
    private static ArborParallaxManager instance;
    /// <summary>
    /// This static list outlives scenes. Objects stay registered until they unregister themselves.
    /// </summary>
    private static List<ParallaxGameobject> parallax_objects = new List<ParallaxGameobject>();

    /// <summary>
    /// This initial cam position keeps track of where the camera was when the gameplay scene was loaded. For things like ParallaxGameObject, this allows
    /// them to slowly fade in towards a final position.
    /// </summary>
    static Vector3 initial_cam_position = Vector3.zero;

    static Vector3 previous_position = Vector3.zero;

    public static Vector3 GetInitialCamPosition()
    {
        return initial_cam_position;
    }

    /// <summary>
    /// This function returns the total distance delta that the camera has travelled, since the start of the level.
    /// 
    /// IMPORTANT:
    /// The camera's initial starting position does not persist across scene changes.
    /// </summary>
    /// <returns></returns>
    public static Vector3 GetCameraDelta()
    {
        // By default, the camera is positioned at zero.

        return Camera.main.transform.position - initial_cam_position;
    }

    public static void RefreshInitialCamPosition()
    {
        initial_cam_position = Camera.main.transform.position;
    }

    void Awake()
    {
        // This is a singleton
        instance = this;

        SceneManager.sceneLoaded += _OnSceneLoaded;
        //Initialize variables.
        _OnSceneLoaded(new Scene(), LoadSceneMode.Single);
    }

    /// <summary>
    /// Upon loading a new scene, reset any multi-scene variables.
    /// </summary>
    private static void _OnSceneLoaded(Scene a, LoadSceneMode __)
    {
        // During boot screen, main may be null, so don't even try.
        if (Camera.main == null)
        {
            return;
        }

        initial_cam_position = Camera.main.transform.position;
        // Resetting this makes the first LateUpdate after a load give a zero delta, instead of a
        // jump between the two scenes' camera positions.
        previous_position = Camera.main.transform.position;
    }

    /// <summary>
    /// Adding an object to this manager ensures it will continue to trace the camera as it travels
    /// in an adjustable way.
    /// </summary>
    /// <param name="p"></param>
    public static void RegisterObject(ParallaxGameobject p)
    {
        // Duplicates are allowed. An object added twice moves twice per frame, and each Remove
        // takes away only one entry.
        parallax_objects.Add(p);
    }

    /// <summary>
    /// Removing an object will remove it from following the camera.
    /// </summary>
    /// <param name="p"></param>
    public static void UnregisterObject(ParallaxGameobject p)
    {
        parallax_objects.Remove(p);
    }

    /// <summary>
    /// For every registered object, move it by some delta magnitude along the cam delta.
    /// </summary>
    void LateUpdate()
    {
        // During boot screen, main may be null, so don't even try.
        if (Camera.main == null)
        {
            return;
        }

        // Track how the camera moves.
        Vector3 cam_delta = Camera.main.transform.position - previous_position;

        // Registering or unregistering inside ParallaxMove changes the list mid-loop and throws
        // InvalidOperationException.
        foreach (ParallaxGameobject p in parallax_objects)
        {
            p.ParallaxMove(cam_delta);
        }

        // Taken after the moves, so the next delta covers exactly one frame.
        previous_position = Camera.main.transform.position;
    }
}
