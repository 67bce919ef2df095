/*
 * Gives Lua ways to play clips looked up by id in a config sheet (default "db_aud"), to run one
 * looping background music track, and to fetch clips. Background music plays on a single
 * persistent object that is found by name and created on first use. One-shot clips and vocals both
 * go to ArborAudioManager2.RequestVocal.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class AudioSourceLuaProxy
{
    public static AudioSource PlayClip(string clip_id, string sheet_name = "db_aud")
    {
        return PlayClip(ArborConfig.DBClip(clip_id, sheet_name));
    }

    public static AudioSource PlayBGClip(string clip_name, string sheet_name = "db_aud", bool force_restart = false)
    {
        return PlayBGClip(ArborConfig.DBClip(clip_name, sheet_name), force_restart);
    }

    public static AudioSource PlayBGClip(AudioClip clip, bool force_restart = false)
    {
        // Any object with this name is reused. A newly created one survives scene loads, loops,
        // and bypasses effects, listener effects and reverb zones.
        GameObject g = GameObject.Find("_ArborBGMusicPlayer");

        if(g == null)
        {
            g = new GameObject();
            g.name = "_ArborBGMusicPlayer";
            GameObject.DontDestroyOnLoad(g);
            AudioSource source = g.AddComponent<AudioSource>();
            
            source.loop = true;

            source.bypassEffects = true;
            source.bypassListenerEffects = true;
            source.bypassReverbZones = true;
        }

        // Asking for the clip already assigned does nothing unless force_restart is set; a
        // different clip is swapped in and played.
        if(g.GetComponent<AudioSource>().clip != clip || force_restart)
        {
            g.GetComponent<AudioSource>().clip = clip;
            g.GetComponent<AudioSource>().Play();
        }

        return g.GetComponent<AudioSource>();
    }

    public static void StopBGClip()
    {
        // Stopping does nothing when the player object or its AudioSource does not exist.
        GameObject g = GameObject.Find("_ArborBGMusicPlayer");
        if(g == null)
        {
            return;
        }

        if(g.GetComponent<AudioSource>() == null)
        {
            return;
        }
        
        g.GetComponent<AudioSource>().Stop();
    }
    
    public static AudioSource PlayVocal(string vocal_clip_id, string sheet_name = "db_aud")
    {
        AudioClip clip = ArborConfig.DBClip(vocal_clip_id, sheet_name);
        UnityEngine.Debug.Log("Audio issue : [" + vocal_clip_id + "] sheet name [" + sheet_name + "]");
        return PlayVocal(clip);
    }

    public static AudioSource PlayClip(AudioClip clip)
    {
        return ArborAudioManager2.RequestVocal(clip);
    }

    public static AudioSource PlayVocal(AudioClip clip)
    {
        return ArborAudioManager2.RequestVocal(clip);
    }

    public static AudioClip GetClip(string clip_name, string sheet_name)
    {
        return ArborConfig.DBClip(clip_name, sheet_name);
    }
}
