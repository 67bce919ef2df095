using UnityEngine;

public static class ArborUIUtilities
{

	/// <summary>
	/// The fifth slot holds the rect's centre, so the centre is tested along with the four corners.
	/// </summary>
	static Vector3[] world_corner_cache = new Vector3[5]; // Cached to avoid allocation at runtime.


	/// <summary>Counts the visible corners of a RectTransform from the perspective of a camera.
	/// </summary>
	/// <returns>The number of visible corners.</returns>
	/// <param name="camera">Camera.</param>
	private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
	{
	    Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
	    rectTransform.GetWorldCorners(world_corner_cache);
		
		// This is the mean of the four world corners. It is stored in slot 4 so the loop below
		// tests it like a corner.
		Vector3 center = (world_corner_cache[0] + world_corner_cache[1] + world_corner_cache[2] + world_corner_cache[3])/4f;
		world_corner_cache[4] = center;
	    int visibleCorners = 0;
	    for (int i = 0; i < world_corner_cache.Length; i++) // For each corner in rectTransform
	    {
	        Vector3 screenPoint;
			
	        // With no camera, the world corners are taken as screen points already, which holds
	        // for a Screen Space Overlay canvas.
	        if (camera != null)
	            screenPoint = camera.WorldToScreenPoint(world_corner_cache[i]); // World space corner -> screen space corner
			else
				screenPoint = world_corner_cache[i];
	        if (screenBounds.Contains(screenPoint)) // If the corner is inside the screen
	            visibleCorners++;
	    }
	
	    return visibleCorners;
	}

	public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera = null)
	{
		if (!rectTransform.gameObject.activeInHierarchy)
		{
			return false;
		}
	    // All five points must be on screen: the four corners and the centre.
	    return CountCornersVisibleFrom(rectTransform, camera) >= 5; // True if all 4 corners and the centre are visible
	}

	public static bool IsVisible(RectTransform rectTransform, Canvas canvas)
	{
		if (!rectTransform.gameObject.activeInHierarchy)
		{
			return false;
		}
		Camera cam = null;
		// An overlay canvas maps straight to screen space, so it keeps a null camera. Every other
		// mode, and a missing canvas, uses Camera.main.
		if (canvas == null || canvas.renderMode != RenderMode.ScreenSpaceOverlay)
		{
			cam = Camera.main; // Use main camera by default
		}
	    return CountCornersVisibleFrom(rectTransform, cam) > 0; // True if any corners are visible
	}
}
