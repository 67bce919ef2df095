/*
 * Animates a wave icon. On Start the "unit" child grows from zero. After that, each frame it bobs
 * and tilts while a wave runs, or settles and gently pulses its height while WaveManager reports
 * resting or waiting. After Disappear it shrinks and is destroyed. Its x scale is kept negative,
 * so the icon always shows mirrored horizontally. Idle motion follows ArborTimeManager's delta
 * time, while the appear and disappear tweens use Unity's Time.time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaveImage : MonoBehaviour
{
    public RectTransform icon_rt;
    /// <summary>
    /// Goes false once, which makes Disappear run only once and sends Update to the resting pose
    /// from then on.
    /// </summary>
    private bool visible = true;

    float timer = 0;
    float time_offset = 0;

    Transform flag_t;

    public void Disappear()
    {
        if(!visible)
        {
            return;
        }
        visible = false;
        ArborCoroutine.ArborStartCoroutine2(DoDisappear(), this);
    }

    public void SetFlag(bool visible)
    {
        // The parameter shadows the visible field; only the flag child is toggled. flag_t is found
        // in Awake, so this works once the object exists.
        ArborDebug.Log("SET FLAG on " + gameObject.name + " " + visible);
        flag_t.gameObject.SetActive(visible);
    }

    void Awake()
    {
        flag_t = transform.FindDescendentWithName("flag_icon");
    }
    void Start()
    {
        // Offsets the sine phase by creation time so icons made at different moments do not move
        // in step.
        time_offset = ArborTimeManager.GetTime() * 100;
        icon_rt = transform.FindDescendentWithName("unit").GetComponent<RectTransform>();
        // Starts at zero so DoAppear grows it from nothing.
        icon_rt.localScale = Vector3.one * 0;
        ArborCoroutine.ArborStartCoroutine2(DoAppear(), this);
    }
    void Update()
    {
        //just in case.
        icon_rt.localScale = new Vector3(-Mathf.Abs(icon_rt.localScale.x), icon_rt.localScale.y, icon_rt.localScale.z);
        if (visible && !WaveManager.IsRestingOrWaiting())
        {
            NormalOperation();
        }
        else
        {
            DoResting();
        }
        
    }

    void NormalOperation()
    {
        timer += ArborTimeManager.GetDeltaArborTime() * 6;
        Quaternion desired_euler_angles = new Quaternion();
        // Tilt swings ±10 degrees; with timer advancing 6 per second the cycle lasts about 2π/6 ≈
        // 1.05 s.
        desired_euler_angles.eulerAngles = new Vector3(0, 0, Mathf.Sin(timer + time_offset) * 10f);
        icon_rt.localRotation = Quaternion.Lerp(icon_rt.localRotation, desired_euler_angles, 0.1f);


        // Abs of the sine makes a hop: y stays between -32 and -22 and touches bottom twice per
        // tilt cycle.
        icon_rt.localPosition = Vector3.Lerp(icon_rt.localPosition, new Vector3(0, -32, 0) + Vector3.up * Mathf.Abs(Mathf.Sin(timer + time_offset) * 10f), 0.1f); ;
        icon_rt.localScale = Vector3.Lerp(icon_rt.localScale, new Vector3(-1, 1, 1), 0.1f);
    }
    void DoResting()
    {
        timer += ArborTimeManager.GetDeltaArborTime() * 3;

        icon_rt.localRotation = Quaternion.Lerp(icon_rt.localRotation, Quaternion.identity, 0.1f);
        icon_rt.localPosition = Vector3.Lerp(icon_rt.localPosition, new Vector3(0, -32, 0), 0.1f);
        // Height scale pulses between 1 and 1.1 at half the normal speed, while width keeps the
        // mirrored -1.
        float rand_mod = Mathf.Abs(Mathf.Sin(timer + time_offset)) * 0.1f + 1;
        icon_rt.localScale = Vector3.Lerp(icon_rt.localScale, new Vector3(-1, rand_mod, 1), 0.1f);
    }

    IEnumerator DoDisappear()
    {
        float duration_sec = 0.5f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;

        Vector3 initial_scale = icon_rt.localScale;
        // Vector3.Lerp clamps progress, so the frame that pushes it past 1 still lands exactly on
        // zero scale before Destroy.
        while (progress <= 1)
        {
            progress = (Time.time - initial_time) / duration_sec;
            icon_rt.localScale = Vector3.Lerp(initial_scale, Vector3.zero, progress);
            
            yield return null;
        }
        Destroy(gameObject);
    }
    IEnumerator DoAppear()
    {
        float duration_sec = 0.5f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;

        Vector3 initial_scale = Vector3.zero;
        icon_rt.localScale = initial_scale;
        // Matches the mirrored scale NormalOperation eases toward, so handing over shows no jump.
        Vector3 final_scale = new Vector3(-1, 1, 1);
        while (progress <= 1)
        {
            progress = (Time.time - initial_time) / duration_sec;
            icon_rt.localScale = Vector3.Lerp(initial_scale, final_scale, progress);

            yield return null;
        }
    }
}
