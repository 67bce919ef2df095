/*
 * Tracks one menu on screen inside a named menu stack and animates it in and out. The constructor
 * hides the root and starts an intro coroutine that fades the menu in and can slide it up. Close
 * pops the stack and starts an outro coroutine that fades out, calls on_closed_callback and
 * destroys the root. Update and LateUpdate are plain methods that the owner calls each frame.
 * While no transition runs, Update dims and locks menus that have others above them, and either
 * follows a world anchor or leaves LateUpdate to clamp the menu inside the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;


public class ArborMenuInfo
{
	private ArborMenuInfo parent_menu;
	private string menu_stack_name;
	private int index_in_stack;
	public VoidDelegateArborMenuInfoParam on_closed_callback;
	private ArborMenuConfig initial_config;
	private RectTransform menu_root;
	private bool transitioning = false;
	private Vector2 final_pos = Vector2.zero;//where this menu should be; can change over time

	public ArborMenuInfo(RectTransform _menu_root,	ArborMenuConfig _initial_config, 
												string _menu_stack_name, int _index_in_stack, ArborMenuInfo _parent_menu)
	{
		parent_menu = _parent_menu;
		initial_config = _initial_config;
		menu_root = _menu_root;
		menu_stack_name = _menu_stack_name;
		index_in_stack = _index_in_stack;
		// Starts fully transparent so nothing shows before the intro coroutine's first frame
		// raises alpha.
		menu_root.GetComponent<CanvasGroup>().alpha = 0;

		final_pos = initial_config.position;
		if (parent_menu != null)
		{
			// A child menu ignores the configured position and opens 50 units below its parent's
			// current anchored position.
			final_pos = parent_menu.menu_root.anchoredPosition + Vector2.down*50;
		}
		// The intro starts from the constructor, so transitioning is already true by the time the
		// first Update runs.
		ArborCoroutine.ArborStartCoroutine(DoIntro());
	}

	public RectTransform GetMenuRT()
	{
		return menu_root;
	}

	public virtual string GetResultJson()
	{
		return "{}";
	}

	IEnumerator DoIntro()
	{
		transitioning = true;
		float initial_time = Time.time;
		float duration_sec = 0.25f;
		float progress = ((Time.time - initial_time)/duration_sec);
		// The slide starts 100 units below the target and rises to it.
		Vector2 initial_pos = (final_pos + Vector2.down*100);
		while (progress < 1)
		{
			progress = (Time.time - initial_time)/duration_sec;
			menu_root.GetComponent<CanvasGroup>().alpha = progress;
			if (initial_config.intro_animate_position)
			{
				menu_root.anchoredPosition = Vector2.LerpUnclamped(initial_pos, final_pos, ArborUIManager.GetEaseIn().Evaluate(progress));
			}
			yield return null;
		}
		if (initial_config.intro_animate_position)
		{
			// The last loop frame usually overshoots; for example, a frame at 0.26 s gives a
			// progress of 1.04. Snapping here makes the end position exact.
			menu_root.anchoredPosition = final_pos;
		}
		transitioning = false;
	}

	public void Close()
	{
		ArborUIManager.PopMenuStack(initial_config.stack_name);
		ArborCoroutine.ArborStartCoroutine(DoOutro());
	}

	IEnumerator DoOutro()
	{
		transitioning = true;
		float initial_time = Time.time;
		float duration_sec = 0.25f;
		float progress = ((Time.time - initial_time)/duration_sec);
		// The outro starts from wherever the menu is now, after any world following or clamping,
		// and slides 100 units down from there.
		final_pos = menu_root.anchoredPosition;
		Vector2 initial_pos = (final_pos + Vector2.down*100);
		while (progress < 1)
		{
			progress = (Time.time - initial_time)/duration_sec;
			menu_root.GetComponent<CanvasGroup>().alpha = 1-progress;
			if (initial_config.intro_animate_position)
			{
				menu_root.anchoredPosition = Vector2.LerpUnclamped(final_pos, initial_pos, ArborUIManager.GetEaseOut().Evaluate(progress));
			}
			yield return null;
		}

		// The callback runs after the fade and before the destroy, so it can still read this
		// menu's RectTransform.
		if (on_closed_callback != null)
		{
			on_closed_callback(this);
		}
		transitioning = false;
		// After this, Update and LateUpdate must no longer be called, since both read menu_root.
		UnityEngine.Object.Destroy(GetMenuRT().gameObject);
	}

	public void Update()
	{
		// While a transition runs, the intro or outro coroutine owns alpha and position.
		if (transitioning)
		{
			return;
		}
		//Refresh content view if it exists
		if (initial_config.content_view != null)
		{
			initial_config.content_view.Refresh();
		}
		
		//check how many are in the stack, and then use that stack position to scale the transparency and greyscale of the menu
		int num_above_menus = ArborUIManager.NumMenusInStack(menu_stack_name) - (index_in_stack + 1);
		CanvasGroup cg = menu_root.GetComponent<CanvasGroup>();
		float desired_alpha = Mathf.Max(1 - num_above_menus*0.4f, .1f);
		// Moves 15% of the remaining gap each frame, so the fade speed depends on the frame rate.
		cg.alpha = Mathf.Lerp(cg.alpha, desired_alpha, 0.15f);

		if (num_above_menus > 0)
		{
			// Only the top menu of the stack takes input, and only that menu shows its corner exit
			// button.
			cg.interactable = false;
			if (menu_root.FindDescendentWithName("Corner Exit Button") != null)
			{
				menu_root.FindDescendentWithName("Corner Exit Button").gameObject.SetActive(false);
			}
		}
		else
		{
			cg.interactable = true;
			if (menu_root.FindDescendentWithName("Corner Exit Button") != null)
			{
				menu_root.FindDescendentWithName("Corner Exit Button").gameObject.SetActive(true);
			}
		}

		//set the text of the title for this menu to if it has title text
		if (initial_config.title_bar_text != null)
		{
			initial_config.title_bar_text.text = initial_config.name;
		}

		//if anchored to world, follow the transform anchor or world point anchor if specified
		if (initial_config.anchored_to_world)
		{

			// A world-anchored menu whose anchor transform is gone closes itself.
			if (initial_config.transform_anchor == null)
			{
				Close();
				return;
			}



			RectTransform rt = ArborUIManager.GetRootRT();//canvas rt
			Vector2 intermediate; 
			
			// Projects the anchor through Camera.main; the transform anchor's position, when
			// present, replaces the world point.
			Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, initial_config.world_point_anchor);
			if (initial_config.transform_anchor != null)
			{
				screenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, initial_config.transform_anchor.position);
			}
			// Unity treats a null camera here as a Screen Space Overlay canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPosition, null, out intermediate);
			//anchored to the top right of the canvas by default, so offset by half width and height to make the pivot on the corner

			Vector2 out1 = intermediate + new Vector2(initial_config.width*0.5f, initial_config.height*0.5f);
			// Eases 40% of the way toward the target each frame instead of jumping.
			menu_root.anchoredPosition = Vector2.Lerp( menu_root.anchoredPosition, out1, 0.4f);
			return;
			
		}
				

	}

	public void LateUpdate()
	{
		//clamp it to the screen
		if (!initial_config.anchored_to_world)
		{
			// These checks treat anchoredPosition as measured from the canvas centre. For example,
			// with a 1920-wide canvas, a 400-wide menu and pos.x of 900, the right edge is 900 +
			// 960 + 200 = 2060. That exceeds 1920, so pos.x moves back by 140 to 760.
			Vector2 canvas_dims =  ArborUIManager.GetCanvasSizeDelta();
				
			Vector3 pos = menu_root.anchoredPosition;

			if(pos.x + canvas_dims.x*0.5f + menu_root.sizeDelta.x*0.5f > canvas_dims.x)
			{
				pos.x -= pos.x + canvas_dims.x*0.5f + menu_root.sizeDelta.x*0.5f - canvas_dims.x;
			}
			if(pos.x + canvas_dims.x*0.5f - menu_root.sizeDelta.x*0.5f < 0)
			{
				pos.x -= pos.x + canvas_dims.x*0.5f - menu_root.sizeDelta.x*0.5f;
			}
			if(pos.y + canvas_dims.y*0.5f + menu_root.sizeDelta.y*0.5f  > canvas_dims.y)
			{
				pos.y -= pos.y + canvas_dims.y*0.5f +  menu_root.sizeDelta.y*0.5f - canvas_dims.y;
			}
			if(pos.y + canvas_dims.y*0.5f - menu_root.sizeDelta.y*0.5f < 0)
			{
				pos.y -= (pos.y + canvas_dims.y*0.5f - menu_root.sizeDelta.y*0.5f);
			}
			// With force_stay_in_lerp, the menu eases 10% per frame toward the clamped spot
			// instead of snapping to it.
			if(initial_config.force_stay_in_lerp)
			{
				menu_root.anchoredPosition = Vector3.Lerp(menu_root.anchoredPosition, pos, 0.1f);
			}
			else
			{
				menu_root.anchoredPosition = pos;
			}
		}
	}
}
