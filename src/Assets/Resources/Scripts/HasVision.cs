/*
 * Holds a unit's sight distance, read from its "dst" datum in Start, and draws a sight circle
 * through VisibilityCircleManager when the unit is hovered. GetSightDistance applies per-team
 * overrides on top of the stored value.
 */
using UnityEngine;

public class HasVision : MonoBehaviour
{
    private float sight_distance = 8.0f;
    private IsTower tower;
    private HasTeam team;

    static private GameObject visibility_circle;
    static private bool someone_is_visible = false;
    static private bool someone_processed_late_update = false;

    public bool should_perform_visualization=true;

    private void Start()
    {
        var data = this.GetComponent<HasData>();
        this.tower = this.GetComponent<IsTower>();
        this.team = this.GetComponent<HasTeam>();

        // Units without CanFire never draw the hover circle.
        if(this.GetComponent<CanFire>() == null)
        {
            should_perform_visualization = false;
        }

        var datum = data.GetDatumFloat("dst");
        this.sight_distance = datum;

        if (this.GetComponent<Selectable>() != null)
        {
            this.GetComponent<Selectable>().on_pointer_enter_callback += OnHover;
        }
    }

    private void OnDestroy()
    {
        if (this.GetComponent<Selectable>() != null)
        {
            this.GetComponent<Selectable>().on_pointer_enter_callback -= OnHover;
        }
    }

    private void OnHover()
    {
        if(!should_perform_visualization)
        {
            return;
        }
        var col = Color.white;
        // Enemy units draw in red and all others in white, both at 0.7 alpha.
        if (this.team != null && this.team.GetTeamName() == "enemy")
        {
            col = Color.red;
        }
        col = new Color(col.r, col.g, col.b, 0.7f);
        VisibilityCircleManager.Create
        (
            new VisibilityScanRequest(this.transform.position, this.sight_distance, col, 0.25f, 0.1f),
            this.gameObject.name
        );
    }

    /// <summary>
    /// If this is called before Start, Start overwrites the value with the "dst" datum.
    /// </summary>
    public void SetSightDistance(float distance)
    {
        this.sight_distance = distance;
    }

    /// <summary>
    /// Order matters. Any non-player unit without IsTower gets 1000, so an enemy unit's range
    /// checks in HasTeam accept targets up to 1000 away. Only after that check does an object named
    /// "player" get 1.5, and the stored value is the fallback.
    /// </summary>
    public float GetSightDistance()
    {
        if (team.GetTeamName()!="player" && tower == null)
        {
            return 1000.0f;
        }

        if (this.gameObject.name=="player")
        {
            return 1.5f;
        }

        return this.sight_distance;
    }

    void Update()
    {
        _RenderLineVisibilityCircle();
    }

    void _RenderLineVisibilityCircle()
    {
        someone_processed_late_update = false;
        someone_is_visible = true;
    }

    void LateUpdate()
    {
        if (!someone_processed_late_update)
        {
            someone_processed_late_update = true;
            if (someone_is_visible)
            {
                someone_is_visible = false;
            }
        }
    }

}
