/*
 * Keeps one status canvas alive across scene loads. It slides the main panel in or out according
 * to a static visibility flag, and hides the notepad when the player has no items. After each
 * scene load it points the canvas at the new main camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameplayStatusCanvas : MonoBehaviour
{
    private static GameplayStatusCanvas instance;
    private static bool is_visible = false;

    private Canvas canvas;
    private Image mugshot_im;
    private Image name_im;
    private RectTransform healthbar_rt;
    private RectTransform scroll_content_rt;
    private RectTransform notepad_rt;
    private RectTransform panel_rt;

    private EntityInfo player_data;

    public static void SetVisible(bool b) => is_visible = b;
    public static bool IsVisible() => is_visible;

    private void Awake()
    {
        // Later copies destroy themselves before subscribing to sceneLoaded, so only the surviving
        // instance receives scene events.
        if(instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);

        this.canvas = GetComponent<Canvas>();
        // These lookups depend on the exact child hierarchy; a missing name makes Find return null
        // and GetComponent throw.
        this.panel_rt = this.transform.Find("contents").GetComponent<RectTransform>();
        this.mugshot_im = this.transform.Find("contents").Find("mugshot").GetComponent<Image>();
        this.name_im = this.transform.Find("contents").Find("name").GetComponent<Image>();
        this.healthbar_rt = this.transform.Find("contents").Find("health_bar").GetComponent<RectTransform>();
        this.scroll_content_rt = this.transform.Find("contents").Find("notepad_content").Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>();
        this.notepad_rt = this.transform.Find("contents").Find("notepad_content").GetComponent<RectTransform>();
        SceneManager.sceneLoaded += _OnSceneLoaded;
    }

    void _OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        this.canvas.worldCamera = Camera.main;
        this.canvas.planeDistance = 0.5f;
    }

    void Update()
    {
        Vector3 target_position = new Vector3(70, 0);
        if(!is_visible)
        {
            target_position = new Vector3(-500, 0);
        }
        // The factor is 0.2 of the remaining distance per frame at 60 fps, scaled by frame time.
        // Lerp clamps t, so below about 12 fps the panel snaps straight to its target.
        this.panel_rt.anchoredPosition = Vector3.Lerp(this.panel_rt.anchoredPosition, target_position, 0.2f * Time.deltaTime * 60f);

        DrawHealth();


        Vector2 notepad_top = new Vector2(0, -93f);

        EntityInfo player = Unit.GetEntityForPlayer();
        if(player == null || Item.IsInventoryEmpty(player))
        {
            // Pushes the notepad 777 units further down, to -870, which moves it off screen.
            notepad_top = new Vector2(0, -93f-777f);
        }
        this.notepad_rt.anchoredPosition = Vector2.Lerp(this.notepad_rt.anchoredPosition, notepad_top, 0.2f * Time.deltaTime * 60f);
    }

    /// <summary>
    /// Caches the player entity and retries each frame until one exists.
    /// </summary>
    void DrawHealth()
    {
        if(this.player_data == null)
        {
            this.player_data = Unit.GetEntityForPlayer();
            if(this.player_data == null)
                return;
        }
    }

}
