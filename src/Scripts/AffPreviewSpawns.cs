/*
 * Preview action that shows a scrollable window listing strings from a generator delegate supplied
 * through SetItemGenerator. It is offered only while the generator exists and currently yields at
 * least one item. The window is built once and kept. Its list view receives GetOptions as a
 * delegate, so the entries come from the generator when the view asks for them, not when the
 * window is built.
 */
using System.Collections.Generic;

using RSG;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class AffPreviewSpawns : Affordance {
    private DelegateListStringNoParam item_generator;
    private DelegateStringNoParam menu_name_generator;

    private ArborVerticalListViewInfo preview_scroll_view;

    private RectTransform preview_rt;
    private ArborMenuConfig menu_config;

    public override string GetDisplayName() {
        return "Preview";
    }

    public override bool ShouldBeAvailable() {
        // Calls the generator on every availability check.
        return item_generator != null && item_generator().Count > 0;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        if (item_generator == null) {
            ArborDebug.LogError("[AffPreviewSpawns.OnSelected] I haven't been provided an item_generator yet!");
            return;
        }

        // Rebuilds only when some part is missing; a destroyed RectTransform compares equal to
        // null, so picking this again after the window is gone opens a new one.
        if (preview_rt == null || preview_scroll_view == null || menu_config == null) {
            menu_config = new ArborMenuConfig();
            string menu_name = "";
            if (menu_name_generator != null) {
                menu_name = menu_name_generator();
            }

            this.preview_scroll_view = new ArborVerticalListViewInfo(GetOptions);

            menu_config.name = menu_name;
            menu_config.width = 400; menu_config.height = 300;
            menu_config.content_view = preview_scroll_view;
            preview_rt = ArborUIManager.RequestMenu(menu_config);
        }
    }

    private List<ArborMenuViewInfo> GetOptions() {
        List<ArborMenuViewInfo> result = new List<ArborMenuViewInfo>();
        foreach (string option in item_generator()) {
            result.Add(new ArborMenuSimpleStringViewInfo(option));
        }
        return result;
    }

    public void SetItemGenerator(DelegateListStringNoParam _item_generator, DelegateStringNoParam _menu_name_generator = null) {
        this.item_generator = _item_generator;
        this.menu_name_generator = _menu_name_generator;
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
