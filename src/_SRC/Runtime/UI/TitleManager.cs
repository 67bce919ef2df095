/*
 * Runs the title screen. On start it plays title music and sends start-of-game analytics and an ad
 * conversion, both only once per run thanks to a static flag; 1.5 seconds later it plays the title
 * call. Proceed intentions are handled by WarningPrompt. The first time, it shows a warning menu
 * whose two options both lead to mode_select; after that, proceeds go straight to a fade
 * transition. The event subscription is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Audio;
using System.Collections;

public class EventTitleProceedIntention {
    public EventTitleProceedIntention() {
    }
}

public class TitleManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the warning appears at most once per run of the game, even if the title scene
    /// reloads.
    /// </summary>
    static bool in_development_warning_shown;
    /// <summary>
    /// Keeps GameStart analytics and the conversion ping from repeating when the title scene loads
    /// again.
    /// </summary>
    public static bool game_started_already;
    
    private Subscription<EventTitleProceedIntention> sub_EventTitleProceedIntention;

    // Start is called before the first frame update
    void Start()
    {
        Character.InitializeIfNecessary();
        // Play BGM
        ArborAudioManager2.RequestBGM("bgm_title", 1f, true);
        if (!game_started_already) {
            AnalyticsEvent.GameStart(null);
            ArborWebGLUtilities.DoSendGoogleAdsConversion();
            game_started_already = true;
        }
        Debug.Log($"VERSION - [{ArborConfig.GetConfigVersion()}]");
        StartCoroutine(DoDelayedTitleCall());

        // The handle is kept so OnDestroy can unsubscribe this manager.
        sub_EventTitleProceedIntention = ArborEventBus.Subscribe<EventTitleProceedIntention>(_OnEventTitleProceedIntention);
    }

    void _OnEventTitleProceedIntention(EventTitleProceedIntention e) {
        WarningPrompt();
    }

    public static void WarningPrompt() {
        // The flag is set before the menu opens. A second proceed while the menu is still up
        // therefore takes the else branch and transitions without waiting for a choice.
        if (in_development_warning_shown==false) {
            // Do warning
            in_development_warning_shown = true;
            
            // Play noti
            ArborAudioManager2.RequestVocal("vocal_gamenotfinishedwarning", "db_aud");
            
            string message = "Warning\n\nWe haven't finished this game yet. Please visit our Discord server if you find any bugs or have any ideas.\n\nYou're the best!";
            string discord_invite_link = ArborConfig.DB("discord_server_invite", "db_mod_info");
            System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>(new string[] {"Visit Discord", "Gotcha"});
            // Actions match options by index. Only the first opens the invite link and records the
            // visit; both then fade to mode_select unless it is already showing, and close the
            // incomplete_warning stack.
            System.Collections.Generic.List<System.Action> option_actions = new System.Collections.Generic.List<System.Action>(new System.Action[] {
                () => {
                    ArborWebGLUtilities.DoOpenTab(discord_invite_link);
                    ArborPlayerPrefs.SetBool("visited_discord", true);
                    if (SceneTransitionManager.GetCurrentSceneName()!="mode_select") {
                        SceneTransitionManager.RequestSceneTransitionFade("mode_select", null, true);
                    }
                    ArborUIManager.CloseMenuStack("incomplete_warning");
                },
                () => {
                    if (SceneTransitionManager.GetCurrentSceneName()!="mode_select") {
                        SceneTransitionManager.RequestSceneTransitionFade("mode_select", null, true);
                    }
                    ArborUIManager.CloseMenuStack("incomplete_warning");
                }
            });
            ArborUIManager.SimpleMenu(message, options, option_actions, "incomplete_warning", true, false, 0f, 0f, false, false);
        } else {
            if (SceneTransitionManager.GetCurrentSceneName()!="mode_select") {
                SceneTransitionManager.RequestSceneTransitionFade("mode_select", null, true);
            }
        };
    }

    private IEnumerator DoDelayedTitleCall() {
        yield return new WaitForSeconds(1.50f);
        ArborAudioManager2.RequestVocal("vocal_titlecall", "db_aud");
        
    }

    private void OnDestroy() {
        ArborEventBus.Unsubscribe(sub_EventTitleProceedIntention);
    }
}
