using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Note:
/// This component should be attached to prefabs/debug_mini_text.
/// 
/// Feature:
/// This functions as the text that appears above an exhibited position.
/// It flies in from below.
/// 
/// Recipe:
/// OnStart, it determines its initial position.
/// Then it animates until it expires.
/// 
/// </summary>
public class DebugMiniText : MonoBehaviour
{
    /// <summary>
    /// Used for the lifetime duration of this object. While there exists
    /// objects before "expiring" (mid-animation), they will read from this dictionary.
    /// </summary>
    private static System.Collections.Generic.Dictionary<DebugMiniText, Vector3> exhibit_positions
        = new System.Collections.Generic.Dictionary<DebugMiniText, Vector3>();

    /// <summary>
    /// The initial time used to animate in. This is used during start coroutine.
    /// </summary>
    private float init_time;

    public ArborTarget anchor;

    /// <summary>
    /// The UI text field.
    /// </summary>
    private Text text;

    /// <summary>
    /// The CanvasGroup that allows for opacity.
    /// </summary>
    private CanvasGroup text_cg;

    /// <summary>
    /// The RectTransform that contains the location of the text object.
    /// </summary>
    private RectTransform text_rt;

    /// <summary>
    /// The initial colour of the text.
    /// </summary>
    public Color initial_color;

    /// <summary>
    /// The final colour of the text.
    /// </summary>
    public Color final_color;

    /// <summary>
    /// Defines the animation curve. Also known as ease (x_factor).
    /// </summary>
    public AnimationCurve ease;
    private float intro_duration = 0.25f;

    /// <summary>
    /// This is the initial offset that the text starts with before animating in, which is essentially zero.
    /// </summary>
    private Vector2 init_offset = Vector2.zero;

    /// <summary>
    /// This is the position that the text animates towards, and where it stopped at when initial animation finishes.
    /// </summary>
    private Vector2 exhibit_offset = Vector2.zero;

    /// <summary>
    /// While exhibiting, the text animates in and waits for this duration before animating out. Animating colour perists throughout this duration.
    /// </summary>
    private float exhibit_duration = 0.75f;

    /// <summary>
    /// OnStart, it determines its initial position.
    /// Then it animates until it expires.
    /// </summary>
    private void Start()
    {
        // Caches for animation.
        text = GetComponent<Text>();
        text_cg = GetComponent<CanvasGroup>();
        text_rt = GetComponent<RectTransform>();

        // Initial values
        text_cg.alpha = 0;
        text.color = initial_color;

        exhibit_offset = Vector3.up * 50;

        exhibit_offset = GetPossibleExhibitOffset(exhibit_offset);

        init_offset = exhibit_offset + Vector2.down * 50;

        text_rt.anchoredPosition = init_offset + GetAnchoredPositionFromWorldPosition(anchor.GetPosition().position);

        ArborCoroutine.ArborStartCoroutine2(
            AnimateColor(
                exhibit_duration + intro_duration
            ),
            this
        );

        ArborCoroutine.ArborStartCoroutine2(
            Animate(),
            this
        );
    }

    /// <summary>
    /// Animates the text from initial colour to final colour.
    /// </summary>
    /// <param name="duration_sec"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator AnimateColor(float duration_sec)
    {
        float initial_time = ArborTimeManager.GetTime();
        float progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;

        while (progress < 1)
        {
            text.color = Color.Lerp(initial_color, final_color, progress);
            progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;
            yield return null;
        }
        text.color = final_color;
    }

    /// <summary>
    /// Given a vector, if it conflicts with any other DebugMiniText that has yet to finish animating,
    /// slightly adjusts this object's position and tries again.
    /// </summary>
    /// <param name="offset"></param>
    /// <returns></returns>
    private Vector3 GetPossibleExhibitOffset(Vector3 offset)
    {
        float min_distance_key = 0;

        bool try_again;
        do
        {
            try_again = false;
            foreach (Vector3 position in exhibit_positions.Values)
            {
                if (Vector3.Distance((Vector3)((Vector2)offset + GetAnchoredPositionFromWorldPosition(anchor.GetPosition().position)), position) < 40)
                {
                    try_again = true;
                    min_distance_key += 10;
                    offset += Random.onUnitSphere * min_distance_key;
                    break;
                }
            }
        } while (try_again == true);

        return offset;
    }

