/*
 * Switches a unit between following the cursor marker and chasing and attacking the nearest
 * opponent. Once the unit is within 0.25 of the cursor target, the opponent behaviours take over,
 * and any new cursor target hands control back to the cursor marker.
 */
using UnityEngine;

public class IgnoreCursorWhenOpponentNear : MonoBehaviour
{
    private bool ignore_cursor_mode;
    private Vector3 previous_cursor_position;
    private DesiredPositionIsNearestOpponent opp;
    private DesiredPositionIsCursorMarker cur;
    private AttackDesiredPositionWhenClose att;

    private void Start()
    {
        this.previous_cursor_position = CursorManager.GetDesiredAvatarPosition();
        opp = this.GetComponent<DesiredPositionIsNearestOpponent>();
        cur = this.GetComponent<DesiredPositionIsCursorMarker>();
        att = this.GetComponent<AttackDesiredPositionWhenClose>();
    }

    private void Update()
    {
        // Needs both the opponent and cursor behaviours; without them it does nothing.
        if (opp == null || cur == null)
        {
            return;
        }

        if(Vector3.Distance(CursorManager.GetDesiredAvatarPosition(), this.transform.position) <= 0.25f)
        {
            ignore_cursor_mode = true;
        }
        
        // This runs after the arrival test, so a moved cursor wins on the same frame even if the
        // unit is already close.
        if (CursorManager.GetDesiredAvatarPosition() != this.previous_cursor_position)
        {
            this.ignore_cursor_mode = false;
            this.previous_cursor_position = CursorManager.GetDesiredAvatarPosition();
        }

        if(this.ignore_cursor_mode)
        {
            opp.enabled = true;
            att.enabled = true;
            cur.enabled = false;
            return;
        }
        else
        {
            opp.enabled = false;
            att.enabled = false;
            cur.enabled = true;
        }
    }
}
