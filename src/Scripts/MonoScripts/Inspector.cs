/*
 * A popup that follows a target transform on screen and lists every tower type. Picking one
 * publishes EventCreateTower for the target's grid cell and closes the popup. Only one popup
 * exists at a time, and the target is a static field that Create sets before the prefab is
 * spawned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Inspector: MonoBehaviour
{
    private static Inspector instance;
    private static Transform target;

    private RectTransform rt;
    private RectTransform content_rt;
    private CanvasGroup cg;

    private void Awake()
    {
        // A newer popup replaces an older one.
        if(instance != null)
        {
            Destroy(instance.gameObject);
        }
        this.rt = this.GetComponent<RectTransform>();
        this.cg = GetComponent<CanvasGroup>();
        cg.alpha = 0;
        instance = this;
    }

    private void Start()
    {
        this.content_rt = this.transform.Find("body").Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>();
        var button_del = this.transform.Find("close_button").GetComponent<UnityEngine.UI.Button>();
        button_del.onClick.AddListener(() => {
            Destroy(this.gameObject);
        });
        InitItemsTowerConstruction();
    }

    private Vector2 GetDestination()
    {
        // Screen x is shifted left by half the screen width; for example, a target at screen x
        // 1000 on a 1920-wide screen gives 40.
        Vector2 to_return = Camera.main.WorldToScreenPoint(target.transform.position) - Vector3.right * Screen.width * 0.5f + Vector3.up * 0;
        return to_return;
    }

    public void GoToDestination()
    {
        var to_return = this.GetDestination();
        this.rt.anchoredPosition = to_return;
    }

    private void Update()
    {
        // The popup closes itself once the target is destroyed.
        if (target == null)
        {
            Destroy(this.gameObject);
            return;
        }
        if (cg.alpha < 0.8f)
        {
            // Fades in from 0 to about 0.8 over roughly eight frames.
            cg.alpha += 0.1f;
        }
        Vector2 end = GetDestination();
        // t is 1 at 60 fps, which snaps the popup to the target; at 120 fps it moves halfway each
        // frame.
        this.rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, end, 1 * Time.deltaTime * 60);
    }

    private void InitItemsTowerConstruction()
    {
        foreach (int tower_id in Tower.GetTowerIDs())
        {
            Dictionary<string, string> tower_data = Tower.GetTowerData(tower_id);
            Dictionary<string, string> tower_aesthetic_data = Tower.GetTowerAestheticData(tower_id);

            // Each tower's data must hold "display_name" and "cst", and its aesthetic data must
            // hold "standard"; a missing key throws.
            string name = tower_data["display_name"];
            string cost = tower_data["cst"];
            Sprite spr = ArborConfig.GetSprite(tower_aesthetic_data["standard"], "tower_aesthetics");

            GameObject go = Instantiate(PrefabBank.GetPrefab("inspector_item"));
            go.transform.SetParent(this.content_rt, false);

            go.transform.Find("Text").GetComponent<Text>().text = name + "\nCOST : " + cost;
            go.transform.Find("Image").GetComponent<Image>().sprite = spr;

            go.GetComponent<Button>().onClick.AddListener(() => {
                // Each button keeps its own tower_id, and target is read at the time of the click.
                st(tower_id, target);
            });
        }
    }

    private void st(int tid, Transform t)
    {
        // The target position is rounded to a grid cell, so (2.6, 0, 4.4) becomes (3, 4).
        ArborEventBus.Publish(new EventCreateTower(new Vector2Int(Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.z)), tid));
        Destroy(this.gameObject);
    }

    public static void Create(Transform _target)
    {
        target = _target;
        GameObject inspector_popup = Instantiate(PrefabBank.GetPrefab("inspector_popup"));
        inspector_popup.transform.SetParent(GameObject.Find("Canvas").transform, false);

        Vector2 correct_position = Camera.main.WorldToScreenPoint(target.position);

        // Instantiate has already run Awake, so rt exists and the popup starts at the target
        // instead of sliding in.
        inspector_popup.GetComponent<Inspector>().GoToDestination();
    }
}

public class EventCreateTower
{
    public Vector2Int location;
    public int tower_id;

    public EventCreateTower(Vector2Int _location, int _tower_id)
    {
        location = _location;
        tower_id = _tower_id;
    }
}
