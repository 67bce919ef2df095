/*
 * Builds one flat, scrolling background layer from the configuration data for the id given to
 * SetData. Start only registers a callback, so a layer is built each time ArborConfig refreshes,
 * and OnDestroy removes that callback. Building parses the numeric settings, fetches the sprite,
 * and creates a quad under this object's parent. It then maps the quad's UVs to the sprite's
 * region and adds parallax, texture-sliding and sorting components.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class IsBackgroundSpawn : MonoBehaviour
{
    private SpriteRenderer sr;
    private string background_id="";

    private GameObject background;

    public void SetData(string args)
    {
        this.background_id = args;
    }

    private void Start()
    {
        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    private void _OnConfigRefreshed()
    {
        _InitTitleLayers(this.background_id);
        _Start();
    }

    private void _Start()
    {
    }

    public void OnDestroy()
    {
        ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    private void _InitTitleLayers(string background_id)
    {
        var layers = new List<Sprite>();

        // Parallax
        float pf = 0;
        // A missing or unparsable value leaves pf at 0, so no parallax.
        float.TryParse(GameplayBackground.GetBackgroundDatum(background_id, "parallax_factor"), NumberStyles.Any, CultureInfo.InvariantCulture, out pf);
        // Scale
        float sf = 1;
        // TryParse sets sf to 0 on failure, so sf is reset to 1 to keep the quad from collapsing
        // to zero size.
        if (!float.TryParse(GameplayBackground.GetBackgroundDatum(background_id, "scale_factor"), NumberStyles.Any, CultureInfo.InvariantCulture, out sf))
            sf = 1;
        // Texture Movement
        float tmx = 0;
        float.TryParse(GameplayBackground.GetBackgroundDatum(background_id, "tex_movement_x"), NumberStyles.Any, CultureInfo.InvariantCulture, out tmx);
        float tmy = 0;
        float.TryParse(GameplayBackground.GetBackgroundDatum(background_id, "tex_movement_y"), NumberStyles.Any, CultureInfo.InvariantCulture, out tmy);
        // Layer Order
        float lo = 1;
        float.TryParse(GameplayBackground.GetBackgroundDatum(background_id, "layer_order"), NumberStyles.Any, CultureInfo.InvariantCulture, out lo);

        // Sprite Selection
        Sprite layer = ArborConfig.GetSprite(GameplayBackground.GetBackgroundDatum(background_id, "image_url"), "gameplay_backgrounds");
        // Without a sprite, the spawner destroys itself instead of building an empty layer.
        if (layer == null)
        {
            ArborDebug.LogError("[IsBackgroundSpawn] Failed to spawn gameplay background [" + background_id + "]");
            Destroy(this.gameObject);
            return;
        }

        background = GameObject.CreatePrimitive(PrimitiveType.Quad);
        background.name = "gameplay_background_layer";

        // Rotating 90 degrees about x lays the quad flat in the x-z plane, facing up.
        background.transform.Rotate(new Vector3(90.0f, 0, 0));
        // Pixels divided by 100 give world units; for example, a 512x256 rect with sf 2 gives a
        // 10.24x5.12 quad.
        background.transform.localScale = new Vector3(layer.textureRect.width / 100.0f, layer.textureRect.height / 100.0f) * sf;
        // Height grows by 0.001 per layer_order step, so order 3 sits at 0.253, just above lower
        // orders.
        background.transform.position = new Vector3(this.transform.position.x, 0.25f + lo * 0.001f, this.transform.position.z);
        background.transform.SetParent(this.transform.parent);

        var bounds = background.GetComponent<Renderer>().bounds.extents;

        // The bounds are read after scaling and rotating; shifting by the half-extents puts this
        // object's position at the quad's corner instead of its center.
        background.transform.position += new Vector3(bounds.x, 0, bounds.z);

        var parallax_bg = background.AddComponent<ParallaxGameobject>();
        parallax_bg.factor = pf;

        Material bgMat = Resources.Load<Material>("ArborBGLayer");
        background.GetComponent<Renderer>().material = bgMat;

        // These are the sprite's edges within its texture in 0–1 units; for example, x 256 and
        // width 256 in a 1024-wide texture give left 0.25 and right 0.5.
        float left = layer.textureRect.x / layer.texture.width;
        float right = (layer.textureRect.x + layer.textureRect.width) / layer.texture.width;
        float bottom = layer.textureRect.y / layer.texture.height;
        float top = (layer.textureRect.y + layer.textureRect.height) / layer.texture.height;

        var mesh = background.GetComponent<MeshFilter>().mesh;

        // mesh.uv returns a copy, so the edited array must be assigned back.
        var uv = mesh.uv;
        uv[0] = new Vector2(left, bottom);
        uv[1] = new Vector2(right, bottom);
        uv[2] = new Vector2(left, top);
        uv[3] = new Vector2(right, top);
        mesh.uv = uv;

        // Repeat wrapping lets the texture keep scrolling past its edges.
        layer.texture.wrapMode = TextureWrapMode.Repeat;
        background.GetComponent<Renderer>().material.mainTexture = layer.texture;

        SlideTextureMaterialConstantVelocity comp = background.AddComponent<SlideTextureMaterialConstantVelocity>();
        comp.movement_x = tmx;
        comp.movement_y = tmy;
        // The slider receives the sprite region's UV origin and size.
        comp.subtexture_uv_rect = new Vector4(left, bottom, (right - left), (top - bottom));

        // The sorting order is layer_order truncated to an int.
        background.AddComponent<SetSortingOrder>().Launch((int)lo);
    }

    private System.Collections.IEnumerator _DelayedAppearance(Renderer r, Transform t, float scale_x, float scale_y, string tag_list)
    {
        yield return new WaitForEndOfFrame();
        t.localScale = new Vector3(scale_x * 1.0f, scale_y * 1.0f, 1.0f);
        r.enabled = true;
        t.GetComponent<SlideTextureMaterialConstantVelocity>().SetTags(tag_list);
    }
}
