/*
 * Builds Unity UI content for menus out of view descriptions. The abstract base's Init names and
 * parents the view's object, fills any zero width or height from the size the container offers,
 * and then hands off to the subclass's _Init to build children. The vertical list puts its child
 * views as rows in a scroll view with a vertical layout. It can add a search field that hides rows
 * whose name lacks the typed text, and it rebuilds its rows when its child list changes. The
 * wrapper scales an existing RectTransform to fit its slot, and the string view shows fixed or
 * generated text, made into a button when given a callback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public abstract class ArborMenuViewInfo
{
	/// <summary>
	/// Called at the end of Init, after rt, parent_rt, desired_dims and desired_anchored_position
	/// are set, so overrides may read those fields.
	/// </summary>
	protected abstract void _Init(RectTransform _rt, RectTransform _parent_rt, Vector2 _dims, Vector2 _pos);
	public abstract void Refresh();
	public abstract string GetName();
	public Color desired_color = new Color(0.99f, 0.99f, 0.99f);
	protected readonly Color null_color = new Color(0.99f, 0.99f, 0.99f);
	protected RectTransform parent_rt;
	protected RectTransform rt;
	protected Vector2 desired_anchored_position;
	/// <summary>
	/// A zero component means "take this size from the container"; containers may preset it before
	/// calling Init.
	/// </summary>
	public Vector2 desired_dims;

	public void Init(RectTransform _rt, RectTransform _parent_rt, Vector2 _dims, Vector2 _pos, int child_index, int total_children)
	{
		// Example: a lone child at index 0 is named GetName(), while the fourth of several is
		// named GetName() + "_3".
		if (child_index <= 0 && total_children <= 1)
		{
			_rt.gameObject.name = GetName();
		}
		else
		{
			_rt.gameObject.name = GetName() + "_" + child_index;
		}
		_rt.SetParent(_parent_rt, false);
		rt = _rt;
		parent_rt = _parent_rt;
		// Example: desired_dims of (0, 80) with _dims of (400, 50) resolves to (400, 80). If both
		// are zero, all of _dims is taken.
		if (desired_dims == Vector2.zero)
		{
			desired_dims = _dims;
		}
		else if (desired_dims.x == 0)
		{
			desired_dims = new Vector2(_dims.x, desired_dims.y);
		}
		else if (desired_dims.y == 0)
		{
			desired_dims = new Vector2(desired_dims.x, _dims.y);
		}
		desired_anchored_position = _pos;

		_rt.sizeDelta = desired_dims;
		// The object itself stays at zero; _pos is only stored, and each subclass decides whether
		// to apply it.
		_rt.anchoredPosition = Vector3.zero;
		_Init(rt, parent_rt, desired_dims, desired_anchored_position);
	}
}

public class ArborVerticalListViewInfo : ArborMenuViewInfo
{
	/// <summary>
	/// Children come either from a fixed list or from a generator delegate that is called again on
	/// each refresh.
	/// </summary>
	public ArborVerticalListViewInfo(List<ArborMenuViewInfo> _children, bool _search_bar = false)
	{
		children = _children;
		search_bar = _search_bar;
	}

	public ArborVerticalListViewInfo(DelegateListArborMenuViewInfoNoParam _child_view_generator, bool _search_bar = false)
	{
		child_view_generator = _child_view_generator;
		search_bar = _search_bar;
	}

	public void SetDefaultChildVerticalSize(float size_y)
	{
		default_child_height = size_y;
		RefreshChildren();
	}

	public override void Refresh()
	{
		// Runs only every 10th frame. The list comparison is by reference, so changing the same
		// list in place does not rebuild, while a generator that returns a new list each time
		// rebuilds every 10 frames.
		if (ArborTimeManager.GetFrame()%10 == 0)
		{
			if (child_view_generator != null)
			{
				children = child_view_generator();
			}
			if (children != initialized_children)
			{
				RefreshChildren();
			}
		}
	}

	public void RefreshVisibleOptions(string s)
	{
		// Matching is case-insensitive and uses each child's GetName(), which for string views is
		// the displayed text. An empty query shows every row.
		s = s.ToLowerInvariant().Trim();
		foreach (ArborMenuViewInfo child in children_views.Keys)
		{
			if (children_views[child] != null)
			{
				if (child.GetName().ToLowerInvariant().Trim().Contains(s) || s == null || s == "")
				{
					children_views[child].gameObject.SetActive(true);
				}
				else
				{
					children_views[child].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Maps each child description to the row RectTransform built for it; cleared and refilled on
	/// every rebuild.
	/// </summary>
	Dictionary<ArborMenuViewInfo, RectTransform> children_views = new Dictionary<ArborMenuViewInfo, RectTransform>();


	List<ArborMenuViewInfo> children = new List<ArborMenuViewInfo>();
	DelegateListArborMenuViewInfoNoParam child_view_generator = null;
	/// <summary>
	/// The list reference last built, which Refresh compares against.
	/// </summary>
	List<ArborMenuViewInfo> initialized_children = new List<ArborMenuViewInfo>();
	bool search_bar = false;
	InputField search_bar_if;

	private void RefreshChildren()
	{
		if (child_view_generator != null)
		{
			children = child_view_generator();
		}
		// The scroll view is created once, lazily, which needs rt and so only works after Init.
		// Its Content fits its preferred height under a vertical layout, so the rows stack and
		// scroll.
		if(scrollview_rt == null)
		{
			var scroll_view = PrefabBank.Instantiate("scroll_view", Vector2.zero);
			scrollview_rt = scroll_view.GetComponent<RectTransform>();
			scrollview_rt.SetParent(rt, false);
			scrollview_rt.sizeDelta = desired_dims;
			scroll_content_rt = scrollview_rt.FindDescendentWithName("Content").GetComponent<RectTransform>();
			scroll_content_rt.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
			scroll_content_rt.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			scroll_content_rt.gameObject.AddComponent<VerticalLayoutGroup>();
		}
		// The search bar is built once as the first item in Content. Rebuilds destroy only the
		// rows held in children_views, so the bar and its typed text survive.
		if (search_bar_if == null && search_bar)
		{
			GameObject to_add = new GameObject();
			to_add.name = "search_bar";
			search_bar_if = to_add.AddComponent<InputField>();
			RectTransform sear_bar_rt= to_add.AddComponent<RectTransform>();
			sear_bar_rt.SetParent(scroll_content_rt, false);
			LayoutElement our_offset_le = to_add.AddComponent<LayoutElement>();
			our_offset_le.preferredHeight = 50;
			search_bar_if.image = to_add.AddComponent<Image>();
			search_bar_if.image.color = Color.black;

			var placeholder = new GameObject();
			placeholder.name = "inner_placeholder";
			placeholder.AddComponent<Text>().text = "search...";
			placeholder.GetComponent<Text>().font = ArborUIManager.GetDefaultFont();
			placeholder.GetComponent<Text>().fontSize = 30;
			search_bar_if.placeholder = placeholder.GetComponent<Text>();
			placeholder.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;

			placeholder.GetComponent<Text>().color = new Color(1,1,1,0.3f);
			placeholder.GetComponent<RectTransform>().SetParent(to_add.GetComponent<RectTransform>(),false);
			var pr = placeholder.GetComponent<RectTransform>();
			pr.anchorMax = Vector2.one;
			pr.anchorMin = Vector2.zero;
			pr.sizeDelta = Vector2.zero;

			var input = new GameObject();
			input.name = "search_bar_inner_text";
			Text to_type1 = input.AddComponent<Text>();
			to_type1.font = ArborUIManager.GetDefaultFont();
			to_type1.fontSize = 30;
			to_type1.alignment = TextAnchor.MiddleLeft;
			to_type1.color = Color.white;
			input.GetComponent<RectTransform>().SetParent(to_add.GetComponent<RectTransform>(),false);
			var pr2 = input.GetComponent<RectTransform>();
			pr2.anchorMax = Vector2.one;
			pr2.anchorMin = Vector2.zero;
			pr2.sizeDelta = Vector2.zero;
			to_type1.fontSize = 20;
			search_bar_if.textComponent = to_type1;
			// Every edit to the search text re-filters the rows at once.
			search_bar_if.onValueChanged.AddListener(RefreshVisibleOptions);
		}
		float inc_height = 0;
		// Old rows are destroyed, and each child's Init runs again on a new row.
		foreach (RectTransform old_view in children_views.Values)
		{
			if (old_view != null)
			{
				GameObject.Destroy(old_view.gameObject);
			}
		}
		children_views.Clear();

		for(int i = 0; i < children.Count; i++)
		{
			ArborMenuViewInfo child = children[i];
			GameObject view = new GameObject();
			view.name = child.GetName() + "_" + i;
			LayoutElement le = view.AddComponent<LayoutElement>();
			le.preferredHeight = default_child_height;
			RectTransform rt = view.GetComponent<RectTransform>();
			rt.SetParent(scroll_content_rt, false);
			children_views[child] = rt;
			// A child with no height takes the list's default height; every row uses the list's
			// width.
			if (child.desired_dims.y == 0)
			{
				child.desired_dims = new Vector2(desired_dims.x, default_child_height);
			}
			
			// Row height comes from this LayoutElement, since the vertical layout group places the
			// rows.
			rt.GetComponent<LayoutElement>().preferredHeight = child.desired_dims.y;
			child.Init(rt, scroll_content_rt, new Vector2(desired_dims.x, child.desired_dims.y), Vector3.down * inc_height, i, children.Count);
			inc_height += (i * child.desired_dims.y);
		}
		// Keeps the reference so Refresh can tell when a new list arrives.
		initialized_children = children;
	}

	protected override void _Init(RectTransform _rt, RectTransform _parent_rt, Vector2 _dim, Vector2 _pos)
	{
		if (children != null && children.Count > 0)
		{
			// Example: a height of 300 with 3 children gives 100 each before the adjustment below.
			// With no children, the default of 50 stays.
			default_child_height = (_dim.y)/children.Count;
		}
		float total_height = _dim.y;
		float total_height_desired = 0;
		int num_not_predefined_height = 0;
		foreach(ArborMenuViewInfo child in children)
		{
			if (child.desired_dims.y != 0)
			{
				total_height_desired += child.desired_dims.y;
			}
			else
			{
				num_not_predefined_height++;
			}
		}

		//remaining height to be distributed is total height - total height desired: if some remain, then we have some elements
		//for which we have to assign uniform distribution as default
		//need to account for number of elements that don't have their own desired y dims
		if (num_not_predefined_height > 0)
		{
			// Example: a height of 300 with children of heights 80, 0 and 0 leaves 220 to share
			// between 2, so each gets 110.
			default_child_height = (total_height - total_height_desired)/num_not_predefined_height;

		}




		// Builds the scroll view and rows now that rt exists.
		RefreshChildren();
	}

	public override string GetName()
	{
		return "ArborVerticalListView";
	}
	private RectTransform scrollview_rt;
	private RectTransform scroll_content_rt;
	private float default_child_height = 50;
}


public class ArborMenuGameObjectWrapperViewInfo : ArborMenuViewInfo
{
	public ArborMenuGameObjectWrapperViewInfo(RectTransform _wrapped_rt)
	{
		wrapped_rt = _wrapped_rt;
		// The wrapped object's size at construction is the reference for scaling once it gets a
		// slot.
		wrapped_rt_dimensions = wrapped_rt.sizeDelta;
		//we will not know what size to set wrapped_rt whose dimensions are in some game space till its in the view
		//we keep track of the initial dimensions of the wrapped rt
	}
	public override void Refresh()
	{
	}
	protected override void _Init(RectTransform _rt, RectTransform _parent_rt, Vector2 _dim, Vector2 _pos)
	{
		rt.anchoredPosition = desired_anchored_position;
		// Reparented with its local values kept, then centred on the slot with zero offsets.
		wrapped_rt.SetParent(rt, false);
		wrapped_rt.pivot = new Vector2(0.5f, 0.5f);
		wrapped_rt.anchorMax = new Vector2(0.5f, 0.5f);
		wrapped_rt.anchorMin = new Vector2(0.5f, 0.5f);
		wrapped_rt.offsetMin = new Vector2(0,0);
		wrapped_rt.offsetMax = new Vector2(0,0);
		wrapped_scale_factor_width = (((float)_dim.x)/(float)wrapped_rt_dimensions.x);
		wrapped_scale_factor_height = (((float)_dim.y)/(float)wrapped_rt_dimensions.y);
		// Uniform scale by the smaller ratio keeps the aspect. Example: a 400x100 slot and a
		// 200x200 object give ratios 2 and 0.5, so the scale is 0.5 and the object fills 100x100.
		scale_factor = Mathf.Min(wrapped_scale_factor_width, wrapped_scale_factor_height);
		wrapped_rt.localScale = Vector2.one * scale_factor;
	}
	public override string GetName()
	{
		return "ArborMenuGameObjectWrapperViewInfo";
	}
	RectTransform wrapped_rt = null;
	float wrapped_scale_factor_width = 1;
	float wrapped_scale_factor_height = 1;
	float scale_factor = 1;
	Vector2 wrapped_rt_dimensions = Vector2.one;
}

public class ArborMenuSimpleStringViewInfo : ArborMenuViewInfo
{
	public ArborMenuSimpleStringViewInfo(string _message, System.Action _callback = null)
	{
		message = _message;
		clicked_callback = _callback;
	}

	public ArborMenuSimpleStringViewInfo(DelegateStringNoParam _message_generator, System.Action _callback = null)
	{
		message_generator =	_message_generator;
		clicked_callback = _callback;
	}

	public override void Refresh()
	{
		// Updates only generated text and needs _Init to have created text first.
		if (message_generator != null)
		{
			text.text = message_generator();
		}
	}

	Text text;

	protected override void _Init(RectTransform _rt, RectTransform _parent_rt, Vector2 _dim, Vector2 _pos)
	{
		rt.anchoredPosition = desired_anchored_position;
		GameObject text_pane = new GameObject();
		text_pane.name = "text_pane";
		Image im = text_pane.AddComponent<Image>();
		im.color = new Color(1,1,1,0.5f);
		// The Button exists only when a callback was given; the listener checks the callback again
		// when clicked.
		if (clicked_callback != null)
		{

			Button click_listener = text_pane.AddComponent<Button>();
			click_listener.onClick.AddListener(delegate {
				if (clicked_callback != null)
				{
					clicked_callback();
				}
			});
			ColorBlock color_block = click_listener.colors;
			color_block.highlightedColor = new Color(0.7f, 0.7f, 0.7f, 1);
			color_block.pressedColor = new Color(0.5f, 0.5f, 0.5f, 1);
			click_listener.colors = color_block;
		}
		RectTransform text_rt = text_pane.GetComponent<RectTransform>();
		text_rt.SetParent(rt, false);

		text_rt.pivot = new Vector2(0.5f, 0.5f);
		text_rt.anchorMax = new Vector2(0.5f, 0.5f);
		text_rt.anchorMin = new Vector2(0.5f, 0.5f);
		text_rt.offsetMin = new Vector2(0,0);
		text_rt.offsetMax = new Vector2(0,0);
		// The pane is centred and sized to the row; the text inside it is inset 10 units on each
		// side.
		text_rt.sizeDelta = rt.sizeDelta;
		GameObject text_go = new GameObject();
		text_go.name = "inner_text";

		text = text_go.AddComponent<Text>();

		text_go.GetComponent<RectTransform>().SetParent(text_rt, false);
		text_go.GetComponent<RectTransform>().sizeDelta = rt.sizeDelta - new Vector2(20, 20);
		text.text = message;
		if (message_generator != null)
		{
			text.text = message_generator();
		}
		text.color = Color.black;
		text.font = ArborUIManager.GetDefaultFont();
		// Best fit shrinks the font so long messages stay inside the inset area.
		text.resizeTextForBestFit = true;
		text.alignment = TextAnchor.MiddleCenter;
		// The overlay is parented after text_pane, so it draws on top. It is inset 5 units on
		// every edge, and raycastTarget is off so clicks still reach the Button underneath.
		if (clicked_callback != null)
		{
			GameObject mask = new GameObject();
			mask.name = "button_panel";
			
			Image im2 = mask.AddComponent<Image>();
			im2.color = new Color(0,0,0,0.2f);
			im2.sprite = ArborUIManager.GetDefaultButtonSprite();

			RectTransform mask_rt = mask.GetComponent<RectTransform>();
			mask_rt.SetParent(rt, false);

			mask_rt.pivot = new Vector2(0.5f, 0.5f);
			mask_rt.anchorMax = new Vector2(1f, 1f);
			mask_rt.anchorMin = new Vector2(0f, 0f);
			mask_rt.offsetMax = new Vector2(-5, -5);
			mask_rt.offsetMin = new Vector2(5, 5);
			im2.type = Image.Type.Sliced;
			im2.fillCenter = true;
			im2.pixelsPerUnitMultiplier = 1;
			im2.raycastTarget = false;
		}
	}

	/// <summary>
	/// Returns the current text. Init uses it for object names, and the vertical list uses it for
	/// search matching.
	/// </summary>
	public override string GetName()
	{
		if (message_generator != null)
		{
			return message_generator();
		}	
		return message;
	}

	System.Action clicked_callback;
	/// <summary>
	/// Shown when a view is built with neither a message nor a generator.
	/// </summary>
	string message = "...";
	DelegateStringNoParam message_generator;
}
