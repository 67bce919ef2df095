/*
 * Sends units that stay inside this trigger to a spawn point in another stage. SetData stores the
 * target stage and spawn index. OnTriggerStay keeps a running time per object and starts
 * MoveToStage each time that time passes 0.25. For the player, MoveToStage also fades the
 * transition panel to black, moves the camera rig, switches the current stage and fades back. A
 * static flag keeps two player transitions from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class Door : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    private string stage_id = "-1";
    private int spawn_point_index = 0;
    /// <summary>
    /// Static, so it is shared by all doors; it is true while a player transition is running.
    /// </summary>
    public static bool is_transitioning_area = false;

    /// <summary>
    /// Expects "stage?index"; for example, "5?2" gives stage_id "5" and index 2, while "5" alone
    /// gives index 0. A non-numeric index makes int.Parse throw, and any text after a second '?' is
    /// ignored.
    /// </summary>
    public void SetData(string s) {
        string[] datums = s.Split('?');
        stage_id = datums[0];
        if(datums.Length > 1) { 
            spawn_point_index = int.Parse(datums[1], CultureInfo.InvariantCulture);
        }else {
            spawn_point_index = 0;
        }
    }

    // ----------[ GAMEPLAY ]----------
    Dictionary<GameObject, float> timer = new Dictionary<GameObject, float>();
    /// <summary>
    /// Runs each physics step while a collider is inside; colliders without HasTeam are ignored.
    /// </summary>
    void OnTriggerStay(Collider collision) {
        HasTeam collision_team = collision.GetComponent<HasTeam>();
        if(collision_team == null) {
            return;
        }
        bool is_player = collision_team.gameObject.name == "player";

        if(collision_team.gameObject.GetComponent<UnitNavigation>() != null) { // Avoid warps (not to NPCs).

            if(!timer.ContainsKey(collision.gameObject)) {
                timer[collision.gameObject] = 0.0f;              
            }
            // The timer uses arbor time, not Unity time, so it follows the game's own time scale.
            timer[collision.gameObject] += ArborTimeManager.GetDeltaArborTime();
            // The timer restarts after each warp, so a unit that stays inside is warped again.
            // With 0.016 per step, 15 steps give 0.24, and the 16th gives 0.256, which fires.
            if(timer[collision.gameObject] > 0.25f) {
                timer[collision.gameObject] = 0.0f;
                StartCoroutine(MoveToStage(collision.transform, is_player));
            }
        }
    }

    IEnumerator MoveToStage(Transform unit_t, bool player) {

        // The panel is looked up by name on every call, even for non-players, so the scene must
        // contain Canvas/AreaTransitionPanel.
        CanvasGroup area_transition_panel_cg = GameObject.Find("Canvas").transform.Find("AreaTransitionPanel").GetComponent<CanvasGroup>();
        if(player) {
            // A second player warp during a transition exits here. Non-player units skip the fade
            // and are moved at once.
            if(is_transitioning_area) {
                yield break;
            }
            is_transitioning_area = true;

            // Transtion to black.
            while(area_transition_panel_cg.alpha < 1.0f) {
                // Alpha rises by 2 per second, so the fade takes about 0.5 seconds.
                area_transition_panel_cg.alpha += 2.0f * Time.deltaTime;
                yield return null;
            }
        }

        // Move to door exit position.
        Vector3 dest_pos = IsDoorEntry.GetPositionOfDoorEntry(stage_id, spawn_point_index);
        unit_t.position = dest_pos;

        if(player) {

            CursorManager.SetDesiredAvatarPosition(dest_pos);
            // The rig is placed 15 units back along its own forward axis. The desired position is
            // set to the same point so that the follow logic does not pull the camera back.
            Camera.main.transform.parent.position = dest_pos - Camera.main.transform.parent.forward * 15f;

            Camera.main.transform.parent.GetComponent<HasDesiredPosition>().SetDesiredPosition(dest_pos - Camera.main.transform.parent.forward * 15f);
            Stage.SetCurrentStageID(stage_id);
            // Transition to visible again.
            while(area_transition_panel_cg.alpha > 0.0f) {
                area_transition_panel_cg.alpha -= 2.0f * Time.deltaTime;
                yield return null;
            }
            // Cleared only after the fade-in ends, so another player warp is refused until the
            // screen is visible again.
            is_transitioning_area = false;
        }

    }
}
