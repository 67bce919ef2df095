/*
 * Static helpers for gameplay code: finding an entity's visual center, fitting a sprite inside a
 * size limit, parsing comma-separated tag strings, and finding or creating the shared container
 * for gameplay objects.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Networking;

public class TDUtilities : MonoBehaviour
{
  private static Transform gameplay_gameobjects_t;

  public static Vector3 GetCenterOfEntity(GameObject target) {
    Transform character_t = target.transform.FindDescendentWithName("character");
    if (character_t == null) {
      character_t = target.transform.FindDescendentWithName("object");
    }
    if (character_t != null) {
      float y_extent = character_t.GetComponent<SpriteRenderer>().bounds.extents.y;
      // Offsets from the root along the child's up axis by half the sprite's height, so an upright
      // sprite 2 units tall gives a point 1 unit above the root.
      return target.transform.position + character_t.up * y_extent;
    } else {
      return target.transform.position;
    }
  }

  public static Vector2 GetNormalizedSizeForSprite(Sprite s, float max_width_and_size) {
    if (s == null) {
      return Vector2.zero;
    }
    // Caps the size at three times the texture width, then gives the full size to the longer side.
    // Example: a 100x50 texture with limit 200 keeps 200, and ratio 2 gives 200 wide by 100 high.
    max_width_and_size = Mathf.Min(s.textureRect.width * 3, max_width_and_size);

    float ratio = (float)s.textureRect.width / (float)s.textureRect.height;
    float new_width = max_width_and_size; float new_height = max_width_and_size;
    if (ratio < 1) {
      new_width = max_width_and_size * ratio;
    } else {
      new_height = max_width_and_size / ratio;
    }
    return new Vector2(new_width, new_height);
  }

  public static Dictionary<string, string> ProcessTagsBlob(string tags_blob) {
    Dictionary<string, string> result = new Dictionary<string, string>();
    var tags = tags_blob.Split(',');
    foreach (string tag in tags) {
      string[] things = tag.Split('=');
      // "a=1,b" becomes {a:"1", b:""}; text after a second '=' is dropped, and a repeated key
      // keeps its last value.
      if (things.Length == 1) {
        result[things[0]] = "";
      } else if(things.Length >= 1){
        result[things[0]] = things[1];
      }
    }

    return result;
  }

  public static Transform GetGameplayContainerTransform() {
    // Once destroyed, the cached transform compares equal to null, which sends the lookup back to
    // GameObject.Find.
    if (gameplay_gameobjects_t != null) {
      return gameplay_gameobjects_t;
    }

    GameObject container_go = GameObject.Find("gameplay_gameobjects");
    if (container_go == null) {
      container_go = new GameObject();
      container_go.name = "gameplay_gameobjects";
    }

    gameplay_gameobjects_t = container_go.transform;
    return gameplay_gameobjects_t;
  }
}
