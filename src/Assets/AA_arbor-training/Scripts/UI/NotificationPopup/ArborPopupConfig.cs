using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
//
//How ArborPopups work is that they take in an ArborPopupConfig object. This object contains the basic layout for how to:
// - display a popup
// - any input fields visible in the popup (unselectable grey placeholder)
// - any buttons (coupling a string with a callback)
//
// This is then sent to the prefab ui_notification_popup, which lives on the "Canvas" asset
//
/// </summary>
public class ArborPopupConfig
{
    public string prompt;
    public List<string> input_fields = new List<string>();
    public List<StringFunctionPair> buttons = new List<StringFunctionPair>();

}
