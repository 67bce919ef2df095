using System.Collections;

public class SystemStoryMode
{
    private static bool operation_in_progress = false;

    /// <summary>
    /// PUBLIC API
    /// </summary>
    public static void RequestStoryMode()
    {
        ArborCoroutine.ArborStartCoroutine( DoRequestStoryMode() );
    }

    public static bool IsRunning()
    {
        return operation_in_progress;
    }

    public static IEnumerator DoRequestStoryMode()
    {
        if ( operation_in_progress )
            yield break;

        operation_in_progress = true;

        // Track where we're being launched from; stages are played from the map, so never go back into one
        string request_scene = SceneTransitionManager.GetCurrentSceneName();
        if ( request_scene == null || request_scene == "lab_stageselect" || request_scene == "gameplay" )
            request_scene = "mode_select";

        if ( Character.GetSelectedCharacterID() <= -1 )
        {
            yield return ArborCoroutine.ArborStartCoroutineAlt( SystemCharacterSelect.DoRequestCharacterSelect( false ) );
        }

        bool left_map = false;
        bool is_game_over = false;
        var back_sub = ArborEventBus.Subscribe<EventBackButtonClickedStageSelect>( ( EventBackButtonClickedStageSelect e ) => {
            left_map = true;
        } );
        var gameover_sub = ArborEventBus.Subscribe<EventDidGameOver>( ( EventDidGameOver e ) => {
            is_game_over = true;
        } );

        SceneTransitionManager.RequestSceneTransitionFade( "lab_stageselect" );
        while ( SceneTransitionManager.GetCurrentSceneName() != "lab_stageselect" )
            yield return null;

        // The episode's opening dialogue plays once per episode; a game over clears the flag
        string dialogue_id = Character.GetCharacterMetadatum( "episode_begin_yarn_dialogue_id" );
        string dialogue_seen_key = "__episode_map_intro_dialogue__" + dialogue_id;
        if ( dialogue_id != null && dialogue_id.Trim() != "" && !ArborPlayerPrefs.HasKey( dialogue_seen_key ) )
        {
            ArborPlayerPrefs.SetBool( dialogue_seen_key, true );
            CharacterStatusCanvas.RequestDialogue( new DialogueRequest( dialogue_id ) );
        }

        while ( !left_map && !is_game_over )
            yield return null;

        ArborEventBus.Unsubscribe( back_sub );
        ArborEventBus.Unsubscribe( gameover_sub );

        // After a game over StageSelectController2 wipes the map and shows the game over screen; leave once it is done
        if ( is_game_over )
        {
            while ( !GameOverScreenManager.IsVisible() )
                yield return null;
            while ( GameOverScreenManager.IsVisible() )
                yield return null;
        }

        SceneTransitionManager.RequestSceneTransitionFade( request_scene );
        while ( SceneTransitionManager.GetCurrentSceneName() != request_scene )
            yield return null;

        operation_in_progress = false;
    }
}
