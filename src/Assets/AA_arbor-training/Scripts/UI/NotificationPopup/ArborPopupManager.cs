using UnityEngine;

using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
///
/// This script should be attached to NotificationCanvas in our scene.
///
/// </summary>
public class ArborPopupManager : MonoBehaviour
{
    /// <summary>
    /// A database designed to hold notifications pending display.
    /// </summary>
    private static Queue<ArborPopupConfig> popup_requests = new Queue<ArborPopupConfig>();
    /// <summary>
    /// Singleton instance.
    /// </summary>
    private static ArborPopupManager instance;

    /// <summary>
    /// The prefab that we will create, upon request of a popup.
    /// </summary>
    public GameObject notification_popup_prefab;
    public GameObject button_prefab;
    public GameObject input_field_prefab;

    /// <summary>
    /// This will be run when the scene containing this gameobject appears to the player for the first time.
    /// </summary>
    private void Awake()
    {
        //This is a singleton
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        //Never destroy on load. This allows us to preload notification canvases.
        ArborGameObject.DontDestroyOnLoad(gameObject);
        popup_requests.Clear();
    }

    /// <summary>
    /// This monobehaviour instance will be run once per video frame. (60fps aka ~ 0.01666 seconds DESKTOP)
    /// </summary>
    private void Update()
    {
        // Nothing to process
        if (popup_requests.Count <= 0) return;

        // Too busy
        if (ArborNotificationPopup.IsPopupPresent()) return;

        _Process(popup_requests.Dequeue());
    }

    /// <summary>
    /// This function generates, or attempts to, a popup canvas.
    /// </summary>
    /// <param name="s">S.</param>
    public static void Create(string s)
    {
        Create(
            new ArborPopupConfig
            {
                prompt = s,
                buttons = {
                    new StringFunctionPair("Continue", null)
                }
            }
        );
    }

    /// <summary>
    /// This function generates, or attempts to, a popup canvas with the given configuration.
    /// </summary>
    /// <param name="config">Config.</param>
    public static void Create(ArborPopupConfig config)
    {
        // Already exists
        if (popup_requests.Contains(config)
            && ArborNotificationPopup.IsPopupPresent() == false)
        {
            return;
        }

        if (IsThisPopupAlreadyInQueue(config))
        {
            return;
        }

        popup_requests.Enqueue(config);
    }

    /// <summary>
    /// This method actually generates a popup canvas.
    /// 
    /// Note:
    /// This method does not check if the canvas already exists.
    /// It is expected that IsPopupPresent()==false before invoking this method.
    /// 
    /// </summary>
    /// <param name="config"></param>
    private static void _Process(ArborPopupConfig config)
    {
        // Create a notification popup from layout in unity.
        GameObject new_popup = Instantiate(instance.notification_popup_prefab);

        // This used to be a named constant, but unfortunately isn't perfect for mobile.
        GameObject Canvas = GameObject.Find("_CanvasTop");
        //When in the game
        if (Canvas == null)
        {
            Canvas = GameObject.Find("IntroCanvas");
        }

        if (Canvas == null)
        {
            Canvas = new GameObject();
            Canvas canvasComponent = Canvas.AddComponent<Canvas>();
            canvasComponent.renderMode = RenderMode.ScreenSpaceOverlay;

            var scaler = Canvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            Canvas.AddComponent<GraphicRaycaster>();
            Canvas.layer = LayerMask.NameToLayer("UI");
            Canvas.AddComponent<RectTransform>();
            Canvas.name = "_CanvasTop";
        }

        ArborDebug.Log(new_popup);
        ArborDebug.Log(Canvas);

        // Make it injected in our current scene.
        new_popup.GetComponent<RectTransform>().SetParent(Canvas.GetComponent<RectTransform>(), false);

        //Begin the popup by setting the prompt.
        new_popup.GetComponent<ArborNotificationPopup>().t.text = config.prompt;

        foreach (StringFunctionPair p in config.buttons)
        {
            //Instantiate prefab for each button.
            GameObject new_button = Instantiate(instance.button_prefab);
            new_button.GetComponent<RectTransform>().SetParent(new_popup.transform.Find("PanelInner").Find("button_container"), false);
            new_button.transform.Find("Text").GetComponent<Text>().text = p.s;

            new_button.GetComponent<Button>().onClick.AddListener(
            () => {
                new_popup.GetComponent<ArborNotificationPopup>().ClickedOption(p, config);
            });
        }

        //inputs
        // Order in which we instantiate them matters

        foreach (string s in config.input_fields)
        {
            //Instantiate prefab for each input field.
            GameObject new_input_field = Instantiate(instance.input_field_prefab);
            new_input_field.GetComponent<RectTransform>().SetParent(new_popup.transform.Find("PanelInner").Find("input_container"), false);
            new_input_field.transform.Find("Placeholder").GetComponent<Text>().text = s;
        }

        ArborNotificationPopup.active_config = config;
    }

    private static bool IsThisPopupAlreadyInQueue(ArborPopupConfig config)
    {
        foreach (ArborPopupConfig c in popup_requests)
        {
            if (c.prompt == config.prompt)
            {
                return true;
            }
        }

        //Also make sure there isn't an active notification popup already with the same configuration
        if (ArborNotificationPopup.active_config != null
            && ArborNotificationPopup.active_config.prompt == config.prompt)
        {
            return true;
        }
        return false;
    }
}
