/*
 * Wraps either a fixed world point or a Transform as something to aim at. Both kinds give a
 * Transform through GetPosition and a text label. They also have value equality, so two targets
 * that name the same point or the same Transform compare equal.
 */
using UnityEngine;

public class ArborTarget
{
    private readonly Transform target_transform;
    private readonly Vector3 point;
    private readonly bool is_point;
    private Transform point_transform;

    public ArborTarget(Vector3 _point)
    {
        point = _point;
        is_point = true;
    }

    public ArborTarget(Transform _target)
    {
        target_transform = _target;
    }

    // The transform to aim at; null once a Transform target is gone. A point target gets a hidden transform at the point.
    public Transform GetPosition()
    {
        if (!is_point)
            return target_transform == null ? null : target_transform;

        // The hidden object is made once, on the first call, and then reused. HideAndDontSave
        // keeps it out of the hierarchy and out of saved scenes.
        if (point_transform == null)
        {
            GameObject g = new GameObject("_arbor_target_point");
            g.hideFlags = HideFlags.HideAndDontSave;
            g.transform.position = point;
            point_transform = g.transform;
        }
        return point_transform;
    }

    public string GetDescription()
    {
        if (is_point)
            return "point_" + point.ToString();
        return "transform_" + (target_transform == null ? "destroyed" : target_transform.name + "_" + target_transform.GetInstanceID());
    }

    public override bool Equals(object obj)
    {
        ArborTarget other = obj as ArborTarget;
        if (other == null || other.is_point != is_point)
            return false;
        // Point targets compare by value. Transform targets compare by reference, so two wrappers
        // of one Transform are equal.
        return is_point ? other.point.Equals(point) : ReferenceEquals(other.target_transform, target_transform);
    }

    public override int GetHashCode()
    {
        // Uses the identity hash for Transforms, which matches the reference comparison in Equals.
        return is_point ? point.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(target_transform);
    }
}
