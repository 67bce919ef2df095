/*
 * Builds a stack of parallax background quads from a config sheet, once the config reports its
 * first refresh. Each sheet row is parsed into parallax, scale and slide speeds, then becomes a
 * Quad whose UVs are cropped to that sprite's rect inside its atlas texture. Each quad's scaling,
 * visibility, render order and tags are deferred to the end of the frame by a coroutine. For the
 * "title_screen" sheet, a tap prompt is also added, and Update pulses its alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class ScreenLayersArtManager : MonoBehaviour {
	public Material mat;
	public string sheet_name_to_parse_for_data = "title_screen"; // ugly but using this to parse different sheets for level-select parallax screen
	/// <summary>
	/// Counts created layers. It sets each quad's name, its z offset and its render-queue offset,
	/// and later the tap prompt's sorting order.
	/// </summary>
	private int layer_no;
	private List<Texture2D> textures = new List<Texture2D>();
	private SpriteRenderer tap_prompt_rend;
	private Color invisible_color, visible_color;
	
	// make dealine between all layers and gameobjects "elsewhere" impossible to meet. possibly unecessary world-proofing.
	public float base_z_depth = 0f; 

	private void Awake() {
		invisible_color = new Color(1f, 1f, 1f, 0f);
		visible_color = new Color(1f, 1f, 1f, 1f);
		layer_no = 0;

		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
	}
	
	/// <summary>
	/// Unregisters first, so the layers are built only once even if the config refreshes again.
	/// </summary>
	private void _OnConfigRefreshed() {
		ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefreshed);

		_InitTitleLayers();

		if (sheet_name_to_parse_for_data == "title_screen") {
			_InitMiscAesthetics();
		}
	}

	private void _InitTitleLayers() {
		// fully delegated to config sheet, with 'parallax_titlescreen' ranges and such:
		Dictionary<string, Dictionary<string, string>> parsed_sheet = ArborConfig.ParseLargeDatabaseSTR(sheet_name_to_parse_for_data, 15, 20);

		// float.TryParse writes 0 on a failed or empty parse, so a bad parallax or movement cell
		// becomes 0. A bad scale cell becomes 0 too, and is then turned into 1 below.
		foreach (string key in parsed_sheet.Keys) {
			float parallax_factor = 0f;
			float.TryParse(parsed_sheet[key]["parallax_factor"], NumberStyles.Any, CultureInfo.InvariantCulture,
				out parallax_factor);

			float scale_factor = 1f;
			float.TryParse(parsed_sheet[key]["scale_factor"], NumberStyles.Any, CultureInfo.InvariantCulture,
				out scale_factor);

			float tex_movement_x = 0f;
			float.TryParse(parsed_sheet[key]["tex_movement_x"], NumberStyles.Any, CultureInfo.InvariantCulture,
				out tex_movement_x);

			float tex_movement_y = 0f;
			float.TryParse(parsed_sheet[key]["tex_movement_y"], NumberStyles.Any, CultureInfo.InvariantCulture,
				out tex_movement_y);

			string tag_list = "";
			// If there is no tags column, TryGetValue leaves tag_list null, and that null is what
			// SetTags receives.
			parsed_sheet[key].TryGetValue("tags", out tag_list);

			GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
			plane.transform.position = Vector3.zero;
			if (scale_factor == 0f) scale_factor = 1f;
			plane.name = "parallax_titlescreen_layer_" + layer_no;
			// Each later row gets a z one unit smaller, offset by base_z_depth.
			plane.transform.position = new Vector3(0f, 0f, -layer_no + base_z_depth);
			plane.AddComponent<ParallaxGameobject>().factor = parallax_factor;
			plane.GetComponent<Renderer>().material = mat;

			Sprite sprite = ArborConfig.GetSprite(key, sheet_name_to_parse_for_data);
			if (sprite == null) {
				ArborDebug.LogError("[ScreenLayersArtManager._InitTitleLayers] Failed to obtain sprite for link [" + key + "]");
				continue;
			}

			// Converts the sprite's pixel rect to normalized UVs. Example: a rect at x=512 with
			// width 256 in a 1024-wide texture gives left 0.5 and right 0.75. The y values count
			// from the bottom, so top_y is the lower edge.
			float left_x = sprite.textureRect.x / sprite.texture.width;
			float right_x = (sprite.textureRect.x + sprite.textureRect.width) / sprite.texture.width;
			float top_y = sprite.textureRect.y / sprite.texture.height;
			float bottom_y = (sprite.textureRect.y + sprite.textureRect.height) / sprite.texture.height;

			// do the math, findd the portion of the spritesheet which represents THIS
			// one's bounds appropriately, thank you...
			Mesh mesh = plane.GetComponent<MeshFilter>().mesh;
			var uv_for_plane = mesh.uv;
			// The built-in quad's UVs run (0,0),(1,0),(0,1),(1,1), so each corner is replaced by
			// the matching corner of the sprite rect.
			uv_for_plane[0] = new Vector2(left_x, top_y);
			uv_for_plane[1] = new Vector2(right_x, top_y);
			uv_for_plane[2] = new Vector2(left_x, bottom_y);
			uv_for_plane[3] = new Vector2(right_x, bottom_y);
			mesh.uv = uv_for_plane;

			// Repeat wrapping lets the sliding offset tile instead of clamping at the texture
			// edge.
			sprite.texture.wrapMode = TextureWrapMode.Repeat;
			plane.GetComponent<Renderer>().material.mainTexture = sprite.texture;

			// overscan to allow for bleeding during slides and different aspect ratio
			float landscape_excess_ex = (float)Screen.width / (float)Screen.height - (16f / 9f);
			float portrait_excess_ex = (float)Screen.height / (float)Screen.width - (9f / 16f);
			float longest_excess = Mathf.Max(landscape_excess_ex, portrait_excess_ex);
			float expansion_factor = 1f + longest_excess;

			// note: setting main texture of plane with shader texture animations would be better, pray it works this way for now.
			SlideTextureMaterialConstantVelocity slide = plane.AddComponent<SlideTextureMaterialConstantVelocity>();
			slide.movement_x = tex_movement_x;
			slide.movement_y = tex_movement_y;

			Vector4 mat_crop_uv_sprite = new Vector4(left_x, top_y, right_x - left_x, bottom_y - top_y);
			slide.subtexture_uv_rect = mat_crop_uv_sprite;
						
			// The 16:9 base of 19.2×10.8 scaled by 1 and 1.444 gives about 27.7×15.6.
			Vector2 scale2d = new Vector2(19.2f, 10.8f);
			scale2d = scale2d * scale_factor * expansion_factor;

			plane.GetComponent<Renderer>().enabled = false;
			
			StartCoroutine(_DelayedAppearance(plane.GetComponent<Renderer>(), plane.transform, scale2d.x, scale2d.y, tag_list, layer_no));

			layer_no++;
		}
	}

	/// <summary>
	/// Waits for the end of the frame, then applies the scale and shows the quad. Adding layer_no
	/// to the material's render queue makes later rows draw after earlier ones.
	/// </summary>
	private IEnumerator _DelayedAppearance(Renderer r, Transform t, float scale_x, float scale_y, string tag_list, int layer_no) {
		yield return new WaitForEndOfFrame();
		t.localScale = new Vector3(scale_x * 1f, scale_y * 1f, 1.0f);
		r.enabled = true;
		r.material.renderQueue += layer_no;
		t.GetComponent<SlideTextureMaterialConstantVelocity>().SetTags(tag_list);
	}

	private void _InitMiscAesthetics() {
		GameObject tap_prompt_go = new GameObject();
		tap_prompt_go.transform.position = Vector3.zero;
		tap_prompt_go.name = "parallax_titlescreen_tapprompt";
		tap_prompt_rend = tap_prompt_go.AddComponent<SpriteRenderer>();
		tap_prompt_rend.sprite = ArborConfig.DBSprite("title_screen_tap_prompt", "db_img");
		// Placed one sorting order above the number of layers built.
		tap_prompt_rend.sortingOrder = layer_no + 1;

		tap_prompt_go.AddComponent<ParallaxGameobject>().factor = 1f;

		Outline outline = tap_prompt_go.AddComponent<Outline>();
		outline.effectColor = new Color(1f, 1f, 1f, 0.5f);
	}
	
	private void Update() {
		if (sheet_name_to_parse_for_data != "title_screen") return;

		// disable tap prompts after Debug functions become functional:
		if (tap_prompt_rend == null) return;

		// (sin(5t)+1)/2 runs from 0 to 1 with a period of about 1.26s, so the prompt fades fully
		// out and in.
		float factor = Mathf.Abs((Mathf.Sin(Time.time * 5f) + 1f) / 2f);
		tap_prompt_rend.color = Color.Lerp(invisible_color, visible_color, factor);
	}

	private void OnDestroy() {
		foreach (Texture2D tex in textures) {
			Destroy(tex);
		}
		textures.Clear();
	}
}
