/*
 * Draws a copy of this GameObject's Image or Text behind it, offset by shadow_offset and tinted
 * with color, as a separate sibling object under the same parent. OnEnable builds the shadow on
 * first enable and only reactivates it on later enables. LateUpdate then copies layout,
 * CanvasGroup state and image or text properties onto it. Disabling this component hides the
 * shadow, and destroying it destroys the shadow too.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MoonSharp.Interpreter;

public class ArborUIIconShadowBackground : MonoBehaviour {

	private Image im = null;
	private Text t = null;
	private RectTransform rt = null;
	private CanvasGroup cg = null;
	private Canvas canvas = null;
	private GameObject shadow = null;
	private Image shadow_im = null;
	private Text shadow_t = null;
	private RectTransform shadow_rt = null;
	private CanvasGroup shadow_cg = null;
	public Vector2 shadow_offset = new Vector2(10,-10);
	/// <summary>
	/// LateUpdate syncs during the first 0.25 seconds even when IsVisible returns false, so the
	/// shadow settles into place before visibility gating applies.
	/// </summary>
	private float initial_sync_timer = 0.25f;
	public Color color = Color.black;
	private Material special_mat;

	void Start () {
		canvas = this.transform.FindAncestorWithComponent<Canvas>();
	}
	
	void LateUpdate () {
		if (initial_sync_timer > 0f) {
			initial_sync_timer -= Time.deltaTime;
		}
		if (ArborUIUtilities.IsVisible(rt,canvas) || initial_sync_timer > 0f) {
			_Sync();
		}
	}

	void _Sync () {
		if (shadow_rt == null || rt == null) {
			return;
		}
		shadow_rt.anchorMax = rt.anchorMax;
		shadow_rt.anchorMin = rt.anchorMin;
		shadow_rt.pivot = rt.pivot;
		shadow_rt.anchoredPosition = rt.anchoredPosition + shadow_offset;
		shadow_rt.sizeDelta = rt.sizeDelta;
		shadow_rt.localScale  = rt.localScale;
		shadow_rt.rotation = rt.rotation;
		// A CanvasGroup is added to the shadow only once the source has one, so the shadow's alpha
		// and raycast settings follow the source.
		if (cg != null && shadow_cg == null) {
			shadow_cg = shadow_rt.gameObject.AddComponent<CanvasGroup>();
		}
		if (cg != null && shadow_cg != null) {
			shadow_cg.alpha = cg.alpha;
			shadow_cg.blocksRaycasts = cg.blocksRaycasts;
			shadow_cg.ignoreParentGroups = cg.ignoreParentGroups;
			shadow_cg.interactable = cg.interactable;
		}
		// If the source was moved under another parent, the shadow follows it, keeping the
		// local-space offset meaningful.
		if (shadow_rt.parent != rt.parent) {
			shadow_rt.transform.SetParent(rt.parent,false);
		}
		RefreshShadowSiblingIndex();
		if (shadow_im != null) {
			_SyncImage();
		} else if (shadow_t != null) {
			_SyncText();
		}
	}

	void RefreshShadowSiblingIndex () {
		int rt_index = rt.GetSiblingIndex();
		// The shadow goes one index before the source so it renders behind it. With the source at
		// 3, the shadow is set to 2. With the source at 0, the shadow takes 0 and the source
		// shifts to 1.
		int placement = rt_index-1;
		if (rt_index <= 0) {
			placement = 0;
		}
		shadow_rt.SetSiblingIndex(placement);
	}

	void _SyncImage () {
		if (im == null || shadow_im == null) {
			return;
		}
		shadow_im.sprite = im.sprite;
		shadow_im.color = this.color;
		// When the configured color's alpha differs from the source alpha, the shadow falls back
		// to black at the source's alpha, so a fading source fades its shadow too.
		if (shadow_im.color.a != im.color.a) {
			shadow_im.color = new Color(0f,0f,0f,im.color.a);
		}
		if (shadow_im.type != im.type) {
			shadow_im.type = im.type;
		}
		if (shadow_im.type == Image.Type.Filled) {
			shadow_im.fillAmount = im.fillAmount;
			shadow_im.fillCenter = im.fillCenter;
			shadow_im.fillClockwise = im.fillClockwise;
			shadow_im.fillMethod = im.fillMethod;
			shadow_im.fillOrigin = im.fillOrigin;
		}
	}

	void _SyncText () {
		if (t == null || shadow_t == null) {
			return;
		}
		shadow_t.text = t.text;
		shadow_t.font = t.font;
		shadow_t.color = this.color;
		shadow_t.fontSize = t.fontSize;
		shadow_t.alignment = t.alignment;
		shadow_t.lineSpacing = t.lineSpacing;
		shadow_t.fontStyle = t.fontStyle;
		shadow_t.horizontalOverflow = t.horizontalOverflow;
		shadow_t.verticalOverflow = t.verticalOverflow;
	}

	void OnDestroy () {
		if (shadow_rt != null) {
			GameObject.Destroy(shadow_rt.gameObject);
		}
	}

	void OnDisable () {
		if (shadow_rt != null) {
			shadow_rt.gameObject.SetActive(false);
		}
	}

	void OnEnable () {
		// Once built, the shadow is reused, and the component lookups and creation below run only
		// the first time.
		if (shadow != null) {
			shadow.SetActive(true);
			return;
		}
		special_mat = ArborMaterialBank.GetMaterial("ui_background_shadow");
		rt = this.GetComponent<RectTransform>();
		im = this.GetComponent<Image>();
		cg = this.GetComponent<CanvasGroup>();
		t = this.GetComponent<Text>();
		// Without an Image or Text, no shadow is created, and _Sync returns early because
		// shadow_rt stays null.
		if (im == null && t == null) {
			return;
		}
		if (shadow == null) {
			shadow = new GameObject();
			shadow.transform.SetParent(this.transform.parent,false);
			shadow_rt = shadow.AddComponent<RectTransform>();
			RefreshShadowSiblingIndex();
			shadow.name = gameObject.name + "_ui_shadow";
		}
		// When both an Image and a Text exist, only the Image is shadowed.
		if (im != null) {
			shadow_im = shadow.AddComponent<Image>();
			shadow_im.sprite = im.sprite;
			shadow_im.color = this.color;
			// The material and the best-fit text settings below are set only here, because
			// _SyncImage and _SyncText do not copy them each frame.
			shadow_im.material = special_mat;
			_SyncImage();
		} else if (t != null) {
			shadow_t = shadow.AddComponent<Text>();
			shadow_t.text = t.text;
			shadow_t.font = t.font;
			shadow_t.color = this.color;
			shadow_t.fontSize = t.fontSize;
			shadow_t.alignment = t.alignment;
			shadow_t.lineSpacing = t.lineSpacing;
			shadow_t.fontStyle = t.fontStyle;
			shadow_t.horizontalOverflow = t.horizontalOverflow;
			shadow_t.verticalOverflow = t.verticalOverflow;
			shadow_t.resizeTextForBestFit = t.resizeTextForBestFit;
			shadow_t.resizeTextMaxSize = t.resizeTextMaxSize;
			shadow_t.resizeTextMinSize = t.resizeTextMinSize;
			_SyncText();
		}
		_Sync();
		if (shadow_rt != null) {
			shadow_rt.gameObject.SetActive(true);
		}
	}
}
