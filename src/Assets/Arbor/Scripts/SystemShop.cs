/*
 * Runs the shop flow as one coroutine: it remembers the caller's scene, makes sure a character is
 * selected and fades to the shop scene. It then waits for the catalogue refresh and either reports
 * that the shop is closed or waits for a back-button event before fading back. A static flag stops
 * a second request from starting while one runs, and it is cleared only as the coroutine's last
 * step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn;

public class SystemShop
{
    /// <summary>
    /// Set at the start of DoRequest and cleared at its end; while it is true, any new DoRequest
    /// ends at once without doing anything.
    /// </summary>
    private static bool operation_in_progress = false;

    /// <summary>
    /// PUBLIC API
    /// Opens the shop
    /// </summary>
    public static void Request( bool return_to_requesting_scene = true )
    {
        // Callers of Request cannot wait on the flow; yield on DoRequest to wait until the player
        // has left the shop.
        ArborCoroutine.ArborStartCoroutine( DoRequest( return_to_requesting_scene ) );
    }

    public static IEnumerator DoRequest( bool return_to_requesting_scene = true )
    {
        if ( operation_in_progress )
            yield break;

        operation_in_progress = true;

        // Track where we're being launched from
        string request_scene = SceneTransitionManager.GetCurrentSceneName();

        // Player must be logged in to use DB
        if ( Character.GetSelectedCharacterID() <= -1 )
        {
            // A character ID of -1 or below means no character is selected, so the selection flow
            // must finish before the shop loads.
            yield return ArborCoroutine.ArborStartCoroutineAlt( SystemCharacterSelect.DoRequestCharacterSelect( false ) );
        }

        SceneTransitionManager.RequestSceneTransitionFade( "shop" );
        // Polls once per frame until the shop scene is current, so the catalogue refresh below
        // runs only after the scene has loaded.
        while ( SceneTransitionManager.GetCurrentSceneName() != "shop" )
            yield return null;


        // Refresh product listing once the shop scene has loaded
        ArborPaymentsManager.RefreshProductListing();

        yield return ArborCoroutine.ArborStartCoroutineAlt( ArborUIManager.DoWaitingNotification( "Refreshing Catalogue...", ArborPaymentsManager.IsCatalogueRefreshFinished, "Note!", true, "default" ) );

        if ( !ArborPaymentsManager.IsShopOpen() )
        {
            // A closed shop always sends the player back to request_scene, even when the caller
            // passed false.
            return_to_requesting_scene = true;
            yield return ArborCoroutine.ArborStartCoroutineAlt( ArborUIManager.DoSimpleNotification( "Our apologies!\nThe shop is currently closed. Please come back later!", "Note!", true, "default", true ) );
        }
        else
        {
            ArborUIManager.SimpleNotification( "Obtain new units, towers, and cards!\n\n Purchase premium currency to support the dev!", "Note!", true, "default", null, true, false );

            bool exit_clicked = false;
            // The handler only sets the captured exit_clicked flag; the loop below sees the change
            // on the next frame.
            var sub = ArborEventBus.Subscribe<EventBackButtonIntent>( ( EventBackButtonIntent e ) => {
                exit_clicked = true;
            } );

            while ( !exit_clicked )
                yield return null;

            // Without this, later back-button presses would keep calling the handler of this
            // finished flow.
            ArborEventBus.Unsubscribe(sub);
        }



        // Return to where we came
        if ( return_to_requesting_scene )
        {
            SceneTransitionManager.RequestSceneTransitionFade( request_scene );
            while ( SceneTransitionManager.GetCurrentSceneName() != request_scene )
                yield return null;
        }

        operation_in_progress = false;
    }

}
