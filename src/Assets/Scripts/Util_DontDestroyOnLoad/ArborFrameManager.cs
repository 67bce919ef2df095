using UnityEngine;
using UnityEngine.SceneManagement;

public class ArborFrameManager : MonoBehaviour
{
    private static ArborFrameManager instance;

    private static float initial_ortho_size = 5;

    public static Vector3 GetTopLeftCorner()
    {
        // Reference issue.
        Initialize();

        if (cam == null)
        {
            return Vector3.zero;
        }

        // Screen space starts at the bottom-left, so (0, Screen.height) is the top-left corner.
        return cam.ScreenToWorldPoint(new Vector3(0, Screen.height));
    }

    static Camera cam;

    private static void _OnLoadedScene(Scene a, LoadSceneMode __)
    {
        // Sometimes Start() isn't invoked on time.
        Initialize();

        if (cam == null)
        {
            return;
        }

        // unity aspect ratio via 1920x1080
        var _targetaspect = 1.78f;

        // current window aspect ratio
        var windowaspect = (float)Screen.width / (float)Screen.height;

        var viewdimensionY = cam.orthographicSize * 2f;
        // height at the current scale
        var scaleheight = _targetaspect * viewdimensionY / windowaspect;

        // Only windows narrower than 16:9 change the size. Example: at 4:3 (1.333) with size 5,
        // the height becomes 1.78*10/1.333 ≈ 13.35, so the size becomes about 6.68.
        if (windowaspect < _targetaspect)
        {
            cam.orthographicSize = scaleheight * 0.5f;
        }
    }

    private static void Initialize()
    {
        // Unity's == null is also true for a destroyed camera, so a camera left over from an
        // earlier scene is swapped for the new Camera.main.
        if (cam == null)
        {
            cam = Camera.main;
        }
    }

    void Awake()
    {
        // This is a singleton
        // We don't want multiple copies of this
        if (instance != null
            && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        // Persist across scene loads.
        ArborGameObject.DontDestroyOnLoad(gameObject);
        // Only the surviving instance subscribes, so the handler runs once per load.
        SceneManager.sceneLoaded += _OnLoadedScene;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
