/*
 * Keeps a single static reference to the player avatar so its position can be read from anywhere;
 * any extra instance destroys its own object in Awake. While enabled, it turns off vision
 * visualization on the same object, and turns it back on when disabled.
 */
using UnityEngine;

public class IsPlayerAvatar : MonoBehaviour
{
    private static IsPlayerAvatar instance;

    public static Vector2 last_known_position = Vector2.zero;
    public static Vector2 GetPlayerAvatarPosition()
    {
        // if the player avatar is deleted, just return the last known position
        if (instance == null) { return last_known_position; }

        // otherwise, update it and return it
        last_known_position = instance.transform.position;
        // Assigning the Vector3 to a Vector2 keeps x and y and drops z.
        return last_known_position;
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void OnEnable()
    {
        if (GetComponent<HasVision>() != null)
        {
            GetComponent<HasVision>().should_perform_visualization = false;
        }
    }

    private void OnDisable()
    {
        if (GetComponent<HasVision>() != null)
        {
            GetComponent<HasVision>().should_perform_visualization = true;
        }
    }
}
