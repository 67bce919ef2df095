/*
 * Pressing Space builds and requests a 400x600 "Rank Up!" menu. It holds a vertical list with a
 * required-material header, a requirement view, a stats header, the player entity's stat view, and
 * a confirm entry whose callback only logs.
 */
using System.Collections.Generic;
using UnityEngine;

public class DISPOSE_upgrade_tester : MonoBehaviour
{
  void Start()
  {
    
  }

  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Space)){
      TestStatView();
    }
  }

  void TestStatView(){
    ArborMenuConfig stat_menu_config = new ArborMenuConfig();
    stat_menu_config.name = "Rank Up!";

    List<ArborMenuViewInfo> stat_view_infos = new List<ArborMenuViewInfo>();
    // Header rows are given a desired height of 60.
    stat_view_infos.Add(new ArborMenuSimpleStringViewInfo("Required Material"){desired_dims = new Vector2(0, 60)});
    stat_view_infos.Add(new ArborMenuGameObjectWrapperViewInfo(ReqView.Create().GetComponent<RectTransform>()));
    stat_view_infos.Add(new ArborMenuSimpleStringViewInfo("Stats"){desired_dims = new Vector2(0, 60)});
    stat_view_infos.Add(new ArborMenuGameObjectWrapperViewInfo(UnitStatView.Create(Unit.GetEntityForPlayer()).GetComponent<RectTransform>()));
    stat_view_infos.Add(new ArborMenuSimpleStringViewInfo("Confirm Rank Up!", () => {
      ArborDebug.Log("RANK UP PLS");
    }){desired_dims = new Vector2(0, 60)});

    ArborVerticalListViewInfo stat_view_info = new ArborVerticalListViewInfo(stat_view_infos, false);
    stat_menu_config.content_view = stat_view_info;
    // Random.Range with ints excludes 1000, so the suffix is 0..999 and two presses can still
    // produce the same stack name.
    stat_menu_config.stack_name = "stats" + Random.Range(0,1000);
    stat_menu_config.height = 600;
    stat_menu_config.width = 400;
    ArborUIManager.RequestMenu(stat_menu_config);
  }
}
