/*
 * Loads a viewer-mode gameplay session of stage "s1" as a background battle, with the player,
 * posse, currency drops, item drops, intros and damage indicators turned off. The load runs
 * through an ArborConfig refresh callback registered in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class TestLabBackgroundBattleController : MonoBehaviour
{
    void Start(){
        // The battle is loaded only through this callback, never directly in Start.
        ArborConfig.RegisterOnRefreshedCallback(InitBackgroundBattle);
    }

    void OnDestroy(){
        // Removes the same method, so a destroyed component is not called on later refreshes.
        ArborConfig.UnRegisterOnRefreshedCallback(InitBackgroundBattle);
    }

    public void InitBackgroundBattle() {
        GameplayManager.LoadGameplay(new LoadGameplayConfig(){
            force_gameplay_scene = false,
            //這個決定了要載入那個stage檔案;
            desired_stage = "s1",
            //關閉posse能力;
            enable_posse = false,
            //關閉通過戰鬥獲得貨幣的能力;
            enable_pre_battle_currency_drop = false,
            should_do_spinning_intro = false,
            should_do_UI_intro = false,
            use_player_cards = false,
            //戰爭部落中，我們不用生成player的模型，只有戰鬥中才需要;
            should_spawn_player = false,
            //決定遊戲模式~~;
            gameplay_type = GAMEPLAY_SESSION_TYPE.VIEWER,
            //不需要掉落物生成;
            should_items_spawn_from_defeated_units = false,
            //不需要UI，把UI關閉就好;
            should_show_ui_damage_indicators = false
        });
    }
}
