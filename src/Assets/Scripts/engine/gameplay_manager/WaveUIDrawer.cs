/*
 * Draws a timeline of upcoming enemy spawns as icons that slide from a right node to a left node.
 * IndexWaveSet destroys the previous icons and starts one AddUnit coroutine on the single instance
 * for each unit entry. Each entry gets a time offset, which is the sum of the spawn times of the
 * waves before it. Each coroutine builds an icon with the unit sprite, a tooltip and a spawn-point
 * colour. It then moves the icon each frame by comparing WaveManager's ui_timer with the spawn
 * time, and calls Disappear once that time passes. IndexWaveSet needs Awake to have set the
 * instance first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Globalization;

public class WaveUIDrawer : MonoBehaviour
{
	public static WaveUIDrawer instance;
	/// <summary>
	/// Static so ClearWaveIcons can reach every icon the coroutines created; the next IndexWaveSet
	/// empties it.
	/// </summary>
	private static HashSet<GameObject> wave_icons = new HashSet<GameObject>();
	[SerializeField]
	private RectTransform left_node;
	[SerializeField]
	private RectTransform right_node;
	
	/// <summary>
	/// Seconds before a spawn during which its icon is visible and moving.
	/// </summary>
	private float min_timer_duration = 20.0f;
	void Awake()
	{
		if(instance != null && instance != this) 
		{
            Destroy(this.gameObject);
            return;
        } 
		else 
		{
            instance = this;
			ArborGameObject.DontDestroyOnLoad(this.gameObject);
        }
		// The nodes are found by name, which replaces any values set in the inspector.
		this.left_node = transform.FindDescendentWithName("LeftNode").GetComponent<RectTransform>();
		this.right_node = transform.FindDescendentWithName("RightNode").GetComponent<RectTransform>();
	}
	
	/// <summary>
	/// Returns the "standard" sprite of the first aesthetic pack for the unit type in a "u"
	/// shortcode. It returns null if there is no "u" piece, the type has no aesthetics, or the pack
	/// is missing. If there are several "u" pieces, the last one wins.
	/// </summary>
	private Sprite GetUnitAestheticData(string unit_datum)
	{
		Sprite unit_sprite = null;
		string[] unit_datum_pieces = StageDatum.ParsePieces(unit_datum);	
		
		foreach(string datum_piece in unit_datum_pieces)
		{
			string[] datum_shortcodes = StageDatum.ParseShortcodePieces(datum_piece); 
			string datum_shortcode = datum_shortcodes[0];
			// Arguments are lowercased and split on '?', so "12?x" gives ["12","x"] and unit type
			// 12.
			string[] datum_shortcode_args = StageDatum.ParseShortcodeArgument(datum_shortcodes).Trim().ToLowerInvariant().Split('?');
			if(datum_shortcode == "u" && datum_shortcode_args.Length > 0 && datum_shortcode_args[0] != null && datum_shortcode_args[0] != "")
			{
				List<int> aesthetic_id_list = Unit.GetAestheticIDsForUnitType(int.Parse(datum_shortcode_args[0], CultureInfo.InvariantCulture));	
				if(aesthetic_id_list.Count <= 0)
				{
					return null;
				}
				Dictionary<string, string> aesthetic_pack_data = Unit.GetAestheticPack(aesthetic_id_list[0]);
				if(aesthetic_pack_data == null)
				{
					return null;				
				}
				
				unit_sprite = ArborConfig.GetSprite(aesthetic_pack_data["standard"], "unit_gameplay_aesthetics");
			}
		}
		return unit_sprite;
	}
	public static void IndexWaveSet(List<WaveSetData> wave_sets)
	{
		ClearWaveIcons();
		// Example: if successive waves end with spawn times of 10 and 5, their units get offsets
		// of 0 and 10, and the next wave gets 15. Empty waves add nothing.
		float time_offset = 0.0f;
		for(int i = 0; i < wave_sets.Count; i++)
		{
			WaveSetData wave_set_data = wave_sets[i];
			for(int j=0;j<wave_set_data.wave_list.Count;++j)
			{
				for(int k=0;k<wave_set_data.wave_list[j].Count;++k)
				{
					instance.StartCoroutine(instance.AddUnit(wave_set_data.wave_list[j][k], time_offset, j,k));
				}
				if(wave_set_data.wave_list[j].Count > 0)
				{
					time_offset += float.Parse(wave_set_data.wave_list[j][wave_set_data.wave_list[j].Count-1].data["spawn_time"], CultureInfo.InvariantCulture);
				}
			}
		}
	}
	static void ClearWaveIcons()
	{
		foreach(GameObject wave_icon in wave_icons)
		{
			if(wave_icon != null)
			{
				Destroy(wave_icon);
			}
		}
		wave_icons.Clear();
	}
	public IEnumerator AddUnit(WaveData data, float time_offset, int wave_index, int unit_index)
	{
		// Setup waits one frame, and the timer is read after that wait.
		yield return null;
		float current_time = WaveManager.instance.ui_timer;
		
		string unit_datum = data.data["unit_datum"];
		// This is an absolute timer value; for example, spawn_time 4, timer 100 and offset 10 give
		// 114.
		float spawn_duration = float.Parse(data.data["spawn_time"], CultureInfo.InvariantCulture) + current_time + time_offset;

		GameObject wave_image = GameObject.Instantiate(PrefabBank.GetPrefab("wave_image"));
		wave_icons.Add(wave_image);
		RectTransform wave_rect = wave_image.GetComponent<RectTransform>();
		wave_rect.SetParent(this.GetComponent<RectTransform>(), false);


		Image unit_image = wave_image.transform.FindDescendentWithName("unit_icon").GetComponent<Image>();		
		Sprite unit_sprite = this.GetUnitAestheticData(unit_datum);
		unit_image.sprite = unit_sprite;
		
		Selectable wave_selectable = wave_image.AddComponent<Selectable>();
		wave_selectable.SetTooltip(data.data["unit_count"] + " x ??? incoming");
		Button wave_button = wave_image.AddComponent<Button>();
		string encoded_spawn_location = data.data["spawn_location"];
		// Without a known spawn point, the flag and shadow colour keep their prefab defaults.
		if(IsEnemySpawn.DoesThereExistPoint(encoded_spawn_location))
		{
			Color spawn_color = IsEnemySpawn.GetSpawnPoint(encoded_spawn_location).base_color;
			
			Color.RGBToHSV(spawn_color, out float h,out float s, out float v);
			// Keeps the hue and saturation but sets the brightness to 0.5.
			spawn_color = Color.HSVToRGB(h, s, 0.5f);
			if(unit_index == 0)
			{
				wave_image.GetComponent<WaveImage>().SetFlag(true);
			}
			else
			{
				wave_image.GetComponent<WaveImage>().SetFlag(false);
			}
			wave_image.transform.FindDescendentWithName("unit_icon").GetComponent<ArborUIIconShadowBackground>().color = spawn_color;
		}
		
		// The icon defaults to 100x100 when no sprite is found.
		float x_size = 100.0f;
		float y_size = 100.0f;
		if(unit_sprite != null)
		{
			x_size = unit_sprite.textureRect.width;
			y_size = unit_sprite.textureRect.height;
		}
		var final_x_size = x_size;
		var final_y_size = y_size;
		float aspect_ratio = (x_size / y_size);
		
		
		// Fits the icon within 64x64 and keeps its aspect ratio: 128x64 becomes 64x32, and 50x200
		// becomes 16x64.
		if(final_x_size > 64.0f)
		{
			final_x_size = 64.0f;
			final_y_size = (final_x_size)*(1.0f / aspect_ratio );
		}
		if(final_y_size > 64.0f)
		{
			final_y_size = 64.0f;
			final_x_size = final_y_size * aspect_ratio;
		}
		
		unit_image.GetComponent<RectTransform>().sizeDelta = new Vector2(final_x_size, final_y_size);
		
		
		// The icon stays hidden, at double scale, until it enters the time window.
		wave_image.SetActive(false);
		wave_rect.localScale = new Vector3(2,2,2);
		while(current_time <= spawn_duration)
		{
			
			// The loop stops silently if ClearWaveIcons has destroyed the icon or either node is
			// gone; Disappear is then not called.
			if(wave_rect == null || right_node == null || left_node == null)
			{
				yield break;
			}
			float positional_interpolation = 0.0f;
			if(Mathf.Abs(spawn_duration - current_time) <= min_timer_duration)
			{
				// This goes from 0 when min_timer_duration seconds are left to 1 at spawn time.
				// With 5 of 20 seconds left, it gives 0.75, three quarters of the way from right
				// to left. Outside the window it stays 0, at the right node.
				positional_interpolation = (min_timer_duration - Mathf.Abs( spawn_duration - current_time) ) / min_timer_duration;
				wave_image.SetActive(true);
			}
			wave_rect.anchoredPosition = (Vector2)Vector3.Lerp(right_node.anchoredPosition, left_node.anchoredPosition, positional_interpolation);
			
			yield return new WaitForEndOfFrame();
			current_time = WaveManager.instance.ui_timer;
		}
		wave_image.GetComponent<WaveImage>().Disappear();
	}
}
