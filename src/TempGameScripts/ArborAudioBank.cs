/*
 * Keeps one persistent instance that maps names to clips set in the inspector, with case ignored,
 * and plays them through a pool of AudioSource components on its own GameObject. Awake fills the
 * static lookup from the list. GetClip resolves a name. PlayClip reuses any pooled source that is
 * not playing, or adds a new one. Playing needs a live instance, because new sources are added to
 * its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArborAudioClip{
    public string name;
    public AudioClip clip;
}

public class ArborAudioBank : MonoBehaviour
{
    public List<ArborAudioClip> clips = new List<ArborAudioClip>();

    private static ArborAudioBank instance;

    private static List<AudioSource> _sources = new List<AudioSource>();
    private static Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

    public void Awake()
    {
        if (instance != null && instance != this) {

            Destroy(this.gameObject);
            return;
        }
        instance = this;

        DontDestroyOnLoad(instance);

        instance = this;

        foreach(var clip in clips)
        {
            // Keys are lowercased, so entries that differ only in case collapse into one and the
            // later entry in the list wins.
            _clips[clip.name.ToLowerInvariant()] = clip.clip;
        }
    }

    public static AudioClip GetClip(string name)
    {
        string lower_name = name.ToLowerInvariant();

        if (_clips.ContainsKey(lower_name))
        {
            return _clips[lower_name];
        }

        ArborDebug.LogError("Specified a non-existent Audio Clip.");
        return null;
    }

    public static void PlayClip(string name, float volume = 1f)
    {
        AudioClip clip = GetClip(name);

        if (clip == null)
            return;

        PlayClip(clip, volume);
    }

    public static void PlayClip(AudioClip clip, float volume = 1f)
    {
        AudioSource source = GetAvailableSource();

        source.clip = clip;
        source.volume = volume;
        source.Play();
    }

    private static AudioSource GetAvailableSource()
    {
        // Sources are reused in list order. The pool only grows, since nothing here removes a
        // source.
        foreach(var source in _sources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }

        // When every pooled source is busy, a new one is added to the instance's GameObject. This
        // needs Awake to have run, otherwise instance is null.
        AudioSource new_source = instance.gameObject.AddComponent<AudioSource>();
        new_source.bypassEffects = true;
        new_source.bypassListenerEffects = true;
        new_source.bypassReverbZones = true;
        new_source.loop = false;
        _sources.Add(new_source);

        return new_source;
    }
}
