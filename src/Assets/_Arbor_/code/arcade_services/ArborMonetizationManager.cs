/*
 * Keeps one manager across scene loads: in Start a later copy destroys its own GameObject, and the
 * first is kept alive.
 */
using UnityEngine;

public class ArborMonetizationManager : MonoBehaviour
{
    public string gameId = "YOUR_GAME_ID";
    public bool testMode = true;

    static ArborMonetizationManager _instance;

    void Start()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(_instance);
    }
}
