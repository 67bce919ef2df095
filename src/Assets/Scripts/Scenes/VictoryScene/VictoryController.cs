/*
 * Waits duration seconds after Start, then requests a fade to stage_select, repeating the request
 * every frame until the scene changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class VictoryController : MonoBehaviour
{
    float starting_time;

    [SerializeField] float duration = 3;

    void Start()
    {
        starting_time = Time.time;
    }
    void Update()
    {
        if(Time.time >= starting_time + duration)
        {
            SceneTransitionManager.RequestSceneTransitionFade("stage_select");
        }
    }
}
