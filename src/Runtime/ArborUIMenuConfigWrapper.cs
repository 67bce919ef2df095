/*
 * Holds the settings for a menu window, such as size, position, colors, behaviour flags and
 * optional anchors, as public fields with defaults. MoonSharpUserData exposes it to Lua scripts,
 * and Preserve keeps it from being stripped in builds.
 */
using UnityEngine;
using UnityEngine.UI;
using MoonSharp.Interpreter;

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ArborMenuConfig {
	public string name = "...";
	public string stack_name = "";
	public float width = 960f;
	public float height = 540f;
	public Vector2 position = Vector2.zero;
	public Color background_color = Color.black;
	public Color text_color = Color.white;
	public Sprite icon;
	public ArborMenuViewInfo content_view;//can be null
	public bool force_stay_in_lerp;
	public bool corner_exit_possible = true;
	public bool intro_animate_position = true;
	public bool top_bar = true;
	public bool stackable;
	public bool interactible = true;
	public bool persist_location;
	public bool block_all_other_ui;
	public bool anchored_to_world;
	public Vector3 world_point_anchor = Vector3.zero;
	public Transform transform_anchor;
	public Text title_bar_text;
}
