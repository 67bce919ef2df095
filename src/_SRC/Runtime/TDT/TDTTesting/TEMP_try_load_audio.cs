/*
 * Holds a local file URL pointing to an audio file, next to empty Start and Update methods.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class TEMP_try_load_audio : MonoBehaviour
{
	private string path = "file://C:\\Users\\sampleuser\\AppData\\LocalLow\\Sample Studio\\btd\\config\\https___assets.example_audio_Pre_Battle_1C.mp3.ogg";

    private void Start()
    {
    }
    private void Update()
    {
    }
	
}
