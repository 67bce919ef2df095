using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A ArborVisualizationFlier is an item that moves in a random direction, accelerates toward a target position, accepts drag, while also
/// growing brighter on its way to a certain direction
/// </summary>
public class ArborVisualizationFlier : MonoBehaviour
{
    public Vector3 target_pos;
    public Vector3 velocity = Vector3.zero;

    private System.Action finished_callback;
    private bool frame_delay;
    private SpriteRenderer sr;
    private SpriteRenderer inner_sr;
    private TrailRenderer tr;

    /// <summary>
    /// The maximum velocity a flier may have as a result of acceleration.
    /// For distances above 10 meters, it may be necessary to increase this value.
    /// </summary>
    private float max_velocity = 2.8f;

    /// <summary>
    /// How much the object's velocity should be affected towards zero each frame.
    /// Unity default would be 0.90.
    /// </summary>
    private float dampening_factor = 0.97f;

    /// <summary>
    /// How quickly the object's velocity changes in the direction towards the target each frame.
    /// </summary>
    private float acceleration_factor = 0.0175f;

    /// <summary>
    /// The initial opaque colour of the flier.
    /// </summary>
    private Color start_color = Color.black;

    /// <summary>
    /// The final opaque colour of the flier. Ie. after it reaches its target.
    /// </summary>
    private Color end_color = Color.white;

    private float minimum_required_lifetime_sec = 0.5f;

    private float initial_distance;

    public int flier_index;
    public int batch_size;

    private void Start()
    {
        float h = flier_index * (1f / batch_size);
        start_color = Color.HSVToRGB(h, 1f, 0.75f);

        tr = GetComponent<TrailRenderer>();
        sr = this.GetComponent<SpriteRenderer>();
        inner_sr = transform.Find("inner_circle").GetComponent<SpriteRenderer>();

        initial_distance = Vector3.Distance(transform.position, target_pos);
    }

    private void Update()
    {
        // f = ma
        // delta_v_per_frame = delta_v_per_second * deltatime
        // dampen velocity per frame
        Vector3 direction_towards_target = (this.target_pos - this.transform.position).normalized;
        Vector3 delta_velocity = direction_towards_target * acceleration_factor; //acceleration = delta_velocity.
        velocity = velocity + delta_velocity * Time.deltaTime * 60f;

        if (velocity.magnitude > max_velocity)
        {
            velocity = velocity.normalized * max_velocity;
        }

        velocity = velocity * dampening_factor;
        transform.position = transform.position + velocity;

        minimum_required_lifetime_sec -= Time.deltaTime;

        // Change color along the way
        if (!disappearing)
        {
            float progress = GetProgress();
            inner_sr.color = Color.LerpUnclamped(start_color, end_color, progress);
            sr.material.color = Color.LerpUnclamped(start_color, end_color, progress);
            tr.material.color = Color.LerpUnclamped(start_color, end_color, progress);
        }

        // Check if within target
        if (!disappearing
            && Vector3.Distance(transform.position, target_pos) < 2f
            //The flier needs to exist for at least a certain amount of time
            && minimum_required_lifetime_sec <= 0)
        {
            disappearing = true;
            StartCoroutine(Disappear());
        }
    }

    private float GetProgress()
    {
        return 1 - (Vector3.Distance(transform.position, target_pos) / initial_distance);
    }

    private bool disappearing = false;

    private System.Collections.IEnumerator Disappear()
    {
        float initial_time = Time.time;
        float duration_sec = 0.25f;
        float progress = (Time.time - initial_time) / duration_sec;

        if (finished_callback != null)
        {
            finished_callback();
        }
        while (progress < 1)
        {
            progress = (Time.time - initial_time) / duration_sec;
            inner_sr.color = new Color(
                1 - 0 * progress,
                1 - 0 * progress,
                1 - 0 * progress,
                1 - progress
            );
            sr.material.color = new Color(
                1,
                1,
                1,
                1 - progress
            );

            tr.material.color = new Color(
                1,
                1,
                1,
                1 - progress
            );
            yield return null;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// One shot function for creating a batch of num_fliers visualization fliers.
    ///
    /// Each flier is created across the circumference of a circle, and behaves in the expected way.
    /// </summary>
    /// <param name="start_position"></param>
    /// <param name="num_fliers"></param>
    public static void Request(Vector3 start_position,
                               Vector3 end_position,
                               int num_fliers = 1,
                               DelegateVoidVector3Param finished_callback = null)
    {
        // Sometimes, we might request 0 fliers. This might result in a softlock, where the normal callback
        // is never invoked.
        if (num_fliers <= 0)
        {
            if (finished_callback != null)
            {
                finished_callback(end_position);
            }
            return;
        }

        bool callback_triggered = false;

        float angle_per_flier = (2 * Mathf.PI) / num_fliers;
        float initial_angle = 0;

        //Generate as many fliers as we need.
        for (int i = 0; i < num_fliers; i++)
        {
            // This is the tiny visual marker that will fly towards the target.
            GameObject flier = Instantiate(
                Resources.Load<GameObject>(
                    "arbor_visualization_flier"
                ),
                start_position,
                Quaternion.identity
            );
            ArborVisualizationFlier flier_base = flier.GetComponent<ArborVisualizationFlier>();
            flier_base.target_pos = end_position;

            // Spread the initial directions evenly around a circle in the camera plane.
            float initial_speed = 0.2f;
            Vector3 random_initial_direction = Camera.main.transform.right
                                               * Mathf.Cos(initial_angle) +
                                               Camera.main.transform.up
                                               * Mathf.Sin(initial_angle);
            initial_angle += angle_per_flier;
            flier_base.velocity = random_initial_direction.normalized * initial_speed;

            flier_base.finished_callback += () => {

                if (callback_triggered)
                {
                    return;
                }
                callback_triggered = true;

                if (finished_callback != null)
                {
                    finished_callback(end_position);
                }
            };

            flier_base.flier_index = i;
            flier_base.batch_size = num_fliers;
        }
    }

    public static void RequestUIToWorld(Vector2 ui_pos,
                               Vector3 end_world_position,
                               int num_fliers = 1,
                               DelegateVoidVector3Param finished_callback = null)
    {
        Request(Vector3.ProjectOnPlane(
            Camera.main.ScreenToWorldPoint(
                ui_pos
            ),
            Camera.main.transform.forward
            ),
            end_world_position,
            num_fliers,
            finished_callback
        );

    }
}