    /// <summary>
    /// Updates the exhibit positions.
    /// </summary>
    private void Update()
    {
        exhibit_positions[this] = text_rt.anchoredPosition;
    }

    /// <summary>
    /// This coroutine animates the text in, holds it for the exhibit duration, then animates it out.
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator Animate()
    {
        init_time = ArborTimeManager.GetTime();

        float progress = (ArborTimeManager.GetTime() - init_time) / intro_duration;
        while (progress < 1)
        {
            text_cg.alpha = progress;

            progress = (ArborTimeManager.GetTime() - init_time) / intro_duration;

            text_rt.anchoredPosition = Vector2.LerpUnclamped(
                init_offset,
                exhibit_offset,
                ease.Evaluate(progress)
            ) + GetAnchoredPositionFromWorldPosition(anchor.GetPosition().position);

            yield return null;
        }

        init_time = ArborTimeManager.GetTime();

        while ((ArborTimeManager.GetTime() - init_time) < exhibit_duration)
        {
            text_rt.anchoredPosition = exhibit_offset + GetAnchoredPositionFromWorldPosition(anchor.GetPosition().position);
            yield return null;
        }

        init_time = ArborTimeManager.GetTime();

        progress = (ArborTimeManager.GetTime() - init_time) / intro_duration;
        while (progress < 1)
        {
            text_cg.alpha = 1 - progress;

            progress = (ArborTimeManager.GetTime() - init_time) / intro_duration;

            text_rt.anchoredPosition = Vector2.LerpUnclamped(
                exhibit_offset,
                init_offset,
                progress
            ) + GetAnchoredPositionFromWorldPosition(anchor.GetPosition().position);

            yield return null;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// This calculates what screen position to place the text at, using the current camera's viewport to world position as reference.
    /// </summary>
    /// <param name="world_pos"></param>
    /// <returns></returns>
    public static Vector2 GetAnchoredPositionFromWorldPosition(Vector3 world_pos)
    {
        Vector2 origin_float = Camera.main.WorldToViewportPoint(
            world_pos
        );

        return new Vector2(
            origin_float.x
            * ArborUIManager.GetRootRT().sizeDelta.x
            - ArborUIManager.GetRootRT().sizeDelta.x * 0.5f,

            origin_float.y
            * ArborUIManager.GetRootRT().sizeDelta.y
            - ArborUIManager.GetRootRT().sizeDelta.y * 0.5f
        );
    }

    public static void Create(
        Vector3 pos,
        string message,
        Color col,
        Color final_col,
        float duration_sec = 0.75f,
        float text_height = 80)
    {
        GameObject go = Instantiate(
            PrefabBank.GetPrefab(
                "debug_mini_text"
            )
        );
        go.GetComponent<RectTransform>().SetParent(
            ArborUIManager.GetRootRT(),
            false
        );

        go.GetComponent<RectTransform>().anchoredPosition = Vector2.down * 50
                                                            + GetAnchoredPositionFromWorldPosition(pos);

        go.GetComponent<Text>().text = message;
        go.GetComponent<Text>().color = col;
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, text_height);
        go.GetComponent<CanvasGroup>().alpha = 0;
        go.GetComponent<DebugMiniText>().initial_color = col;
        go.GetComponent<DebugMiniText>().final_color = final_col;
        go.GetComponent<DebugMiniText>().exhibit_duration = duration_sec;
        go.GetComponent<DebugMiniText>().anchor = new ArborTarget(pos);
    }

    public static void Create(
        Transform t,
        string message,
        Color col)
    {
        Create(
            t.position + Vector3.up,
            message,
            col,
            col
        );
    }

    private void OnDestroy()
    {
        if (exhibit_positions.ContainsKey(this))
        {
            exhibit_positions.Remove(this);
        }
    }
}
