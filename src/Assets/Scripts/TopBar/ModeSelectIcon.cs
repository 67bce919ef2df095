/*
 * Per-icon behaviour on the mode screen. SetIndex stores the icon's position, id and display name,
 * and the coroutine reads the id and name back. Each frame the drop shadow is sized from the
 * icon's rect. While the pointer hovers, the icon and shadow tilt in time with the music beat,
 * otherwise they ease back upright. Start caches the transforms that Update and LateUpdate use.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModeSelectIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    int index = 0;
    RectTransform rt;
    RectTransform dropshadow;
    RectTransform icon_rt;
    bool hovered = false;
    public AnimationCurve dance_ease;

    public string mode_name = "";
    public string mode_id = "";
    void Start() {
        rt = GetComponent<RectTransform>();
        icon_rt = transform.FindDescendentWithName("icon").GetComponent<RectTransform>();
        dropshadow = transform.FindDescendentWithName("dropshadow").GetComponent<RectTransform>();
    }
    public void SetIndex(int ind, string _mode_id, string _mode_name) {
        index = ind;
        mode_id = _mode_id;
        mode_name = _mode_name;
    }
    void LateUpdate() {
        // The shadow is kept 1.5625 times the rect size; for example, a 128×128 rect gives a
        // 200×200 shadow.
        dropshadow.sizeDelta = rt.sizeDelta * 1.5625f;
    }
    void Update() {
        Quaternion rot_to_set = Quaternion.identity;
        if (hovered) {
            // Mathf.Sin takes radians, so a curve value of 1 tilts the icon by 0.05 rad, about 2.9
            // degrees.
            float angle = dance_ease.Evaluate(ArborAudioManager2.GetBeatProgress(0.5f, 0)) *  0.05f;
            Quaternion rotation = icon_rt.rotation;
            // An up vector of (sin a, cos a) tilts the icon by angle a around z.
            rotation.SetLookRotation(Vector3.forward, new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0));
            rot_to_set = rotation;
        }
        
        // Each frame closes 30% of the remaining rotation gap, so the easing speed depends on
        // frame rate.
        icon_rt.rotation = Quaternion.Slerp(icon_rt.rotation, rot_to_set, 0.3f);
        dropshadow.rotation = Quaternion.Slerp(dropshadow.rotation, rot_to_set, 0.3f);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
    }
}
