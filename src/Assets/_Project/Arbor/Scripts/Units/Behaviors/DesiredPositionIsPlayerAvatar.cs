/*
 * Makes this unit's desired position follow the player avatar, re-reading the avatar's position on
 * every physics step through FixedUpdate rather than once per frame.
 */
using UnityEngine;


[RequireComponent(typeof(HasDesiredPosition))]
public class DesiredPositionIsPlayerAvatar : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    private HasDesiredPosition desired_position;

    void Start() {
        desired_position = GetComponent<HasDesiredPosition>();
    }


    // ----------[ GAMEPLAY ]----------

    private void FixedUpdate() {
        desired_position.SetDesiredPosition(IsPlayerAvatar.GetPlayerAvatarPosition());
    }

}
