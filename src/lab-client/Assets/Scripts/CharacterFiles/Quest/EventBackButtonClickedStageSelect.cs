/*
 * Marker event published when the back button is used on stage select.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;


public class EventBackButtonClickedStageSelect
{
    public EventBackButtonClickedStageSelect () {}
}
