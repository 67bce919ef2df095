/*
 * Keeps one persistent component that maps names to render textures from an inspector list,
 * recreating screen-sized entries at the current resolution on start and whenever screen size or
 * orientation changes; static accessors read and replace entries by name.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RenderTextureInfo{
    public string name;
    public RenderTexture rt = null;
    public bool fit_screen_resolution = false;
}

public class ArborRenderTextureManager : MonoBehaviour
{

    public List<RenderTextureInfo> rendertexture_bank = new List<RenderTextureInfo>();


    private static ArborRenderTextureManager instance;
    private Dictionary<string, RenderTexture> _rendertexture_bank = new Dictionary<string, RenderTexture>();

    private int previous_screen_width = 1920;
    private int previous_screen_height = 1080;
    private ScreenOrientation previous_orientation;

    void Start(){
        // A second manager destroys its whole game object, so only the first one started serves
        // lookups.
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;

        ArborGameObject.DontDestroyOnLoad(this.gameObject);

        previous_orientation = Screen.orientation;

        _InitializeRTs();
    }
    private void _InitializeRTs(){
        foreach(var render_texture in rendertexture_bank){
            // Only flagged entries are rebuilt; others keep their assigned texture.
            if(render_texture.fit_screen_resolution){
                if(render_texture.rt != null) render_texture.rt.Release();
                render_texture.rt = new RenderTexture(Screen.width, Screen.height, 0);
                render_texture.rt.Create();
            }

            // A duplicate name overwrites the earlier entry, and a rebuild overwrites any texture
            // stored by SetRT under that name.
            _rendertexture_bank[render_texture.name] = render_texture.rt;
        }
    }

    public static RenderTexture GetRT(string name){
        // The dictionary indexer throws KeyNotFoundException for an unknown name.
        return instance._rendertexture_bank[name];
    }
    public static void SetRT(string name, RenderTexture rt){
        instance._rendertexture_bank[name] = rt;
    }

    void Update(){
        if( Screen.orientation != previous_orientation || Screen.width != previous_screen_width || Screen.height != previous_screen_height){ 
            _InitializeRTs();

        }
        previous_screen_width = Screen.width;
        previous_screen_height = Screen.height;
        previous_orientation = Screen.orientation;
    }
}
