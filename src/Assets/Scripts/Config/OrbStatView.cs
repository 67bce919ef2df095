/*
 * Draws a circular gauge for one named stat of an entity, either fixed in place or following the
 * entity across the status canvas. Start caches the child UI parts, resolves the entity from its
 * key, builds the keys used to look up the maximum and the Lua scripts, and subscribes _Refreshed
 * to config refresh, scene change and stage load so that icon, color and label settings are
 * reloaded; OnDestroy removes those subscriptions. Every frame Update animates scale and position.
 * On every fifth frame, offset per orb, it reads the value through _GetDatumValue and compares it
 * with the previous value through DatumValueResult.AreEqual. It then updates visibility and the
 * tooltip, and draws the value as a continuous fill or as discrete segments. Create builds an orb
 * from a prefab when code needs one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OrbStatView : MonoBehaviour
{
    
    /// Set this at creation of orb stat view, or even better, embed it as a child object component. (e.g. HP Bar UI under Player Head obj)
    EntityInfo associated_entity = null;
    /// <summary>
    /// Taken from the entity's view the first time that view exists; hovering it makes the orb
    /// fully visible.
    /// </summary>
    Selectable entity_selectable = null;
    public string associated_entity_key = ""; /// If specified in Inspector, will try to find by key. Otherwise, specify it when creating the UI in code.
    /// <summary>
    /// An empty or whitespace name makes _Refreshed and the periodic update return early, so
    /// nothing is drawn; it also prefixes the max key and the Lua caching ids.
    /// </summary>
    public string associated_datum_name = "";
    public Sprite provided_icon = null;
    /// <summary>
    /// Replaced by the stat's configured color each time _Refreshed runs, and copied to
    /// outer_circle every frame, so an Inspector value only holds until the first refresh.
    /// </summary>
    public Color col;
    /// <summary>
    /// Passed to float.ToString for the tooltip and the side label; an empty string gives the
    /// default number format.
    /// </summary>
    public string format_string = "";

    //track gameobject moves the component to be right at the entity target.
    public bool should_move_to_track_entity_gameobject = false;

    private RectTransform rt;
    /// <summary>
    /// Shared by all orbs and looked up once by name; GetEntityTrackingPositionOnCanvas uses its
    /// size to turn viewport coordinates into anchored coordinates.
    /// </summary>
    private static RectTransform canvas_rt = null;
    private Image outer_circle_back;
    private Image outer_circle_black;
    private Image outer_circle;
    private Image icon;
    private Text text;
    private Text side_text_label;
    /// <summary>
    /// Gets the tooltip, while my_selectable is only checked for hover; Start fills both from the
    /// same GetComponent call.
    /// </summary>
    private Selectable selectable;
    private GameObject side_text_area;
    private Selectable my_selectable;
    private CanvasGroup cg;

    public bool should_show_quantity_in_text_label = false;
    /// <summary>
    /// Entity datum read as the maximum, built as "max_" plus the stat name.
    /// </summary>
    string datum_max_key = "";

    /// <summary>
    /// Passed as the second argument to ExecuteLuaScript together with the matching max or value
    /// script.
    /// </summary>
    string datum_max_lua_caching_key = "";
    string datum_value_lua_caching_id = "";

    //to prevent frame perfect update checks amongst all orbs.
    static int orb_no = 0;
    /// <summary>
    /// Added to Time.frameCount so that consecutive orbs update on different frames; for example
    /// orb 3 updates when frameCount is 2, 7, 12 and so on.
    /// </summary>
    int my_orb_no = 0;


    private static int frames_per_orb_update = 5;

    /// <summary>
    /// Starts as null, so a first null result counts as unchanged and does not take the hiding
    /// branch in Update.
    /// </summary>
    private DatumValueResult previous_value;

    /// <summary>
    /// Trailing fill shown by outer_circle_back: after a drop it falls 0.01 per update toward the
    /// real fill, and after a rise it jumps straight to it.
    /// </summary>
    private float fill_percentage_back = 1f;

    /// <summary>
    /// Keyed by segment index starting at 1; separators are made on demand and then hidden and
    /// reused, never destroyed.
    /// </summary>
    Dictionary<int, RectTransform> separators = new Dictionary<int, RectTransform>();



    /// <summary>
    /// Start only looks up associated_entity_key while the entity is null, so an entity set here
    /// before Start is kept unless the key is "player".
    /// </summary>
    public void SetAssociatedEntity(EntityInfo _entity)
    {
        associated_entity = _entity;
    }

    // Start is called before the first frame update.
    void Start()
    {

                
        // Numbers are handed out in the order the orbs start and keep growing for the whole run.
        my_orb_no = orb_no++;
        rt = GetComponent<RectTransform>();
        cg = GetComponent<CanvasGroup>();
        my_selectable = GetComponent<Selectable>();

        if (canvas_rt == null)
        {
            // Only the first orb to start does this lookup; later orbs, and Create, reuse the
            // static value.
            canvas_rt = GameObject.Find("_CharacterStatusCanvas").GetComponent<RectTransform>();
        }

              


        // The prefab must contain children with these exact names; they are searched anywhere
        // below this transform.
        outer_circle = transform.FindDescendentWithName("outer_circle").GetComponent<Image>();
        outer_circle_back = transform.FindDescendentWithName("outer_circle_back").GetComponent<Image>();
        outer_circle_black = transform.FindDescendentWithName("outer_circle_black").GetComponent<Image>();
        icon = transform.FindDescendentWithName("icon").GetComponent<Image>();
        text = transform.FindDescendentWithName("text").GetComponent<Text>();
        side_text_label = transform.FindDescendentWithName("side_text_label").GetComponent<Text>();
        selectable = GetComponent<Selectable>();
        side_text_area = transform.FindDescendentWithName("side_text_area").gameObject;


        if (associated_entity_key != null && associated_entity_key.Trim() != "" && associated_entity == null)
        {
            associated_entity = EntityInfo.GetInstance(associated_entity_key);
        }

        // Runs after the general lookup, so "player" always resolves to whichever entity Unit
        // reports as the current player.
        if (associated_entity_key == "player")
        {
            associated_entity = EntityInfo.GetInstance(Unit.GetCurrentPlayerEntityKey());
        }

        datum_max_key = "max_" + associated_datum_name;
        datum_max_lua_caching_key = associated_datum_name + "_get_max";
        datum_value_lua_caching_id = associated_datum_name + "_get_val";

        // The text stays hidden until _Refreshed finds a text icon for the stat. Start does not
        // call _Refreshed, so icon, color and label setting stay as the prefab has them until the
        // first refresh, scene change or stage load.
        text.enabled = false;
        
        ArborConfig.RegisterOnRefreshedCallback(_Refreshed);

        SceneManager.activeSceneChanged += _OnSceneChange;
        Stage.RegisterStageLoadedCallback(_Refreshed_alt);
    }


    /// <summary>
    /// Matches the stage-loaded callback signature and ignores the stage datum.
    /// </summary>
    void _Refreshed_alt(StageDatum _)
    {
        _Refreshed();
    }

    void _OnSceneChange(Scene a, Scene b)
    {
        _Refreshed();
    }

    void _Refreshed()
    {
        if(associated_datum_name.Trim() == "")
        {
            return;
        }
        
        if(provided_icon != null) //Never overwrite the icon if it's set from outside the class for nodecanvas
        {
            icon.sprite = provided_icon;
        }
        else
        {
            // An image icon wins; without one the icon image is hidden and the text icon, if any,
            // is shown instead. A null result leaves both as they were.
            StatIconResult result = Stat.GetIconForStat(associated_datum_name);
            if (result != null)
            {
                if (result.image_icon != null)
                {
                    icon.enabled = true;
                    icon.sprite = result.image_icon;
                }
                else
                {
                    icon.enabled = false;
                    if(result.text_icon != null)
                    {
                        text.enabled = true;
                        text.text = "" + result.text_icon;
                    }
                }
            }
              
        }
        

        col = Stat.GetColorForStat(associated_datum_name);


        // Only a value of "false", ignoring case and surrounding spaces, turns the side label off;
        // any other returned value turns it on.
        if(Stat.GetDatumForStat(associated_datum_name, "should_show_quantity_in_label").Trim().ToLowerInvariant() == "false")
        {
            should_show_quantity_in_text_label = false;
        }
        else
        {
            should_show_quantity_in_text_label = true;
        }
    }


    /// <summary>
    /// Projects a point beside the entity into viewport space (0 to 1), then shifts it to
    /// coordinates centered on the canvas. For example, a canvas 1920 wide and a viewport x of 0.75
    /// give 0.75 * 1920 - 960 = 480. Without a usable entity or view it returns the current
    /// position, so the orb stays put.
    /// </summary>
    Vector2 GetEntityTrackingPositionOnCanvas()
    {
        if (associated_entity == null || !associated_entity.IsValid() || associated_entity.GetView() == null)
        {
            return rt.anchoredPosition;
        }
        Vector3 required_offset_to_character_bounds_extents = Vector3.zero;
        Transform character_model = associated_entity.GetView().transform.FindDescendentWithName("character");
        if (character_model != null)
        {
            // Moves the point out by twice the model's bounds extents, which is the full bounds
            // size, plus one unit to the left, so the orb sits beside the model. The "character"
            // child must have a Renderer.
            required_offset_to_character_bounds_extents = character_model.GetComponent<Renderer>().bounds.extents * 2f + Vector3.left;
        }
        
        Vector3 viewport_position = Camera.main.WorldToViewportPoint(associated_entity.GetView().transform.position + required_offset_to_character_bounds_extents);
        //put it just next to the entity it tracks.

        return new Vector2(viewport_position.x * canvas_rt.sizeDelta.x - canvas_rt.sizeDelta.x * 0.5f, viewport_position.y * canvas_rt.sizeDelta.y - canvas_rt.sizeDelta.y * 0.5f);
    }

    // Update is called once per frame
    void Update()
    {
        // Scaling runs every frame, before the datum checks and early returns below.
        DoAnimations();      


        outer_circle.color = col;

        if (should_move_to_track_entity_gameobject)
        {
            // In tracking mode the black ring is always drawn full.
            outer_circle_black.fillAmount = 1f;
            if (associated_entity == null || !associated_entity.IsValid())
            {
                // A tracking orb removes itself once its entity is gone or no longer valid.
                Destroy(this.gameObject);
                return;
            }
            // Moves 20% of the remaining distance each frame, which gives a smooth follow.
            rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, GetEntityTrackingPositionOnCanvas(), 0.2f);
            

            // Fades by 0.01 per frame, about 100 frames from full to clear, whenever the trailing
            // fill has caught up with the real fill. A changed value or a hover sets alpha back to
            // 1.
            if (cg.alpha > 0f && outer_circle_back.fillAmount == outer_circle.fillAmount)
            {
                cg.alpha -= 0.01f;
            }
        }

        //Frames verifying if datum exists and updating with proper frequency
        if ((Time.frameCount + my_orb_no) % frames_per_orb_update == 0)
        {

            // This return also skips the entity lookup and the rendering below.
            if (associated_datum_name.Trim() == "")
            {
                return;
            }

            if (associated_entity_key != null && associated_entity_key.Trim() != "" && associated_entity == null)
            {
                associated_entity = EntityInfo.GetInstance(associated_entity_key);
            }

            if(associated_entity_key == "player")
            {
                associated_entity = EntityInfo.GetInstance(Unit.GetCurrentPlayerEntityKey());
            }

            //By default, assume not active DNE, but check.
            DatumValueResult result = null;
            result = _GetDatumValue();
            
            // A null result counts as changed only when the previous result was not null.
            bool changed = !DatumValueResult.AreEqual(result, previous_value);
            
            if (changed)
            {
                cg.alpha = 1f;
                previous_value = result;

                // A value that has just disappeared hides the orb, stops it from taking input, and
                // skips rendering for this update.
                if (result == null)
                {
                    cg.interactable = false;
                    cg.alpha = 0f;
                    cg.blocksRaycasts = false;

                    return;
                }
                else
                {
                    cg.interactable = true;
                    cg.blocksRaycasts = true;
                }
            }

            //If fixed position and nothing to render, just make it hot garbage :'(
            if (!should_move_to_track_entity_gameobject)
            {
                // A fixed orb with neither an entity nor a value is kept hidden, even on updates
                // where nothing changed.
                if(associated_entity == null && result == null)
                {
                    cg.interactable = false;
                    cg.alpha = 0f;
                    cg.blocksRaycasts = false;
                }
            }

            if (entity_selectable == null && associated_entity != null && associated_entity.GetView() != null)
            {
                entity_selectable = associated_entity.GetView().GetComponent<Selectable>();
            }

            // A hover on either the entity or the orb forces full visibility, overriding the fades
            // and hides above.
            if ((entity_selectable != null && entity_selectable.AmIHovered()) || my_selectable.AmIHovered())
            {
                cg.alpha = 1f;
            }

            if (cg.alpha <= 0f)
            {
                // DoAnimations lerps the scale back toward its target on the next frames, so this
                // only collapses the orb until it grows back.
                transform.localScale = Vector3.zero;
            }

            if (result != null)
            {

                // The tooltip is rebuilt only on a change, as "name : value / max" plus a newline
                // and the description; the max part is left out when max_value is the
                // float.MinValue marker for "no maximum".
                if (selectable != null && changed)
                {
                    //logic for rendering a datum, with possible max available
                    string body = associated_datum_name + " : " + result.value.ToString(format_string);
                    if (result.max_value != float.MinValue)
                    {
                        body += " / " + result.max_value.ToString(format_string);
                    }

                    body += "\n" + Stat.GetDatumForStat(associated_datum_name, "description");

                    selectable.SetTooltip(body, 0.5f);

                }


                // Any type other than "continuous" is drawn as discrete segments.
                if (result.type == "continuous")
                {
                    RenderContinuous(result);
                }
                else
                {
                    RenderDiscrete(result);
                }

            }

            // Shows the numeric value next to the orb and toggles the area only when its state has
            // to change.
            if (should_show_quantity_in_text_label && result != null)
            {
                if (side_text_area.activeSelf == false)
                {
                    side_text_area.SetActive(true);
                }
                side_text_label.text = result.value.ToString(format_string);
            }
            else
            {
                if (side_text_area.activeSelf == true)
                {
                    side_text_area.SetActive(false);
                }
            }            
        }

    }

    /// <summary>
    /// The target scale is 1.25 for fixed orbs, 0.75 for tracking orbs and 0 while a dialogue runs;
    /// each frame covers 20% of the gap.
    /// </summary>
    void DoAnimations()
    {
        //Animations
        float target_scale = 1.25f;
        if (should_move_to_track_entity_gameobject)
        {
            target_scale = 0.75f;
        }

        if(CharacterStatusCanvas.IsRunningDialogue())
        {
            target_scale = 0f;
        }

        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * target_scale, 0.2f);
    }
        
    /// <summary>
    /// The fill is value / max, for example 30 / 120 = 0.25, or a full ring when there is no
    /// maximum.
    /// </summary>
    void RenderContinuous(DatumValueResult result)
    {
        float fill_percentage = 1f;
        if (result.max_value != float.MinValue)
        {
            fill_percentage = result.value / result.max_value;

        }
        
        outer_circle.fillAmount = fill_percentage;
        if(fill_percentage < fill_percentage_back)
        {
            fill_percentage_back -= 0.01f;            
        }
        else
        {
            fill_percentage_back = fill_percentage;
        }

        float h, s, v;
        Color.RGBToHSV(outer_circle.color, out h, out s, out v);
        // The back ring takes the complementary hue, half a turn around the color wheel from the
        // front ring, with the same saturation and value.
        outer_circle_back.color = Color.HSVToRGB((h + 0.5f) % 1f, s, v);

        outer_circle_back.fillAmount = fill_percentage_back;
        
    }
    /// <summary>
    /// Splits the ring into max_value slices and draws rounded_value - 1 separators between the
    /// filled ones. For example, value 3 and max 5 give 72 degrees per slice and separators at -72
    /// and -144 degrees, with a fill of 0.6.
    /// </summary>
    void RenderDiscrete(DatumValueResult result)
    {
        int rounded_value = Mathf.RoundToInt(result.value);

        float angle_width = 360f / result.max_value;

        
        // Separators at or beyond the current count are hidden, which covers drops in value.
        foreach(int key in separators.Keys)
        {
            if(key >= rounded_value)
            {
                separators[key].gameObject.SetActive(false);
            }
        }

        for(int i = 1; i < rounded_value; ++i)
        {
            if(!separators.ContainsKey(i))
            {
                GameObject _separator = new GameObject();
                _separator.name = "orb_view_separator_" + i;
                RectTransform rt = _separator.AddComponent<RectTransform>();
                
                rt.SetParent(this.transform, false);
                // Placed right after outer_circle among its siblings, so it draws on top of the
                // ring.
                rt.SetSiblingIndex(outer_circle.GetComponent<RectTransform>().GetSiblingIndex() + 1);
                // The pivot sits on the left edge at the orb's center, so the rotation swings the
                // 33x4 bar around the middle like a clock hand.
                rt.pivot = new Vector2(0f, 0.5f);
                rt.gameObject.AddComponent<Image>().color = Color.black;
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = new Vector2(33f, 4f);
                
                separators[i] = rt;
            }
            RectTransform sep_rt = separators[i];
            sep_rt.gameObject.SetActive(true);


            //Now set angle
            Quaternion rot = new Quaternion();
            // A negative z angle turns clockwise, so segments are marked in the same direction as
            // the fill.
            float angle = angle_width * -i;
            rot.eulerAngles = new Vector3(0, 0, angle);
            sep_rt.localRotation = rot;

        }
        
        
        outer_circle.fillAmount = result.value / result.max_value;
    }
    /// <summary>
    /// Builds a snapshot of the stat: its type ("continuous" unless configured otherwise), the
    /// value from the stat's Lua script or else from the entity, and the maximum from a Lua script
    /// or else the entity's "max_" datum. float.MinValue marks a missing maximum. It returns null
    /// only when there is no Lua value script and the entity is missing, invalid or lacks the
    /// datum.
    /// </summary>
    DatumValueResult _GetDatumValue()
    {
        string type = "continuous";

        if (Stat.HasDatumForStat(associated_datum_name, "type"))
        {
            type = Stat.GetDatumForStat(associated_datum_name, "type");
        }
        
        float value = float.MinValue;
        
        //Lua value overrides datum value
        if (Stat.HasDatumForStat(associated_datum_name, "value_lua"))
        {

            value = (float)ArborLuaManager.ExecuteLuaScript(Stat.GetDatumForStat(associated_datum_name, "value_lua"), datum_value_lua_caching_id).Number;
        }
        else if(associated_entity == null || !associated_entity.IsValid() || !associated_entity.HasDatum(associated_datum_name))
        {
            //fail if we can't find a datum
            return null;
        }

        //try entity get datum value
        if (value == float.MinValue && associated_entity != null && associated_entity.HasDatum(associated_datum_name))
        {
            // Reached only when no Lua script supplied the value.
            value = associated_entity.GetDatumFloat(associated_datum_name);
        }
         

        float max_value = float.MinValue;
        //check for lua max override max value
        if(Stat.HasDatumForStat(associated_datum_name, "value_max_lua"))
        {
            max_value = (float)ArborLuaManager.ExecuteLuaScript(Stat.GetDatumForStat(associated_datum_name, "value_max_lua"), datum_max_lua_caching_key).Number;
        }

        //check for entity with max_value here
        if(max_value == float.MinValue && associated_entity != null && associated_entity.HasDatum(associated_datum_name) && associated_entity.HasDatum(datum_max_key))
        {
            // The maximum comes from the entity only when it also holds the stat itself.
            max_value = associated_entity.GetDatumFloat(datum_max_key);
        }
        



        //construct result of get datum value
        DatumValueResult result = new DatumValueResult();
        result.value = value;
        result.max_value = max_value;
        // Stored so that AreEqual can compare it; the render methods compute their own fill.
        result.fill_percentage = value / max_value;
        result.type = type;
        return result;       
    }

    private void OnDestroy()
    {
        // Removes every subscription made in Start.
        ArborConfig.UnRegisterOnRefreshedCallback(_Refreshed);
        Stage.UnregisterStageLoadedCallback(_Refreshed_alt);
        SceneManager.activeSceneChanged -= _OnSceneChange;
    }


    /// <summary>
    /// Makes an orb under the status canvas and sets its entity and datum directly, before its
    /// Start runs. The prefab's entity key can still replace the entity in Start if it is "player".
    /// </summary>
    public static OrbStatView Create(EntityInfo target, string datum, bool should_track_gameobject = true)
    {
        GameObject stat_prefab = PrefabBank.GetPrefab("orb_stat_view");

        GameObject orb = GameObject.Instantiate(stat_prefab);
        orb.transform.SetParent(GameObject.Find("_CharacterStatusCanvas").transform, false);
        OrbStatView osv = orb.GetComponent<OrbStatView>();


        osv.associated_entity = target;
        osv.associated_datum_name = datum;



        // Screen-center values are used as anchored coordinates for this first position.
        osv.GetComponent<RectTransform>().anchoredPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        
        osv.should_move_to_track_entity_gameobject = should_track_gameobject;
        if (should_track_gameobject)
        {
            // rt and canvas_rt are filled here because Start has not run yet and
            // GetEntityTrackingPositionOnCanvas needs both.
            osv.rt = osv.GetComponent<RectTransform>();
            if (canvas_rt == null)
            {
                canvas_rt = GameObject.Find("_CharacterStatusCanvas").GetComponent<RectTransform>();
            }
            osv.GetComponent<RectTransform>().anchoredPosition = osv.GetEntityTrackingPositionOnCanvas();
            // Starts at zero scale so DoAnimations grows it in from nothing.
            osv.transform.localScale = Vector3.zero;
        }


        return osv;
    }

}


/// <summary>
/// One reading of a stat, kept by OrbStatView to detect changes between updates.
/// </summary>
public class DatumValueResult
{
    public float value;
    public float max_value;
    public float fill_percentage;
    public string type;

    /// <summary>
    /// Two nulls are equal and a single null is unequal; otherwise all four fields must match
    /// exactly, with floats compared by ==.
    /// </summary>
    public static bool AreEqual(DatumValueResult a, DatumValueResult b)
    {
        if (a == null && b != null || a != null && b == null)
        {
            return false;
        }
        else if (a == null && b == null)
        {
            return true;
        }

        return a.value == b.value && a.max_value == b.max_value && a.fill_percentage == b.fill_percentage && a.type == b.type;
    }
    
    /// <summary>
    /// Joins the four fields, separated by spaces.
    /// </summary>
    public override string ToString()
    {
        if (this == null)
        {
            return "null";
        }
        
        return value + " " + max_value + " " + fill_percentage + " " + type;
    }
}
