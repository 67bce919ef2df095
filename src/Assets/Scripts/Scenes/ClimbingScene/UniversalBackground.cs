/*
 * Keeps a single scrolling background quad: the first instance wins and later duplicates destroy
 * themselves. When ArborConfig refreshes, it sizes the quad to the sprite's aspect and maps the
 * mesh UVs to the sprite's rectangle in its texture. It then attaches a slider that scrolls the
 * texture within that rectangle. LateUpdate keeps the quad 50 units in front of the main camera's
 * parent, facing the same direction.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UniversalBackground : MonoBehaviour
{
    static UniversalBackground instance;

    Material mat;


    void Awake()
    {
        if(instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
        
        // Init unregisters itself at its end, so setup runs on the first refresh only.
        ArborConfig.RegisterOnRefreshedCallback(Init);
    }
    void Init()
    {
        Sprite s = ArborConfig.DBSprite("universal_background_png", "db_img");

        float ratio_xy = s.textureRect.width / s.textureRect.height;
        // Height fixed at 125, width follows the sprite; for example, a 1920×1080 sprite gives
        // ratio 1.777… and an x scale of about 222.2.
        transform.localScale = new Vector3(125f * ratio_xy, 125f, 1);

        // Normalized UV bounds of the sprite inside its texture; for example, x 256 and width 512
        // in a 1024-wide texture give 0.25 to 0.75.
        float ux0 = s.textureRect.x / s.texture.width;
        float ux1 = (s.textureRect.x + s.textureRect.width) / s.texture.width;
        float uy0 = s.textureRect.y / s.texture.height;
        float uy1 = (s.textureRect.y + s.textureRect.height) / s.texture.height;
        
        Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
        Vector2[] uvs = mesh.uv;
        // Writes corners as bottom-left, bottom-right, top-left, top-right, so the mesh needs at
        // least four vertices in that order.
        uvs[0] = new Vector2(ux0, uy0);
        uvs[1] = new Vector2(ux1, uy0);
        uvs[2] = new Vector2(ux0, uy1);
        uvs[3] = new Vector2(ux1, uy1);

        mesh.uv = uvs;

        s.texture.wrapMode = TextureWrapMode.Repeat;
        GetComponent<Renderer>().material.mainTexture = s.texture;

        float ratio_wh = Screen.width / (float)Screen.height; // 16:9 = 1.777776
        float mesh_ratio = 1.7777778f; // since we're in 2d width = 10, height = 5.625, ratio = 1.777778

        float width_ratio_diff = ratio_wh - mesh_ratio;
        float height_ratio_diff = (float)Screen.height / Screen.width - 1f / mesh_ratio;

        float greater_ratio_diff = Mathf.Max(width_ratio_diff, height_ratio_diff);

        SlideTextureMaterialConstantVelocity slider = gameObject.AddComponent<SlideTextureMaterialConstantVelocity>();
        slider.movement_x = 0.02f;
        slider.movement_y = 0.02f;
        
        // Packed as (x, y, width, height) in UV units, so the scroll wraps inside the sprite's own
        // region.
        slider.subtexture_uv_rect = new Vector4(ux0, uy0, ux1 - ux0, uy1 - uy0);

        Vector2 mesh_bounds = new Vector2(19.2f, 10.8f);

        ArborConfig.UnRegisterOnRefreshedCallback(Init);
    }
    void LateUpdate()
    {
        // Needs Camera.main and its parent every frame.
        transform.position = Camera.main.transform.parent.position + Camera.main.transform.parent.forward * 50f;
        transform.forward = Camera.main.transform.parent.forward;
    }
}
