/*
 * Runs background music as a crossfade between two AudioSources, and plays sound effects and
 * vocals through source pools on two persistent helper GameObjects. RequestBGM and RequestBGMClip
 * only record a desired clip. The AudioTransitionLoop coroutine started in Awake sees that the
 * desired clip differs from the active one, fades the idle source in while the active one fades
 * out, and then swaps their roles. The coroutines change only the desired volume fields.
 * LateUpdate multiplies those by the settings-panel factors each frame to set the real volumes,
 * and ducks the music while a vocal plays. Awake must run before any static request, because every
 * request goes through instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ArborAudioManager2 : MonoBehaviour {

    private static ArborAudioManager2 instance;

    /// <summary>
    /// Loaded from Resources on first use by GetEmptyAudioClip.
    /// </summary>
    private static AudioClip empty_audio_clip = null;
    /// <summary>
    /// Fade levels on a 0 to 1 scale, before the master and music factors are applied. The
    /// coroutines write them and DetermineSourceVolumes reads them.
    /// </summary>
    private static float desired_bgm_non_active_volume = 0.0f;
    private static float desired_bgm_active_volume = 1.0f;

    private float desired_transition_time = 3.0f;
    private bool desired_loop = true;

    private AudioSource bgm_source_1;
    private AudioSource bgm_source_2;
    /// <summary>
    /// These two slots point at bgm_source_1 and bgm_source_2 and trade places after each completed
    /// crossfade.
    /// </summary>
    private AudioSource bgm_active_source;
    private AudioSource bgm_non_active_source;

    /// <summary>
    /// Seconds left during which the music is capped at 40 percent. RequestVocal sets it to the
    /// clip length and each LateUpdate counts it down.
    /// </summary>
    private float suppress_timer_sec = 0.0f;

    /// <summary>
    /// The clip the loop should be playing. It is compared by reference with the active source's
    /// clip, and any difference starts a crossfade.
    /// </summary>
    private AudioClip desired_new_bg_clip;

    /// <summary>
    /// Stops the two fading coroutines from overlapping. Each one returns at once while this is
    /// set.
    /// </summary>
    private bool operation_in_progress = false;

    private static GameObject sfx_player = null;
    private static AudioSource[] sfx_sources = null;
    private static GameObject vocals_player = null;
    private static AudioSource[] vocals_sources = null;

    /// <summary>
    /// Looks the name up in db_aud first, then in db_misc_audio. An unknown name is ignored with no
    /// message.
    /// </summary>
    public static void RequestBGM(string clip_name, float transition_duration_sec=1.5f, bool should_loop=true){
        AudioClip res = null;

        if( ArborConfig.DBHasClip(clip_name, "db_aud") ){
            res = ArborConfig.DBClip(clip_name, "db_aud");
        }else if( ArborConfig.DBHasClip(clip_name, "db_misc_audio") ){
            res = ArborConfig.DBClip(clip_name, "db_misc_audio");
        }

        if( res == null ){
            return;
        }

        RequestBGMClip(res, transition_duration_sec, should_loop);      
    }

    /// <summary>
    /// Only stores the request, which the transition loop acts on at its next pass. A second call
    /// before then replaces the first. A call made during a crossfade is picked up after that
    /// crossfade ends. The loop flag is read when the transition starts, not when the request is
    /// made.
    /// </summary>
    public static void RequestBGMClip(AudioClip clip, float transition_duration_sec=1.5f, bool should_loop=true){
        instance.desired_transition_time = transition_duration_sec;
        instance.desired_new_bg_clip = clip;
        instance.desired_loop = should_loop;
    }

    /// <summary>
    /// Tries the given sheet first and falls back to db_misc_audio.
    /// </summary>
    public static void RequestSFX(string clip_name, string sheet_name="db_aud"){
        AudioClip res = null;

        if( ArborConfig.DBHasClip(clip_name, sheet_name) ){
            res = ArborConfig.DBClip(clip_name, sheet_name);
        }else if( ArborConfig.DBHasClip(clip_name, "db_misc_audio") ){
            res = ArborConfig.DBClip(clip_name, "db_misc_audio");
        }

        if( res == null ){
            return;
        }

        ArborAudioManager2.RequestSFX(res);
    }

    /// <summary>
    /// Plays on a free or newly added source without setting its volume. DetermineSourceVolumes
    /// sets the volume on the next LateUpdate. Returns the source, or null for a null clip.
    /// </summary>
    public static AudioSource RequestSFX(AudioClip clip){

        if( clip == null ){
            ArborDebug.LogError("[ArborLuaManager.AudioSourceLuaProxy.RequestSFX] Attempted to play null audioclip."); 
            return null;
        }

        AudioSource source = GetAvailableSFXSource();
        float len = clip.length;

        source.clip = clip;
        source.Play();
        return source;
    }

    public static void RequestVocal(string clip_name, string sheet_name="db_aud"){
        AudioClip res = null;

        if( ArborConfig.DBHasClip(clip_name, sheet_name) ){
            res = ArborConfig.DBClip(clip_name, sheet_name);
        }else if( ArborConfig.DBHasClip(clip_name, "db_misc_audio") ){
            res = ArborConfig.DBClip(clip_name, "db_misc_audio");
        }

        if( res == null ){
            return;
        }

        ArborAudioManager2.RequestVocal(res);
    }

    public static AudioSource RequestVocal(AudioClip clip){

        if( clip == null ){
            ArborDebug.LogError("[ArborLuaManager.AudioSourceLuaProxy.PlayClip] Attempted to play null audioclip."); 
            return null;
        }

        AudioSource source = GetAvailableVocalsSource();
        float len = clip.length;
        // Music is ducked only when the vocals factor is above 0.1, so muted or nearly silent
        // vocals leave the music alone. Each new vocal resets the timer to its own length instead
        // of adding to it.
        float vocals_factor = AudioSettingsPanel.GetVocalsVolumeFactor();

        if(vocals_factor > 0.1f){ //guard from mutes or very low audios
            instance.suppress_timer_sec = len;
        }

        source.clip = clip;
        source.Play();
        return source;
    }

    public static AudioClip GetEmptyAudioClip(){
        if( empty_audio_clip == null )
            empty_audio_clip = Resources.Load<AudioClip>("empty_audio_clip");
        return empty_audio_clip;
    }

    public static float GetProgress(){
        //given the currently playing song, return the percentage done
        //if no song is playing, return 0.0f
        if( instance.bgm_active_source.clip == null || !instance.bgm_active_source.isPlaying )
            return 0.0f;

        // timeSamples divided by total samples gives a fraction from 0 to 1. For example, 441000
        // of 1323000 samples gives about 0.33.
        return (float)(instance.bgm_active_source.timeSamples) / (float)(instance.bgm_active_source.clip.samples);
    }

    public static float GetBeatProgress(float speed_factor=1.0f, float beat_offset=0.0f){
        //given the currently playing song, return the progress within the current beat
        //90 BPM is assumed

        if( instance.bgm_active_source.clip == null || !instance.bgm_active_source.isPlaying )
            return 0.0f;

        float BPM = 90.0f;

        float bgm_length = instance.bgm_active_source.clip.length;
        // speed_factor scales the fraction before it is turned into beats, so a factor of 2 makes
        // the result cycle twice per beat.
        float progress = GetProgress() * speed_factor;
        // num_beats counts the beats in the whole clip at 90 BPM, so a 120 second clip gives 180
        // beats. At progress 0.5 that is beat 90.0, so the result is just beat_offset wrapped by
        // the modulo. A negative offset can give a negative result, because C# % keeps the sign of
        // the left operand.
        float num_beats = bgm_length / 60.0f * BPM;
        return (progress * num_beats + beat_offset) % 1.0f;
    }

    private void Awake(){
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;  

        ArborGameObject.DontDestroyOnLoad(this.gameObject);

        // Needs at least two AudioSource components on this GameObject. The first two become the
        // music pair, both looping and silent until a crossfade raises one of them.
        AudioSource[] audio_sources = GetComponents<AudioSource>();
        bgm_source_1 = audio_sources[0];
        bgm_source_2 = audio_sources[1];
        bgm_source_1.loop = true;
        bgm_source_2.loop = true;

        bgm_source_1.volume = 0.0f;
        bgm_source_2.volume = 0.0f;

        bgm_active_source = bgm_source_1;
        bgm_non_active_source = bgm_source_2;

        // This loop lives as long as the component and is the only place that starts crossfades or
        // volume restores.
        StartCoroutine(AudioTransitionLoop());
    }

    /// <summary>
    /// Runs after every Update and after coroutines resume, so level changes made this frame are
    /// applied in the same frame.
    /// </summary>
    void LateUpdate(){
        DetermineSourceVolumes();
    }

    private void DetermineSourceVolumes(){
        //using the global volume multipliers, and the instantaneous volumes (as influended by transitions).
        //compute final volumes to apply to the actual audiosources
        float master_global = AudioSettingsPanel.GetMasterVolumeFactor();   
        float bgm_global = AudioSettingsPanel.GetBGMVolumeFactor();
        

        // While a vocal is ducking the music, the active music is capped at 0.4 of its full level.
        // For example, desired 1.0, music 0.8 and master 0.5 give min(0.4, 0.16) = 0.16.
        if(suppress_timer_sec > 0f){
            suppress_timer_sec -= Time.deltaTime;
            bgm_active_source.volume = Mathf.Min(desired_bgm_active_volume*bgm_global*master_global, 0.4f*bgm_global*master_global);
        }else{
            bgm_active_source.volume = Mathf.Min(desired_bgm_active_volume*bgm_global*master_global, 1.0f*bgm_global*master_global);
        }
        // The idle source is not ducked; it just follows its own fade level.
        bgm_non_active_source.volume = desired_bgm_non_active_volume*bgm_global*master_global;


        //set sfx volumes as needed
        float sfx_global = AudioSettingsPanel.GetSFXVolumeFactor();
        // The pools are read again every frame, so sources added since the last frame also get
        // their volume. The refresh also creates the helper object if it is missing.
        RefreshSFXSources();
        foreach(var source in sfx_sources){
            source.volume = sfx_global * master_global;
        }


        //set vocal volumes as needed
        float vocal_global = AudioSettingsPanel.GetVocalsVolumeFactor();
        RefreshVocalsSources();
        foreach(var source in vocals_sources){
            source.volume = vocal_global * master_global;
        }
    }



    private IEnumerator AudioTransitionLoop(){
        while(true){
            //event handling
            if( bgm_active_source.clip != desired_new_bg_clip ){
                //new song detected!
                //transition or immediate switch

                yield return StartCoroutine( PerformTransitionToClip(desired_new_bg_clip, desired_transition_time) );
            }

            // If the active level is below full, it is raised back over three seconds before the
            // loop checks for a new clip again.
            if( desired_bgm_active_volume < 1.0f ){
                yield return StartCoroutine( ElevateActiveAudioSourceVolume() );
            }            

            yield return null;
        }
    }



    private IEnumerator PerformTransitionToClip(AudioClip new_clip, float duration_sec){
        //perform a linear transition from active source to new source




        if( operation_in_progress )
            yield break; //return if already doing a transition
        operation_in_progress = true;



        // Starts from the current active level, so a fade that begins below full does not jump up
        // first.
        float initial_active_audio_source_volume = desired_bgm_active_volume;

        //initialize the new audio source
        bgm_non_active_source.Stop();
        bgm_non_active_source.clip = new_clip;
        bgm_non_active_source.loop = desired_loop;
        bgm_non_active_source.Play();


        //transition the sources
        float initial_time = Time.time;
        // progress goes from 0 to 1 over duration_sec of scaled time. With 1.5 seconds, 0.75
        // seconds in gives 0.5, so the new source is at half level and the old one at half its
        // starting level. A zero duration gives NaN at the first check, which skips the loop.
        float progress = (Time.time - initial_time)/duration_sec;
        while(progress < 1.0f){
            progress = (Time.time - initial_time)/duration_sec;
            
            desired_bgm_non_active_volume = Mathf.Lerp(0.0f, 1.0f, progress);
            desired_bgm_active_volume = Mathf.Lerp(initial_active_audio_source_volume, 0.0f, progress);

            yield return null;
        }
        // These end values also cover the zero-duration case, where the loop never runs.
        desired_bgm_active_volume = 0.0f;
        desired_bgm_non_active_volume = 1.0f;
        // One more frame lets LateUpdate apply the final levels before the roles swap.
        yield return null;
        


        //swap the sources
        AudioSource temp = bgm_active_source;
        bgm_active_source = bgm_non_active_source;
        bgm_non_active_source = temp;

        float temp_source_volume = desired_bgm_active_volume;
        desired_bgm_active_volume = desired_bgm_non_active_volume;
        desired_bgm_non_active_volume = temp_source_volume;
        

        operation_in_progress = false;
    }

    private IEnumerator ElevateActiveAudioSourceVolume(){
        //perform a longer transition, so the user can notice the song has lowered in volume

        if( operation_in_progress )
            yield break; //return if already doing a transition
        operation_in_progress = true;




        // Raises the active level linearly to 1 over a fixed three seconds. Starting from 0.4, it
        // reaches 0.7 at 1.5 seconds.
        float duration_sec = 3.0f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time)/duration_sec;
        float initial_volume = desired_bgm_active_volume;

        while(progress < 1.0f){
            progress = (Time.time - initial_time)/duration_sec;
            
            desired_bgm_active_volume = Mathf.Lerp(initial_volume, 1.0f, progress);

            yield return null;
        }
        desired_bgm_active_volume = 1.0f;

        

        operation_in_progress = false;
    }

    /// <summary>
    /// Looks for an existing helper by name first, so one left from an earlier run is reused.
    /// Otherwise it creates a helper and keeps it across scene loads.
    /// </summary>
    private static GameObject InitSFXPlayerGameobject(){
        if( sfx_player != null )
            return sfx_player;

        sfx_player = GameObject.Find("_ArborSFXPlayer");

        if( sfx_player == null ){
            sfx_player = new GameObject();
            sfx_player.name = "_ArborSFXPlayer";
            ArborGameObject.DontDestroyOnLoad(sfx_player);
        }

        return sfx_player;
    }

    /// <summary>
    /// Replaces the cached array with the components present now, which picks up any sources added
    /// since the last call.
    /// </summary>
    private static void RefreshSFXSources(){
        if( sfx_player == null )
            InitSFXPlayerGameobject();

        sfx_sources = sfx_player.GetComponents<AudioSource>();
    }

    private static GameObject InitVocalsPlayerGameobject(){
        if( vocals_player != null )
            return vocals_player;

        vocals_player = GameObject.Find("_ArborVocalsPlayer");

        if( vocals_player == null ){
            vocals_player = new GameObject();
            vocals_player.name = "_ArborVocalsPlayer";
            ArborGameObject.DontDestroyOnLoad(vocals_player);
        }

        return vocals_player;
    }

    /// <summary>
    /// Unlike the SFX version, this tests the cached array, so the helper lookup runs only until an
    /// array has been read once.
    /// </summary>
    private static void RefreshVocalsSources(){
        if( vocals_sources == null )
            InitVocalsPlayerGameobject();

        vocals_sources = vocals_player.GetComponents<AudioSource>();
    }

    /// <summary>
    /// Reuses the first source that is not playing. When all are busy, or none exist yet, it adds a
    /// new non-looping source that skips effects and reverb zones.
    /// </summary>
    private static AudioSource GetAvailableSFXSource(){
        ArborAudioManager2.InitSFXPlayerGameobject();

        AudioSource res = null;
        ArborAudioManager2.RefreshSFXSources();
        foreach(var source in sfx_sources){
            if(!source.isPlaying){
                res = source;
                break;
            }
        }

        if(res == null){ //grow if needed
            res = sfx_player.AddComponent<AudioSource>();
            res.bypassEffects = true;
            res.bypassListenerEffects = true;
            res.bypassReverbZones = true;
            res.loop = false;
        }

        return res;
    }

    /// <summary>
    /// Same pooling as the SFX pool, but on the vocals helper object.
    /// </summary>
    private static AudioSource GetAvailableVocalsSource(){
        ArborAudioManager2.InitVocalsPlayerGameobject();

        AudioSource res = null;
        ArborAudioManager2.RefreshVocalsSources();
        foreach(var source in vocals_sources){
            if(!source.isPlaying){
                res = source;
                break;
            }
        }

        if(res == null){ //grow if needed
            res = vocals_player.AddComponent<AudioSource>();
            res.bypassEffects = true;
            res.bypassListenerEffects = true;
            res.bypassReverbZones = true;
            res.loop = false;
        }

        return res;
    }
}
