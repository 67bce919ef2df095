/*
 * Shows one tile-art sprite on a child mesh and records the tile's rounded x,z position in a
 * static grid that IsTileArted queries. SetData picks the sprite id, and Start prepares the
 * renderer, the collider and a config-refresh subscription. The refresh callback reloads the
 * sprite and applies the texture and UVs through _Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HasTileArt : MonoBehaviour
{
    public string tile_art_id = "";
    private string second_tile_art_id = "";

    private MaterialPropertyBlock mpb;
    private Sprite s1;
    private MeshRenderer mr;


    private LayerMask player_layer;

    private Vector2 delta;

    private bool player_visible = false;
    private HasData player_data;

    /// <summary>
    /// Shared by all tiles: cell (x,z) is filled while a tile at that rounded position is enabled.
    /// </summary>
    static private ArborGrid<HasTileArt> _art_tiles = new ArborGrid<HasTileArt>();

    public static bool IsTileArted(int x, int z)
    {
        return _art_tiles.CellNotEmpty(x, z);
    }

    public void SetData(string args)
    {
        // Only the text before the first '?' is used as the id; with no '?', the whole string is
        // used.
        var split = args.Split(new char[] { '?' });
        this.tile_art_id = split[0].Trim();
        this.s1 = TileArt.GetTile(this.tile_art_id);
    }

    private void Start()
    {
        this.mr = this.transform.FindDescendentWithName("object").GetComponent<MeshRenderer>();
        if(this.mr == null)
        {
            this.mr = this.gameObject.AddComponent<MeshRenderer>();
        }
        var col = GetComponent<BoxCollider>();
        if(col == null)
        {
            col = this.gameObject.AddComponent<BoxCollider>();
        }
        // The collider's center is shifted 0.25 down from the object's origin.
        col.center = Vector3.down * 0.25f;
        this.mpb = new MaterialPropertyBlock();
        // _Start is reached only through this callback, so the sprite and UVs are applied when
        // ArborConfig reports a refresh, not here.
        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
        
    }

    private void _OnConfigRefreshed()
    {
        this.s1 = TileArt.GetTile(this.tile_art_id);
        _Start();
    }

    private void _Start()
    {
        if (this.tile_art_id == null || this.tile_art_id == "")
        {
            // Destroys only this component and leaves the GameObject in place.
            Destroy(this);
            return;
        }

        if (this.s1 != null)
        {
            // Appearance
            mr.receiveShadows = true;
            mr.GetPropertyBlock(this.mpb);
            // A property block sets the texture for this renderer without changing the shared
            // material.
            mpb.SetTexture("_MainTex", this.s1.texture);
            mr.SetPropertyBlock(this.mpb);
            mr.enabled = true;

            // Reading MeshFilter.mesh gives this renderer its own mesh instance, so the UV edits
            // below affect only this tile.
            Mesh mesh = mr.GetComponent<MeshFilter>().mesh;
            var vert = mesh.vertices;

            Vector2[] uv = new Vector2[mesh.vertices.Length];

            // Converts the sprite rect to 0–1 atlas coordinates; for example, rect x 64 and width
            // 32 on a 256-wide texture give left 0.25 and right 0.375.
            var left = s1.textureRect.x / s1.texture.width;
            var right = (s1.textureRect.x + s1.textureRect.width) / s1.texture.width;
            var bottom = s1.textureRect.y / s1.texture.height;
            var top = (s1.textureRect.y + s1.textureRect.height) / s1.texture.height;

            // The indices assume a 24-vertex mesh. These four are pulled 0.0005 inward so samples
            // stay inside the sprite's rect; indices 12–15 are not set and keep (0,0).
            uv[4] = new Vector2(right - 0.0005f, bottom + 0.0005f);
            uv[5] = new Vector2(left + 0.0005f, bottom + 0.0005f);
            uv[8] = new Vector2(right - 0.0005f, top - 0.0005f);
            uv[9] = new Vector2(left + 0.0005f, top - 0.0005f);
            uv[6] = new Vector2(right, bottom);
            uv[7] = new Vector2(left, bottom);
            uv[10] = new Vector2(right, top);
            uv[11] = new Vector2(left, top);

            uv[23] = new Vector2(right, bottom);
            uv[20] = new Vector2(left, bottom);
            uv[22] = new Vector2(right, top);
            uv[21] = new Vector2(left, top);

            uv[19] = new Vector2(right, bottom);
            uv[16] = new Vector2(left, bottom);
            uv[18] = new Vector2(right, top);
            uv[17] = new Vector2(left, top);

            uv[1] = new Vector2(right, bottom);
            uv[0] = new Vector2(left, bottom);
            uv[3] = new Vector2(right, top);
            uv[2] = new Vector2(left, top);

            mesh.uv = uv;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
        }
    }

    public void OnDestroy()
    {
        // Drops the refresh subscription so the config no longer calls back into a destroyed tile.
        ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        // The cell is the rounded position, so (3.6, 0, -1.2) maps to (4, -1). The tile must not
        // move while enabled, or OnDisable will clear a different cell.
        _art_tiles.SetCell
        (
            this,
            Mathf.RoundToInt(this.transform.position.x),
            Mathf.RoundToInt(this.transform.position.z)
        );
    }

    private void OnDisable()
    {
        _art_tiles.RemoveCell
        (
            Mathf.RoundToInt(this.transform.position.x),
            Mathf.RoundToInt(this.transform.position.z)
        );
    }
}
