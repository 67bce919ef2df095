// The first scene's service managers: asset banks (prefabs, materials, eases, render textures, audio), vocals, globals,
// cards, the shop (payments and gacha), monetization, analytics and the websocket; and the prefabs their scripts instantiate.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>Ease curves by ArborEaseBank name: "in" starts slow, "out" ends slow, "inout" both.</summary>
		static AnimationCurve Ease(string name)
		{
			float start = name == "out" ? 2f : 0f, end = name == "in" ? 2f : 0f;
			return new AnimationCurve(new Keyframe(0f, 0f, 0f, start), new Keyframe(1f, 1f, end, 0f));
		}

		/// <summary>An inactive GameObject with a component whose inspector fields are set before its Awake runs (on SetActive).</summary>
		static GameObject Inactive<T>(string name, Action<T> setup = null, params Type[] components) where T : Component
		{
			var go = new GameObject(name, components);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			setup?.Invoke(component);
			return go;
		}

		static Button UIButton(GameObject parent, string name)
		{
			GameObject button = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(Button));
			Child(button, "Text", typeof(RectTransform), typeof(Text));
			return button.GetComponent<Button>();
		}

		static void BuildServices()
		{
			// PB:arbor_visualization_shape (range rings) and PB:stage_object (a tile: a cube "visuals/object").
			bank_prefabs.Add(("arbor_visualization_shape", NewPrefab("arbor_visualization_shape", typeof(LineRenderer), typeof(VisibilityCircleManager))));
			GameObject stage_object = NewPrefab("stage_object", typeof(StageObject));
			GameObject tile = GameObject.CreatePrimitive(PrimitiveType.Cube);
			tile.name = "object";
			tile.transform.SetParent(Child(stage_object, "visuals").transform, false);
			tile.AddComponent<StageObjectVisuals>();
			bank_prefabs.Add(("stage_object", stage_object));

			Inactive<PrefabBank>("PrefabBank", bank =>
			{
				foreach (var (id, prefab) in bank_prefabs) bank.prefabs.Add(new PrefabBankEntry { id = id, p = prefab });
			}).SetActive(true);
			Inactive<ArborMaterialBank>("ArborMaterialBank", bank =>
			{
				foreach (string id in new[] { "arbor_3d_text", "ui_background_shadow", "sprite_outline" })
					bank.materials.Add(new MaterialBankEntry { id = id, m = new Material(Shader.Find(id)) { name = id } });
			}).SetActive(true);
			Inactive<ArborEaseBank>("ArborEaseBank", bank =>
			{
				foreach (string id in new[] { "in", "out", "inout" }) bank.eases.Add(new ArborEase { name = id, ease = Ease(id) });
			}).SetActive(true);
			Manager<ArborRenderTextureManager>("ArborRenderTextureManager");
			Manager<ArborAudioBank>("ArborAudioBank");
			Manager<ArborVocalManager>("ArborVocalManager");
			Inactive<ArborGlobals>("ArborGlobals", globals =>
			{
				globals.globals_float.Add(new StringFloatPair { a = "unitnavigation_path_node_closeness_threshold", b = 0.02f });
				globals.globals_float.Add(new StringFloatPair { a = "unitnavigation_boids_separation_distance", b = 0.9f });
				globals.globals_float.Add(new StringFloatPair { a = "unitnavigation_sidestepangle_threshold_degrees", b = 110f });
			}).SetActive(true);
			Manager<ArborCardManager>("ArborCardManager");

			// The premium currency shop: a hidden panel with three deals.
			GameObject payments = Inactive<ArborPaymentsManager>("ArborPaymentsManager", shop =>
			{
				shop.data_entry_ease_in = Ease("out");
				shop.data_entry_ease_out = Ease("in");
			});
			GameObject payments_canvas = Child(payments, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
			var payments_group = payments_canvas.GetComponent<CanvasGroup>();
			payments_group.alpha = 0f;
			payments_group.interactable = payments_group.blocksRaycasts = false;
			GameObject panel = Child(payments_canvas, "data_entry_panel", typeof(RectTransform));
			panel.GetComponent<RectTransform>().anchoredPosition = Vector2.down * Screen.height * 0.2f;
			Child(panel, "header", typeof(RectTransform), typeof(Text));
			Child(panel, "spotlight", typeof(RectTransform), typeof(Image));
			for (int i = 1; i <= 3; i++)
			{
				var deal = UIButton(panel, "deal_" + i + "_button").GetComponent<RectTransform>();
				deal.sizeDelta = new Vector2(200f, 200f);
				deal.anchoredPosition = new Vector2((i - 2) * 250f, 0f);
			}
			Child(panel, "product_label", typeof(RectTransform), typeof(Text));
			UIButton(panel, "confirm_purchase_button").transform.Find("Text").GetComponent<Text>().text = "Purchase";
			UIButton(panel, "back_button").transform.Find("Text").GetComponent<Text>().text = "Back";
			payments.SetActive(true);

			// The gacha pull screen, shown in the shop scene; its icons are PB-less prefabs with a Rigidbody and a "view" sprite.
			GameObject blackhole_icon = NewPrefab("blackhole_icon", typeof(Rigidbody));
			Child(blackhole_icon, "view", typeof(SpriteRenderer));
			GameObject gacha = Inactive<ArborGachaManager>("ArborGachaManager", g => g.blackhole_icon_prefab = blackhole_icon);
			GameObject gacha_canvas = Child(gacha, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
			UIButton(gacha_canvas, "confirm_purchase_button").transform.Find("Text").GetComponent<Text>().text = "Pull!";
			UIButton(gacha_canvas, "back_button").transform.Find("Text").GetComponent<Text>().text = "Back";
			gacha.SetActive(true);

			Manager<ArborMonetizationManager>("ArborMonetizationManager");
			Manager<ArborAnalyticsManager>("ArborAnalyticsManager");
			Inactive<ArborWebSocket>("ArborWebSocket", ws => ws.online_services_enabled = true).SetActive(true);
		}
	}
}
