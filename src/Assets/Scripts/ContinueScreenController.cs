/*
 * Keeps one instance alive across scene loads and destroys any later duplicate in Awake.
 * LaunchContinue resets the static countdown and activates that instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ContinueScreenController : MonoBehaviour
{
  private static float countdown = 10;

  public static ContinueScreenController instance;
  private RectTransform background_image_rt;
  void Awake()
  {
    if (instance != null && instance != this)
    {
      Destroy(this.gameObject);
      return;
    }
    ArborGameObject.DontDestroyOnLoad(this.gameObject);
    instance = this;
  }
  /// <summary>
  /// Needs Awake to have run first, otherwise instance is null.
  /// </summary>
  public static void LaunchContinue(){
    countdown = 10;
    instance.gameObject.SetActive(true);
  }
  void Update()
  {
  }
}
