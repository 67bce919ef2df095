using UnityEngine;

public static class ArborMath
{
    private static Vector2 _; // Discard
    
    // Returns the distance between frame point p and closest point on line segment AB.
    public static float DistanceFromPointToLineSegment(Vector2 point_in_question, Vector2 line_endpoint_a, Vector2 line_endpoint_b, out Vector2 closest)
    {
        float line_segment_delta_x = (line_endpoint_b.x - line_endpoint_a.x);
        float line_segment_delta_y = (line_endpoint_b.y - line_endpoint_a.y);
        
        // If line_endpoint_b equals line_endpoint_a...
        if (line_segment_delta_x == 0f && line_segment_delta_y == 0f) 
        {
            // Set closest to point_a.
            closest = line_endpoint_a;
            
            // Recalc delta between closest and point_in_question.
            line_segment_delta_x = (point_in_question.x - line_endpoint_a.x);
            line_segment_delta_y = (point_in_question.y - line_endpoint_a.y);
            
            // Return magnitude of delta between closest and point_in_question.
            return (Mathf.Sqrt(line_segment_delta_x * line_segment_delta_x + line_segment_delta_y * line_segment_delta_y));
        }
        
        //Calculate the t that minimizes the distance.
        float t = (((point_in_question.x - line_endpoint_a.x) * line_segment_delta_x + (point_in_question.y - line_endpoint_a.y) * line_segment_delta_y) / (line_segment_delta_x * line_segment_delta_x + line_segment_delta_y * line_segment_delta_y));
        // See if this represents one of the segment's end points or a point in the middle.
        if (t < 0) 
        {
            closest = new Vector2(line_endpoint_a.x, line_endpoint_a.y);
            line_segment_delta_x = (point_in_question.x - line_endpoint_a.x);
            line_segment_delta_y = (point_in_question.y - line_endpoint_a.y);
        }
        else if (t > 1)
        {
            closest = new Vector2(line_endpoint_b.x, line_endpoint_b.y);
            line_segment_delta_x = (point_in_question.x - line_endpoint_b.x);
            line_segment_delta_y = (point_in_question.y - line_endpoint_b.y);
        }
        else
        {
            closest = new Vector2(line_endpoint_a.x + t * line_segment_delta_x, line_endpoint_a.y + t * line_segment_delta_y);
            line_segment_delta_x = (point_in_question.x - closest.x);
            line_segment_delta_y = (point_in_question.y - closest.y);
        }
        
        // Return magnitude of delta between closest and point_in_question.
        return (Mathf.Sqrt(line_segment_delta_x * line_segment_delta_x + line_segment_delta_y * line_segment_delta_y));
    }
    
    public static float DistanceFromPointToLineSegment(Vector2 point_in_question, Vector2 line_endpoint_a, Vector2 line_endpoint_b)
    {
        return DistanceFromPointToLineSegment(point_in_question, line_endpoint_a, line_endpoint_b, out _);
    }

    // Returns value rounded to the closest multiple of factor.
    public static float RoundToMultiple(float value, float factor)
    {
        return ((float)System.Math.Round(value / factor, System.MidpointRounding.AwayFromZero) * factor);
    }

    // Returns distance assuming a and b are relative to the XZ plane and not the XY plane.
    public static float DistanceXZ(Vector3 a, Vector3 b) { return Mathf.Sqrt(Mathf.Pow(a.x - b.x, 2) + Mathf.Pow(a.z - b.z, 2)); }
}
