/*
 * Springs the scale toward desired_scale each frame, using the x scale and damping; from 0 toward
 * 1, the first frame's velocity is 0.1×0.9 = 0.09.
 */
using UnityEngine;

public class HookesScale : MonoBehaviour
{
    private float velocity;
    public float desired_scale = 1.0f;
    public float k = 0.1f;
    public float dampening_factor = 0.9f;

    private void Update()
    {
        var x = this.desired_scale - this.transform.localScale.x;
        var a = this.k * x;
        this.velocity += a;
        this.velocity *= this.dampening_factor;
        this.transform.localScale += Vector3.one * this.velocity;
    }
}
