/*
 * Runs a trip to the character_select scene as a coroutine: it fades there, waits for an
 * EventCharacterWasSelected, unsubscribes, and optionally fades back to the starting scene. A
 * static flag makes overlapping requests share one trip. A later caller waits until the first has
 * cleared the flag, return trip included, and then ends with no transition of its own.
 */
using System.Collections;

public class SystemCharacterSelect
{
    private static bool operation_in_progress = false;

    /// <summary>
    /// PUBLIC API
    /// </summary>
    public static void RequestCharacterSelect( bool return_to_requesting_scene = true )
    {
        ArborCoroutine.ArborStartCoroutine( DoRequestCharacterSelect( return_to_requesting_scene ) );
    }

    public static IEnumerator DoRequestCharacterSelect( bool return_to_requesting_scene = true )
    {
        // Someone else already asked: their selection is ours too
        if ( operation_in_progress )
        {
            while ( operation_in_progress )
                yield return null;
            yield break;
        }

        operation_in_progress = true;

        // Read before the fade, since afterwards the current scene is character_select.
        string request_scene = SceneTransitionManager.GetCurrentSceneName();

        SceneTransitionManager.RequestSceneTransitionFade( "character_select" );
        while ( SceneTransitionManager.GetCurrentSceneName() != "character_select" )
            yield return null;

        bool selected = false;
        var sub = ArborEventBus.Subscribe<EventCharacterWasSelected>( ( EventCharacterWasSelected e ) => {
            selected = true;
        } );

        while ( !selected )
            yield return null;

        ArborEventBus.Unsubscribe( sub );

        // Return to where we came
        if ( return_to_requesting_scene && request_scene != null && request_scene != "character_select" )
        {
            SceneTransitionManager.RequestSceneTransitionFade( request_scene );
            while ( SceneTransitionManager.GetCurrentSceneName() != request_scene )
                yield return null;
        }

        operation_in_progress = false;
    }
}
