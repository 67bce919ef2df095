/*
 * Grows a child named "visuals" while the inherited is_hovered flag is set and eases it back to
 * normal size otherwise. Start picks that child as the target, or this object's own transform if
 * none is found, and Update scales it every frame. A trigger BoxCollider can also be fitted to a
 * "character" sprite under the target.
 */
using UnityEngine;

/// <summary>
/// <c>HasDataViewer</c> is a C# only class, that provides some simple grow UI animations for compatible "prefab" objects.
/// </summary>
public class HasDataViewer : ClickableBehavior {

    Transform target;
    BoxCollider coll;
    Transform char_t;
    SpriteRenderer sr;

    // Use this for initialization
    void Start() {
        this.target = ArborExtensions.FindDescendentWithName(this.transform, "visuals");
        if (this.target == null) {
            this.target = this.transform;
        }
    }

    /// <summary>
    /// Must run before UpdateSpriteCollider, which reads coll and sr without checking them; the
    /// target needs a descendant named "character".
    /// </summary>
    void InitSpriteCollider() {
        this.coll = this.target.gameObject.AddComponent<BoxCollider>();

        // IE the character
        Transform char_t = ArborExtensions.FindDescendentWithName(this.target, "character");
        this.sr = char_t.GetComponent<SpriteRenderer>();

        // The box size comes from the sprite's half-extents, and its center is raised by the
        // half-height h.
        float w = sr.bounds.extents.x;
        float h = sr.bounds.extents.y;

        coll.size = new Vector3(w, h, 0.1f);
        coll.center = new Vector3(0.0f, h, 0.0f);
        coll.isTrigger = true;
    }

    void UpdateSpriteCollider() {
        float w = sr.bounds.extents.x;
        float h = sr.bounds.extents.y;

        coll.size = new Vector3(w, h, 0.1f);
        coll.center = new Vector3(0.0f, h, 0.0f);
        coll.isTrigger = true;
    }


    // Update is called once per frame
    void Update() {
        if (this.is_hovered) {

            // Each frame closes 10% of the remaining gap, so a scale of 1.0 becomes 1.12 after one
            // hovered frame; the rate depends on frame rate, not time.
            target.localScale = Vector3.Lerp(target.localScale, Vector3.one * 2.2f, 0.1f);
            
        } else {
            target.localScale = Vector3.Lerp(target.localScale, Vector3.one * 1.0f, 0.1f);
        }
    }

    public override void OnClickUp() {

        this._OnClick();
    }

    public override void OnClickDown() {
    }

    public override void OnHoverIn() {
    }

    public override void OnHoverOut() {
    }

    void _OnClick() {

    }

}
