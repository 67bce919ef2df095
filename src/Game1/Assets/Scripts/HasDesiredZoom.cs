using UnityEngine;

/// <summary>
/// <c>HasDesiredZoom</c> is a mini-class, in that it just sets and gets an orthographic camera zoom.
/// The zoom is clamped between 2 and the maximum zoom for the current stage, which is updated
/// whenever a stage is loaded.
/// </summary>
public class HasDesiredZoom : MonoBehaviour {
    float desired_zoom = 4.0f;
    float max_zoom_for_stage = 10.0f;

    public void SetDesiredZoom(float ortho_zoom) {
        desired_zoom = ortho_zoom;
    }

    public float GetDesiredZoom() {
        
        if (desired_zoom > max_zoom_for_stage) {
            desired_zoom = max_zoom_for_stage;
        }

        if (desired_zoom < 2.0f) {
            desired_zoom = 2.0f;
        }

        return desired_zoom;
    }

    private void Awake() {
        Camera c = this.GetComponent<Camera>();
        if (c == null) {
            c = gameObject.GetComponentInChildren<Camera>();
        }

        desired_zoom = c.orthographicSize;

        // globalsetters
        Stage.RegisterStageLoadedCallback(_StageUpdated);
       
    }

    private void OnDestroy() {
        // globalsetters
        Stage.UnregisterStageLoadedCallback(_StageUpdated);
    }

    void _StageUpdated(StageDatum a) {
        CentroidResult result = Stage.GetStageCentroid();
        if (result != null) {
            this.max_zoom_for_stage = result.ortho_cam_size;
        }
    }

}
