/*
 * Tracks which grid cells can hold a tower and which tower holds each cell, using two static
 * registries shared by every instance. Each tile registers itself in the placeable grid under its
 * rounded x/z position in Awake and OnEnable, and unregisters in OnDisable. Towers claim, query
 * and release cells through the static methods. An occupant that Unity has destroyed stays in the
 * dictionary but compares equal to null, so the query methods purge or overwrite such entries when
 * they next read them.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.UI;

public class IsPlaceable : ClickableBehavior {
    /// <summary>
    /// Maps each cell to its occupying tower; an entry may point at a destroyed tower until a query
    /// removes it.
    /// </summary>
    private static Dictionary<Vector2Int, IsTower> _placed_objects = new Dictionary<Vector2Int, IsTower>();
    private static ArborGrid<IsPlaceable> _placeable_tiles = new ArborGrid<IsPlaceable>();
    private Collider coll;
    private Transform visuals_t;
    private MeshRenderer mr;
    private bool hovered = false;
    private MaterialPropertyBlock mpb;

    private bool on_ground = true;

    public static bool IsPlaceableTile(Vector2Int pos) {
        return _placeable_tiles.CellNotEmpty(pos.x, pos.y);
    }

    public static HashSet<Vector2Int> GetPlaceableTiles() {
        HashSet<Vector2Int> result = new HashSet<Vector2Int>();
        foreach (IsPlaceable tile in _placeable_tiles.GetItemsInGrid()) {
            result.Add(tile.GetCellPos());
        }

        return result;
    }

    public static HashSet<Vector2Int> GetUnfilledPlaceableTiles() {
        HashSet<Vector2Int> placeable_tiles = GetPlaceableTiles();

        // Filter out placed_objects that were Destroyed().
        List<Vector2Int> to_remove = new List<Vector2Int>();
        foreach (Vector2Int location in _placed_objects.Keys) {
            // Destroyed entries are collected first and removed after the loop, because removing
            // keys while enumerating the dictionary throws. Occupied cells that are not placeable
            // tiles are ignored, since removing them from the set does nothing.
            if (_placed_objects[location] == null) {
                to_remove.Add(location);
            } else {
                placeable_tiles.Remove(location);
            }
        }
        foreach (Vector2Int location in to_remove) {
            _placed_objects.Remove(location);
        }

        return placeable_tiles;
    }

    public static IsTower RemoveObjectAtLocation(Vector2Int pos) {
        IsTower obj = null;
        if (_placed_objects.ContainsKey(pos)) {
            obj = _placed_objects[pos];
            _placed_objects.Remove(pos);
        }
        return obj;
    }

    public static bool IsLocationUnfilled(Vector2Int location) {
        if (_placed_objects.ContainsKey(location) && _placed_objects[location] == null) {
            _placed_objects.Remove(location);
        }

        return !_placed_objects.ContainsKey(location);
    }

    public static bool TryClaimLocation(Vector2Int location, IsTower claimer) {
        // A cell whose occupant was destroyed counts as free and is overwritten; a live occupant
        // makes the claim fail with nothing changed.
        if (!_placed_objects.ContainsKey(location) || _placed_objects[location] == null) {
            _placed_objects[location] = claimer;
            return true;
        }
        return false;
    }

    private Vector2Int GetCellPos() {
	    // World x and z are rounded to the nearest integer, so a tile at (3.4, y, -1.6) sits in
	    // cell (3, -2).
	    return new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z));
    }

    private void Awake() {
        coll = GetComponent<BoxCollider>();
        if (coll == null) {
            coll = transform.FindDescendentWithName("object").gameObject.AddComponent<BoxCollider>();
        }
        coll.isTrigger = true;

        Vector2Int cell_pos = GetCellPos();
        _placeable_tiles.SetCell(this, cell_pos.x, cell_pos.y);
        gameObject.layer = LayerMask.NameToLayer("placeable_spot");

        visuals_t = transform.Find("visuals");
        mr = visuals_t.Find("object").GetComponent<MeshRenderer>();
	mr.receiveShadows = false;
	mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        mpb = new MaterialPropertyBlock();
        mr.GetPropertyBlock(mpb);
        Color orig_color = mpb.GetColor("_Color");
        // Adds 0.3 to the red channel of the renderer's current _Color through a property block,
        // which tints only this renderer and leaves the shared material alone.
        mpb.SetColor("_Color", orig_color + new Color(0.3f, 0f, 0f, 0f));
        mr.SetPropertyBlock(mpb);

        // Snaps the tile to height 0.5 after it has registered; the cell key ignores y, so this
        // does not move it to another cell.
        transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
    }

    private void Update() {
        Animate();
    }


    private void Animate() {
        if (!on_ground || hovered) {
            float orig_y_scale = visuals_t.localScale.x;
        }
    }

    private void OnEnable() {
        Vector2Int cell_pos = GetCellPos();
        _placeable_tiles.SetCell(this, cell_pos.x, cell_pos.y);
    }

    private void OnDisable() {
        Vector2Int cell_pos = GetCellPos();
        _placeable_tiles.RemoveCell(cell_pos.x, cell_pos.y);
    }


    public override void OnClickUp() {
    }

    public override void OnClickDown() {
    }

    public override void OnHoverIn() {
        hovered = true;
    }

    public override void OnHoverOut() {
        hovered = false;
    }
}
