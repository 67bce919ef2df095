using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class FadeOutOverTime : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    private CanvasGroup cg;
    public float duration_sec = 1;                  // Amount of time the element lingers.
    private float time_remaining = 1;               // How long until the element disappears.

    void Start() {
        cg = GetComponent<CanvasGroup>();
        cg.alpha = 1.0f;
        time_remaining = duration_sec;  
    }

    // ----------[ GAMEPLAY ]----------
    void Update() {
        time_remaining -= Time.deltaTime;
        
        // Adjust alpha according to time_remaining.
        float alpha_factor = time_remaining / duration_sec;
        if(alpha_factor > 0.0f) {
            cg.alpha = alpha_factor;
            cg.blocksRaycasts = true;
        }else {
            cg.blocksRaycasts = false;
            cg.alpha = 0.0f;
        }  
    }
}
