/*
 * Draws an animated, wobbling ring on a LineRenderer around a scan position. The ring fades in to
 * the request's color, then fades out and destroys itself once the request's lifetime runs out.
 * Create looks up or instantiates a ring by id in a static dictionary and passes it the request
 * through Init. Init seeds circle points only for a fresh ring; later calls just swap the request.
 * Each Update recomputes rotating target points, eases the drawn points toward them and closes the
 * loop before handing them to the renderer, and it reads request, so Init must run before the
 * first frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisibilityCircleManager : MonoBehaviour
{
    private LineRenderer lr;
    List<Vector3> actual_points = new List<Vector3>();
    List<Vector3> lerped_points = new List<Vector3>();
    public VisibilityScanRequest request = null;
    Color invisible_color = Color.white;
    /// <summary>
    /// Maps shape ids to rings so a repeated id updates the existing ring instead of spawning
    /// another.
    /// </summary>
    static Dictionary<string, VisibilityCircleManager> existant_shapes = new Dictionary<string, VisibilityCircleManager>();

    bool disappearing = false;
    void Awake()
    {
        // These are global Physics settings, so they change queries made by every script, not just
        // this ring.
        Physics.queriesHitTriggers = true;
        Physics.queriesHitBackfaces = false;
        lr = GetComponent<LineRenderer>();
    }
    public void Init(VisibilityScanRequest _request)
    {
        if (_request == null)
        {
            Destroy(gameObject);
        }

        // Same hue as the request with zero alpha, used as the fade target both when starting and
        // when disappearing.
        invisible_color = new Color(_request.color.r, _request.color.g, _request.color.b, 0);

        // Only a ring with no request yet gets seeded points and starts fully transparent; a
        // reused ring keeps its current points and colors and eases toward the new request.
        if(request == null)
        {

            ProcessRequest(_request);
            lr.startColor = invisible_color;
            lr.endColor = invisible_color;

        }

        request = _request;
    }
    public static void Create(VisibilityScanRequest request, string shape_id = "")
    {
        // An empty or null id gets a random numeric id, so rings created without an id are in
        // practice never reused.
        if(shape_id == "" || shape_id == null)
        {
            shape_id = UnityEngine.Random.Range(0, int.MaxValue).ToString();
        }
        VisibilityCircleManager existant = null;
        if (existant_shapes.ContainsKey(shape_id))
        {
            existant = existant_shapes[shape_id];
        }
        // Also catches a key whose ring has been destroyed, because Unity's equality treats a
        // destroyed object as null, so a fresh ring replaces it.
        if(existant == null)
        {
            existant = Instantiate(PrefabBank.GetPrefab("arbor_visualization_shape")).GetComponent<VisibilityCircleManager>();
            existant_shapes[shape_id] = existant;
        }
        existant.Init(request);
        
    }
    void ProcessRequest(VisibilityScanRequest request)
    {
        actual_points.Clear();
        // Evenly spaced points on a circle in the XZ plane; for example, i = 5 gives progress
        // 0.25, a quarter turn, so the point lands at pos + (0, 0, distance).
        int max = 20;
        for (int i = 0; i < max; i++)
        {
            float progress = (float)i / max;

            Vector3 pos = request.pos + new Vector3(Mathf.Cos(progress * 2 * Mathf.PI), 0, Mathf.Sin(progress * 2 * Mathf.PI)) * request.distance;
            actual_points.Add(pos);
        }
    }
    void Update()
    {
        // Counts down on the request object itself, so the caller's request is changed.
        request.lifetime_sec -= Time.deltaTime;
        if (request.lifetime_sec <= 0f)
        {
            // This branch runs every frame until destruction; the flag starts the coroutine only
            // once.
            if (!disappearing)
            {
                StartCoroutine(Disappear());
                disappearing = true;
            }
            // Each frame covers change_ease_factor of the remaining gap, for example 10% at 0.1,
            // so the fade is exponential and depends on the frame rate.
            lr.endColor = Color.Lerp(lr.endColor, invisible_color, request.change_ease_factor);
            lr.startColor = Color.Lerp(lr.startColor, invisible_color, request.change_ease_factor);

        }
        else
        {
            lr.endColor = Color.Lerp(lr.endColor, request.color, request.change_ease_factor);
            lr.startColor = Color.Lerp(lr.startColor, request.color, request.change_ease_factor);
        }

        // New drawn points start at the centre, so a fresh ring grows outward. This also restores
        // the count after the closing point from the previous frame is trimmed below.
        while (lerped_points.Count < actual_points.Count)
        {//add distant points ahead
            lerped_points.Add(request.pos);
        }
        while (lerped_points.Count > actual_points.Count)
        {
            lerped_points.RemoveAt(lerped_points.Count - 1);
        }

        float dist = request.distance;
        float time_offset = Time.time * 0.5f;
        for (int i = 0; i < actual_points.Count; i++)
        {//calculate new points every frame
            // Time.time * 0.5 adds half a radian per second, so the whole ring slowly rotates.
            float value = ((float)i / actual_points.Count) * 2 * Mathf.PI + time_offset;
            float dist_mod = dist;

            float dist_wave_amplitude = 0.25f;
            // sin((t + π) * 3) equals -sin(3t), so even and odd points swing in opposite phase by
            // ±0.25, giving a star-like pulse.
            if (i % 2 == 0)
            {
                dist_mod += Mathf.Sin(Time.time * 3) * dist_wave_amplitude;
            }
            else
            {
                dist_mod += Mathf.Sin((Time.time + Mathf.PI) * 3) * dist_wave_amplitude;
            }

            Vector3 new_pos = request.pos + dist_mod * new Vector3(Mathf.Cos(value), 0, Mathf.Sin(value));

            actual_points[i] = new_pos;
        }

        for (int i = 0; i < lerped_points.Count; i++)
        {//gradually change lerped points to the actual points
            Vector3 new_pos = actual_points[i];
            lerped_points[i] = Vector3.Lerp(lerped_points[i], new_pos, request.change_ease_factor);
        }
        // Appends a copy of the first point to close the loop; the while loop above trims it again
        // next frame.
        if (lerped_points[0] != lerped_points[lerped_points.Count - 1])
        {
            lerped_points.Add(lerped_points[0]);
        }
        //update line renderer using lerped positions
        lr.positionCount = lerped_points.Count;
        lr.SetPositions(lerped_points.ToArray());
    }

    IEnumerator Disappear()
    {
        if (request.should_fade_out_scale)
        {
            // With distance at 0, the points ease toward the centre (still with the ±0.25 wobble)
            // while the colors fade.
            request.distance = 0;
        }
        yield return new WaitForSeconds(0.25f);
        Destroy(gameObject);
    }
}
