/*
 * Moves a GameObject by a fraction of the camera's displacement to give a parallax effect. On
 * enable it records the start position, now or at end of frame, creates the
 * "_ArborParallaxManager" object from Resources if none exists, and registers with it. It
 * unregisters on disable. ParallaxMove does nothing until the start position is recorded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParallaxGameobject : MonoBehaviour
{
    public float factor = 0.5f; //how far from the gameobject's initial position it will travel as the camera moves.

    private Vector3 initial_pos = Vector3.zero;

    public bool delayed_position_initialization = false;

    private bool ready = false;
    private void OnEnable()
    {
        if (!delayed_position_initialization)
        {
            SetInitialPosition(transform.position);
            ready = true;
        }
        else
        {            
            // The position is captured at end of frame, so moves made earlier that frame are
            // included; until then ready stays false.
            StartCoroutine(_DelayedPositionInitialization());
        }

        if (GameObject.Find("_ArborParallaxManager") == null)
        {
            GameObject manager = GameObject.Instantiate(Resources.Load<GameObject>("_ArborParallaxManager"));
            // Renaming the clone lets later Find calls match it, so a second manager is not
            // created.
            manager.name = "_ArborParallaxManager";
        }

        ArborParallaxManager.RegisterObject(this);
    }

    IEnumerator _DelayedPositionInitialization()
    {
        yield return new WaitForEndOfFrame();
        SetInitialPosition(transform.position);
        ready = true;
    }

    private void OnDisable()
    {
        ArborParallaxManager.UnregisterObject(this);
    }

    public void ParallaxMove(Vector3 movement)
    {
        if(!ready)
        {
            return;
        }
        // With factor 0.5 and a camera delta of (4,0,0), the object sits at initial_pos + (2,0,0).
        transform.position = initial_pos + ArborParallaxManager.GetCameraDelta() * factor;
    }

    public void SetInitialPosition(Vector3 p)
    {
        initial_pos = p;
    }
}
