/*
 * Runs survival mode as a series of random stages until a game-over event arrives. The round
 * counter is stored per character in player prefs and raised after each stage that does not end in
 * defeat. It reaches gameplay through two static hooks, which are attached before each stage loads
 * and detached after it ends. After game over it shows the game-over screen, waits for the fade to
 * mode_select and only then clears the running flag that IsRunning reports and that blocks
 * re-entry.
 */
using System;
using System.Collections;
using Yarn;
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;
using UnityEngine.Analytics;

public class SystemSurvival
{
    private static bool operation_in_progress = false;
    private static int round = 1;

    /// <summary>
    /// PUBLIC API
    /// </summary>
    public static void Request()
    {
        ArborCoroutine.ArborStartCoroutine( DoRequest() );
    }

    public static bool IsRunning()
    {
        return operation_in_progress;
    }


    /// <summary>
    /// The key embeds the character ID selected at call time, so each character keeps a separate
    /// saved round.
    /// </summary>
    private static string GetRoundPersistenceKey()
    {
        return "__PlayNowRound_" + Character.GetSelectedCharacterID();
    }

    private static void AdvanceRound()
    {
        round++;
        // Saved at once so a later run resumes here; round 2 becomes 3 and 3 is stored.
        ArborPlayerPrefs.SetInt( GetRoundPersistenceKey(), round );
    }

    static public IEnumerator DoRequest()
    {
        if ( operation_in_progress )
            yield break;

        operation_in_progress = true;

        // Falls back to round 1 when nothing is stored under this character's key.
        round = ArborPlayerPrefs.GetInt(GetRoundPersistenceKey(), 1);
        AnalyticsEvent.Custom( "survival_mode_launched" );

        if (Character.GetSelectedCharacterID() <= -1)
        {
            yield return ArborCoroutine.ArborStartCoroutineAlt( SystemCharacterSelect.DoRequestCharacterSelect(false) );
        }

        // Restore the player to full health
        EntityInfo player_entity = Unit.GetEntityForPlayer();
        // Sets hp to the max_hp value, so each run starts at full health.
        player_entity.SetDatum("hp", player_entity.GetDatumFloat( "max_hp" ));

        bool is_game_over = false;
        ArborEventBus.Subscribe<EventDidGameOver>((EventDidGameOver e) =>
        {
            is_game_over = true;
        });
        string stage_result = "Victory";
        List<string> potential_stages;

        // The game-over flag is checked only between stages, so the current stage and any results
        // screen finish before the loop exits.
        while ( !is_game_over )
        {
            potential_stages = Stage.GetAllStageIDs();
            potential_stages.Remove("b"); // Remove BONUS stage
            // Integer Random.Range excludes its upper bound, so any index from 0 to Count-1 can be
            // picked; the list is rebuilt every round.
            string level_to_load = potential_stages[UnityEngine.Random.Range(0, potential_stages.Count)];

            // The hooks are attached before loading so the new stage uses the round-based enemy
            // level and intro text; they are removed once the stage ends.
            Unit.enemy_level_interrupt += EnemyLevelInterrupt;
            GameplayManager.lower_intro_text_interrupt += GameplayIntroLowerTextInterrupt;
            GameplayManager.LoadGameplay( new LoadGameplayConfig() { desired_stage = level_to_load } );
            bool stage_ended = false;
            Subscription<EventGameplayStageEnd> e2 = ArborEventBus.Subscribe<EventGameplayStageEnd>((EventGameplayStageEnd e) =>
            {
                stage_result = e.gameplay_stage_end_status;
                stage_ended = true;
            });
            while ( !stage_ended )
                yield return null;

            ArborEventBus.Unsubscribe( e2 );
            Unit.enemy_level_interrupt -= EnemyLevelInterrupt;
            GameplayManager.lower_intro_text_interrupt -= GameplayIntroLowerTextInterrupt;


            // On defeat, show the results screen; otherwise advance the round
            if ( stage_result == "Defeat" )
            {
                // The round stays unchanged on defeat; the next stage or game-over check waits
                // until the results screen closes.
                ResultsScreenManager.RequestResultsScreen();

                while ( ResultsScreenManager.IsVisible() )
                    yield return null;
            }
            else
            {
                // Grant continue
                AdvanceRound();
            }

            yield return null;
        }

        GameOverScreenManager.Launch(null, delegate
        {
            SceneTransitionManager.RequestSceneTransitionFade( "mode_select" );
        });
        // Two frames pass before IsVisible is polled; the coroutine then waits for the screen to
        // close and for the fade to reach mode_select.
        yield return null;
        yield return null;

        while(GameOverScreenManager.IsVisible())
            yield return null;

        yield return null;

        while(SceneTransitionManager.GetCurrentSceneName() != "mode_select")
            yield return null;

        operation_in_progress = false;
    }

    private static int EnemyLevelInterrupt( int enemy_level )
    {
        // The passed level is ignored: round 1 gives max(1, 0) = 1, and round 3 gives 5 * 2 = 10.
        return Mathf.Max(1, 5 * (round-1));
    }

    private static string GameplayIntroLowerTextInterrupt(string existing_text)
    {
        // Replaces the intro's lower text, for example with Round 4 in round 4.
        return "Round " + round;
    }
}
