using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;





/// <summary>
/// This class defines the behaviors of one button for the character select screen
/// </summary>
public class CharacterSelectItemButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

    [HideInInspector]
    private int my_char_id                          = -1;

    [HideInInspector] 
    private int list_index                          = -1;

    [HideInInspector]
    private bool char_unlocked                      = true;

    [HideInInspector]
    private static int currently_selected_character = -1;


    public AnimationCurve ease_in;

    public AnimationCurve ease_bounce;

    public AnimationCurve normal_bounce_animation;

    static private RectTransform spotlight;

    private Sprite healthbar_face                   = null;

    private Sprite normal_char_select               = null;

    private Sprite hovered_sprite                   = null;

    private Sprite hovered_sprite_2                 = null;

    private Sprite selected_sprite                  = null;

    private Image im                                = null;

    private RectTransform rt                        = null;

    private bool pointer_hovered                    = false;

    private Subscription<EventCharacterSelectIconHovered> sub_hovered = null;

    private Subscription<EventCharacterSelectIconClicked> sub_clicked = null;

    private bool bumped = false;

    private bool bumping = false;

    private float anim_timer = 0;
    

    /// <summary>
    /// Called when the behavior is being first initialized
    /// -Currently Selected character is set to default null value
    /// -SceneBeingLoaded event subscribed to
    /// -If the spotlight is in the default null value, fills it with the actual spotlight
    /// -Set the image to the image component of this transform, and sets the rect to the rect transform of the parent's parent
    /// -If the character is unlocked:
    /// 		-Subscribe to the character select icon hovered event
    /// 		-Subscribe to the character select icon clicked event
    /// </summary>
    private void Start() {
		currently_selected_character = -1;

		SceneManager.sceneLoaded 		+= _OnSceneLoaded;

		if(spotlight == null) {
			spotlight = GameObject.Find("character_select_bar").transform.Find("character_spotlight").GetComponent<RectTransform>();
		}

        im 								= transform.GetComponent<Image>();
        rt 								= transform.parent.parent.GetComponent<RectTransform>();

        if(char_unlocked) {
	        sub_hovered						= ArborEventBus.Subscribe<EventCharacterSelectIconHovered>(_OnEventCharacterSelectIconHovered);
	        sub_clicked 					= ArborEventBus.Subscribe<EventCharacterSelectIconClicked>(_OnEventCharacterSelectIconClicked);
	    }
    }

    /// <summary>
    /// When another scene is loaded, set the currently selected character to the default null value
    /// </summary>
    private void _OnSceneLoaded(Scene scene, LoadSceneMode __) {
    	currently_selected_character = -1;
    }

    /// <summary>
    /// Called when the behavior will be destroyed.
    /// -Unregister the refresh event
    /// -Unsubscribe from the various events
    /// -Cancel the scene loaded event callbacks with the unity scene manager
    /// </summary>
    private void OnDestroy() {
    	ArborConfig.UnRegisterOnRefreshedCallback(Refresh);

    	ArborEventBus.Unsubscribe(sub_hovered);
    	ArborEventBus.Unsubscribe(sub_clicked);

		SceneManager.sceneLoaded  -= _OnSceneLoaded;
    }

    /// <summary>
    /// Launches the behavior with the given arguments.
    /// -Sets these arguments to the corresponding variables of the behavior
    /// -Registers the refresh event to some callback function
    /// </summary>
    /// <param name="_char_id">Arg.</param>
    public void Launch(int _char_id, int _list_index, bool _char_unlocked = true) {
        my_char_id 	  = _char_id;
        list_index 	  = _list_index;
        char_unlocked = _char_unlocked;

        ArborConfig.RegisterOnRefreshedCallback(Refresh);
    }

    /// <summary>
    /// Called when the config refreshes.
    /// -Get the various sprite data associated with the character
    /// -Start the intro animation
    /// </summary>
    private void Refresh() {
    	string normal 	= "";
	    string hovered 	= "";
	    string hovered_2 = "";
	    string selected	= "";
	    string stance_path = "";

	    // set healthbar face
	    if(Character.DoesCharacterHaveDatum(my_char_id, "character_healthbar_face_png")) {
	    	stance_path 		= Character.GetCharacterString(my_char_id, "character_healthbar_face_png");
	    	try {
				healthbar_face 	= ArborConfig.GetSprite(stance_path, "characters");
		        // scale the portrait to a normalized size for the sprite.
		        Vector2 size 	= TDUtilities.GetNormalizedSizeForSprite(healthbar_face, 256f);
		        this.GetComponent<RectTransform>().sizeDelta = size;
	    	} catch (Exception _) {}
	    }

	    if(Character.DoesCharacterHaveDatum(my_char_id, "character_select_image")) {
	    	normal 			= Character.GetCharacterString(my_char_id, "character_select_image");
	    	try {
				normal_char_select = ArborConfig.GetSprite(normal, "characters");
	    	} catch (Exception _) {}
	    }

	    if(Character.DoesCharacterHaveDatum(my_char_id, "character_select_image_hovered")) {
	    	hovered 		= Character.GetCharacterString(my_char_id, "character_select_image_hovered");
	    	try {
				hovered_sprite 	= ArborConfig.GetSprite(hovered, "characters");
	    	} catch (Exception _) {}
	    }

	    if(Character.DoesCharacterHaveDatum(my_char_id, "character_select_image_hovered_2")) {
	    	hovered_2 		= Character.GetCharacterString(my_char_id, "character_select_image_hovered_2");
	    	try {
				hovered_sprite_2 	= ArborConfig.GetSprite(hovered_2, "characters");
	    	} catch (Exception _) {}
	    }
	    
	    if(Character.DoesCharacterHaveDatum(my_char_id, "character_select_image_chosen")) {
	    	selected 			= Character.GetCharacterString(my_char_id, "character_select_image_chosen");
	    	try {
			    selected_sprite 	= ArborConfig.GetSprite(selected, "characters");
	    	} catch (Exception _) {}
	    }

    	// start the animation
    	StartCoroutine(DoIntro());
    }

    /// <summary>
    /// Slides the item up into place, staggered by its list index
    /// </summary>
    private IEnumerator DoIntro() {
        Vector2 end_pos = new Vector2(0, -1);
        Vector2 initial_position = end_pos - new Vector2(0, this.GetComponent<RectTransform>().sizeDelta.y);

        transform.parent.GetComponent<RectTransform>().anchoredPosition = initial_position;

        yield return new WaitForSeconds(list_index * 0.1f);

        float duration_sec = 0.5f;
        float initial_time = Time.time;

        float progress = (Time.time - initial_time) / duration_sec;
        while(progress < 1) {
            progress = (Time.time - initial_time) / duration_sec;

            transform.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(initial_position, end_pos, ease_in.Evaluate(progress));

            yield return null;
        }

        transform.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(initial_position, end_pos, 1);
    }

    /// <summary>
    /// Plays a vertical bounce on the item when it is selected
    /// </summary>
    private IEnumerator DoBump() {
        bumping = true;

        transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;

        float duration_sec = 0.5f;
        float initial_time = Time.time;

        float progress = (Time.time - initial_time) / duration_sec;
        while(progress < 1) {
            progress = (Time.time - initial_time) / duration_sec;

            float y = ease_bounce.Evaluate(progress);
            transform.parent.localScale = new Vector3(1, y, 1);

            yield return null;
        }

        transform.parent.localScale = new Vector3(1, 1, 1);

        bumping = false;
    }

    /// <summary>
    /// Called once per frame
    /// -If the character is unlocked:
    /// 		-Set the image color to white (so regular color I assume)
    ///  -Otherwise, set the image color to black (so locked)
    ///  -If the pointer is hovered and the anim timer is less than 1, add delta time to the anim timer
    ///  -If the pointer is not hovered and the anim timer is more than 0, remove some time from this
    ///  -If the currently selected character is my character and the selected sprite is not empty, set the current image sprite to selected sprite
    ///  -Else if timer is greater then 1 and the hovered sprite 2 isn't empty, then set the current image sprite to the hovered sprite 2
    ///  -Else if the timer is over 0 and hovered sprite is not empty, then set it to that
    ///  -Else if the char select sprite isn't an empty sprite slot, then set the image sprite to that
    ///  -Otherwise set the image sprite to the healthbar face
    ///
    ///  -If the currently selcted character is the default null value:
    ///  		-Move the spotlight along a figure-eight path and pulse its scale
    ///
    ///  -If the currently selected character is my character:
    ///  		-If this animation hasn't been triggered yet, trigger it now
    ///  		-Move the spotlight towards this item
    ///
    ///  -If not bumping:
    ///  		-Scale the item vertically following the idle bounce curve
    /// </summary>
    void Update() {
    	if(char_unlocked) {
    		im.color = Color.white;
    	} else {
    		im.color = Color.black;
    	}

        if(pointer_hovered && anim_timer < 1) {
            anim_timer += Time.deltaTime * 20;
        } 

        if(!pointer_hovered && anim_timer > 0) {
            anim_timer -= Time.deltaTime * 20;
        }

        if (currently_selected_character == my_char_id && selected_sprite != null) {
            im.sprite = selected_sprite;
        } else if(anim_timer >= 1 && hovered_sprite_2 != null) {
            im.sprite = hovered_sprite_2;
        } else if(anim_timer > 0 && hovered_sprite != null) {
            im.sprite = hovered_sprite;
        } else if(normal_char_select != null) {
            im.sprite = normal_char_select;
        } else {
        	im.sprite = healthbar_face;
        }

        if(currently_selected_character == -1) {
			float t 		= Time.time * 3f;
			float k 		= 2f / (3 - Mathf.Cos(2f * t));
			float x 		= k * Mathf.Cos(t);
			float y 		= k * Mathf.Sin(2f * t) / 2f;

        	spotlight.anchoredPosition = new Vector2(x, y) * Screen.width * 0.25f + Vector2.up * Screen.height * 0.4f;

        	spotlight.localScale = Vector3.one * (1.0f + (Mathf.Sin(t) + 0.5f) * 0.25f);
        }

        if (currently_selected_character == my_char_id) {
        	if(!bumped) {
				bumped 							= true;

				StartCoroutine(DoBump());
			} 

			spotlight.transform.position 	= Vector2.Lerp((Vector2) spotlight.transform.position, rt.transform.position, 0.1f);
			spotlight.localScale 			= Vector3.Lerp(spotlight.localScale, Vector3.one, 0.1f);
		} else {
			bumped 		= false;
		}

		if(!bumping) {
    		float val 						= normal_bounce_animation.Evaluate(Time.time * 0.5f + 0.5f * (list_index % 2));
    		Vector3 target_scale 			= new Vector3(1, 1 + val * 0.1f, 1);

    		transform.parent.localScale 	= Vector3.Lerp(transform.parent.localScale, target_scale, 0.2f);
    	}
    }

    /// <summary>
    /// When the pointer enters, publish an event
    /// </summary>
    public void OnPointerEnter(PointerEventData d) {
        ArborEventBus.Publish(new EventCharacterSelectIconHovered(my_char_id));
    }

    /// <summary>
    /// hovered = false
    /// </summary>
    public void OnPointerExit(PointerEventData d) {
        pointer_hovered = false;
    }

    /// <summary>
    /// Publish an event saying the icon was clicked
    /// </summary>
    public void OnPointerClick(PointerEventData d) {
        if(char_unlocked) {
            ArborEventBus.Publish(new EventCharacterSelectIconClicked(my_char_id));
        }
    }

    /// <summary>
    /// Check the event passed is related to this character.
	/// If not, pointer_hovered = false.
	/// If so:
	/// 	-If this character is not the currently selected one:
	/// 		-Play the hovered vocal
    ///     -pointer_hovered = true
    /// </summary>
    private void _OnEventCharacterSelectIconHovered(EventCharacterSelectIconHovered e) {
    	if(e.char_id != my_char_id) {
    		pointer_hovered 		= false;
    		return;
    	}

    	if(currently_selected_character != my_char_id) {
    		ArborVocalManager.PlayGameplayVocal(Character.GetUnitIDForCharacter(my_char_id),"hovered");
    	}

        pointer_hovered = true;
    }

    /// <summary>
    /// Check the event passed is related to this character.
	/// If so:
	/// 	-Check if the character was already the currently selected one
	/// 	-Currently selected character is the event char
	/// 	-If this character was already selected before:
	/// 		-Set the selected char id to this character
	/// 		-Send an analytics event for the selection
	/// 		-Publish an event saying the character was selected
	/// 	-Otherwise:
	/// 		-Play the selected vocal
    /// </summary>
    private void _OnEventCharacterSelectIconClicked(EventCharacterSelectIconClicked e) {
    	bool matches 		   	 = e.char_id == my_char_id;
    	bool was_already_selected = currently_selected_character == my_char_id;

    	if(!matches) {
    		return;
    	}

    	currently_selected_character 	= e.char_id;

    	if(was_already_selected) {
	    	Character.SetSelectedCharacterID(my_char_id);

			AnalyticsEvent.Custom("character_selected", new Dictionary<string, object>
			  {
			    { "char_id", my_char_id }
			  });

	        ArborEventBus.Publish(new EventCharacterWasSelected(my_char_id));
	    } 
	    else {
	    	ArborVocalManager.PlayGameplayVocal(Character.GetUnitIDForCharacter(my_char_id),"selected");
	    }
    }
}

/// <summary>
/// Defines the data the hovered event has
/// </summary>
public class EventCharacterSelectIconHovered {
	public int char_id = -1;

	public EventCharacterSelectIconHovered(int _char_id) {
		char_id 	= _char_id;
	}
}

/// <summary>
/// Defines the data the clicked event has
/// </summary>
public class EventCharacterSelectIconClicked {
	public int char_id = -1;

	public EventCharacterSelectIconClicked(int _char_id) {
		char_id 	= _char_id;
	}
}
