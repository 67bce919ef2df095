/*
 * Once at start, shows the config and engine versions on two Text lines.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigVersionText : MonoBehaviour {
  void Start() {
    GetComponent<Text>().text = "Config " + ArborConfig.GetConfigVersion() + "\nEngine " + ArborConfig.GetEngineVersion();
  }
}
