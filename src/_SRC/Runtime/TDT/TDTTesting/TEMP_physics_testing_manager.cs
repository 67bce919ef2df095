/*
 * Persists across scene loads. Every frame it logs whether physics simulates automatically and
 * reads whether the P key is held.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class TEMP_physics_testing_manager : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
	
	// Update is called once per frame
	void Update()
	{
        ArborDebug.Log(Physics.autoSimulation);
        bool key_down_down = Keyboard.current[Key.P].isPressed;
    }
}
