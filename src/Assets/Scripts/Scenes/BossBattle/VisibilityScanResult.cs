/*
 * Holds a scan's outcome: a list of points and the HasTeam opponents found visible, taken as given
 * by the constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisibilityScanResult
{
    public List<Vector3> visibility_points = new List<Vector3>();
    public List<HasTeam> visible_opponents = new List<HasTeam>();

    public VisibilityScanResult(List<Vector3> _visibility_pts, List<HasTeam> _opponents)
    {
        visibility_points = _visibility_pts;
        visible_opponents = _opponents;
    }
}
