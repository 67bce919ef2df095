using UnityEngine;

public static class ArborAI
{
    // True when a disc of `radius` can travel straight from `from` to `to` without touching a solid cell.
    // A wall that either end already touches blocks only if the line runs into it. The cells under the two
    // ends block only with solid_ends_block (a walker may not head into a wall; a tower on a raised block can
    // still see out). A solid object named ignore_name never blocks.
    public static bool CheckForVisibility(Vector3 from, Vector3 to, float radius, bool solid_ends_block = false, string ignore_name = null)
    {
        Vector2 a = new Vector2(from.x, from.z);
        Vector2 b = new Vector2(to.x, to.z);
        Vector2Int cell_a = new Vector2Int(Mathf.RoundToInt(a.x), Mathf.RoundToInt(a.y));
        Vector2Int cell_b = new Vector2Int(Mathf.RoundToInt(b.x), Mathf.RoundToInt(b.y));
        int reach = Mathf.CeilToInt(radius) + 1;

        for (int x = Mathf.Min(cell_a.x, cell_b.x) - reach; x <= Mathf.Max(cell_a.x, cell_b.x) + reach; x++)
        {
            for (int z = Mathf.Min(cell_a.y, cell_b.y) - reach; z <= Mathf.Max(cell_a.y, cell_b.y) + reach; z++)
            {
                IsSolid solid = IsSolid.GetSolidAtPoint(x, z);
                if (solid == null || (ignore_name != null && solid.gameObject.name == ignore_name))
                {
                    continue;
                }
                Vector2Int cell = new Vector2Int(x, z);
                if (cell == cell_a || cell == cell_b)
                {
                    if (solid_ends_block) { return false; }
                    continue;
                }
                Vector2 min = new Vector2(x - 0.5f, z - 0.5f);
                Vector2 max = new Vector2(x + 0.5f, z + 0.5f);
                if (SegmentCrossesBox(a, b, min, max))
                {
                    return false;
                }
                if (SegmentBoxDistance(a, b, min, max) < radius && PointBoxDistance(a, min, max) >= radius && PointBoxDistance(b, min, max) >= radius)
                {
                    return false;
                }
            }
        }
        return true;
    }

    static float PointBoxDistance(Vector2 p, Vector2 min, Vector2 max)
    {
        float dx = Mathf.Max(min.x - p.x, 0f, p.x - max.x);
        float dy = Mathf.Max(min.y - p.y, 0f, p.y - max.y);
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    static float PointSegmentDistance(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float len2 = ab.sqrMagnitude;
        float t = len2 <= 0f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
        return Vector2.Distance(p, a + ab * t);
    }

    // Liang-Barsky clip of the segment against the box.
    static bool SegmentCrossesBox(Vector2 a, Vector2 b, Vector2 min, Vector2 max)
    {
        float t0 = 0f, t1 = 1f;
        Vector2 d = b - a;
        float[] p = { -d.x, d.x, -d.y, d.y };
        float[] q = { a.x - min.x, max.x - a.x, a.y - min.y, max.y - a.y };
        for (int i = 0; i < 4; i++)
        {
            if (p[i] == 0f)
            {
                if (q[i] < 0f) { return false; }
                continue;
            }
            float r = q[i] / p[i];
            if (p[i] < 0f) { t0 = Mathf.Max(t0, r); }
            else { t1 = Mathf.Min(t1, r); }
            if (t0 > t1) { return false; }
        }
        return true;
    }

    // Away from the box, the nearest points are a segment end or a box corner.
    static float SegmentBoxDistance(Vector2 a, Vector2 b, Vector2 min, Vector2 max)
    {
        float d = Mathf.Min(PointBoxDistance(a, min, max), PointBoxDistance(b, min, max));
        d = Mathf.Min(d, PointSegmentDistance(min, a, b));
        d = Mathf.Min(d, PointSegmentDistance(max, a, b));
        d = Mathf.Min(d, PointSegmentDistance(new Vector2(min.x, max.y), a, b));
        d = Mathf.Min(d, PointSegmentDistance(new Vector2(max.x, min.y), a, b));
        return d;
    }
}
