using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// This singleton prepares special bubbles on demand.
/// </summary>
public class ArborSpeechManager : MonoBehaviour
{
    /// <summary>
    /// This singleton keeps track of itself.
    /// </summary>
    private static ArborSpeechManager _instance;

    /// <summary>
    /// The prefab object for what a bubble and its sprite look like.
    ///
    /// Assume the prefab comes with an ArborMiniSpeechBubble component attached.
    /// </summary>
    public GameObject speech_bubble_prefab;

    /// <summary>
    /// Contains the animation curve for fading in.
    ///
    /// Why doesn't ArborMiniSpeechBubble hold its own copy of this curve? There are cases where the transform of the
    /// bubble is destroyed, and the bubble itself is not. It is then a pain to wait for it to dissapear. How it works is:
    /// 
    /// * Destroy the target object
    /// * Create another object that tracks it, and when it is destroyed, also destroys its self.
    /// * Set the logic to fade out the bubble right then.
    ///
    /// This means, for a bubble reference, there's always a non-null transform to track at any moment.
    /// </summary>
    public AnimationCurve bubble_fadein;

    /// <summary>
    /// This method creates a bubble attached to the target with the given offset, with the common ease in/out curve provided by the ArborSpeechManager.
    /// </summary>
    /// <param name="msg">Message to show</param>
    /// <param name="target">Transform to follow</param>
    /// <param name="offset">Approximate offset from the transform to follow.</param>
    public static void CreateBubble(string msg, Transform target, Vector2 offset)
    {
        GameObject new_bubble = Instantiate(_instance.speech_bubble_prefab);
        ArborMiniSpeechBubble b = new_bubble.GetComponent<ArborMiniSpeechBubble>();
        b.Init(target, offset, _instance.bubble_fadein);

        new_bubble.transform.Find("inner_text").GetComponent<Text>().text = msg;

        new_bubble.name = "special bubble";
        ArborDebug.Log("SPAWNED BUBBLE");
    }

    /// <summary>
    /// This is the Unity Singleton component's constructor.
    /// </summary>
    private void Awake()
    {
        //This is a singleton
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        DontDestroyOnLoad(gameObject);
    }
}
