/*
 * Shows a notification with the current platform, config version and engine version when the
 * attached Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionButton : MonoBehaviour
{
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(_OnClick);
    }
    void _OnClick()
    {
        ArborUIManager.SimpleNotification("~"+Application.platform+" Version~\n\nConfig Version\n"+ArborConfig.GetConfigVersion()+"\n\nEngine Version\n"+ArborConfig.GetEngineVersion(), "Game Version", true);
    }
}
