/*
 * Slides a stage button in from far off-screen after a short random delay, then eases it toward x
 * 0 every frame. While the pointer is over it, the target moves 30 units left. A static field
 * holds the one hovered button for all instances, so hovering a new button drops the nudge on the
 * old one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StageButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	static StageButton hovered_stage_button;
	CanvasGroup cg;
	RectTransform rt;
	float initial_horizontal_position;

	bool intro_ready = false;
    // Start is called before the first frame update
    void Start()
    {
		cg = GetComponent<CanvasGroup>();
		rt = GetComponent<RectTransform>();
		initial_horizontal_position = rt.anchoredPosition.x;
		rt.anchoredPosition  = new Vector2(-10000, rt.anchoredPosition.y);
        StartCoroutine(DoIntro());
    }
    
	IEnumerator DoIntro()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // The two end-of-frame waits let the first frames pass, and the random delay staggers the
        // buttons.
        yield return new WaitForSeconds(Random.Range(0.0f, 0.35f)); // show one after the other
        intro_ready = true;
        
		cg.interactable = true;
		cg.blocksRaycasts = true;
        cg.alpha = 1;
    }
    
    // Update is called once per frame
    void Update()
    {
        	
		float x = 0;
		if(!intro_ready)
		{
			x = -Screen.width*2;
			rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);
		}
		if(hovered_stage_button == this)
		{
			x-=30;
		}
		// Covers 10% of the remaining distance each frame, so an offset of -30 shrinks to about -3
		// after 22 frames.
		rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, new Vector2(x, rt.anchoredPosition.y), 0.1f);;
    }

	public void OnPointerEnter(PointerEventData d)
	{	
		hovered_stage_button = this;
	}
	public void OnPointerExit(PointerEventData d)
	{
		// Clears the shared field only if this button still owns it, so entering a new button
		// before this exit fires keeps the new hover.
		if(hovered_stage_button == this)
		{
			hovered_stage_button = null;
		}
	}
}
