/*
 * Static helpers for unit conversion, projection, sign and range tests, clamped stepping, polygon
 * and triangle hit tests, and rotations that point a chosen local axis. Each method stands alone
 * and keeps no state.
 */
using UnityEngine;
public static class MathExtension
{

    /// <summary>
    /// Multiply by a factor to convert from the first named unit to the second.
    /// </summary>
    public const float MetersPerSecondToMilesPerHour = 2.2369363f;
    public const float MphToKph = 1.6093f;
    public const float ftToM = 0.3048f;
    public const float MsToKPH = 3.6f;

    private const float kEpsilon = 0.000001F;
	
    public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 lineDir, Vector3 pnt) {
        lineDir.Normalize();
        var v = pnt - linePnt;
        var d = Vector3.Dot(v, lineDir);
        // Projects pnt onto the infinite line; d is the signed distance along it, so points behind
        // linePnt give d < 0.
        return linePnt + lineDir * d;
    }
	
    public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 pnt) {
        Vector3 line = end - start;
        float len = line.magnitude; 
        line.Normalize();
		
        Vector3 v = pnt - start;
        float d = Vector3.Dot(v, line); 
        // Clamping keeps the result on the segment: with length 5, a projection of -2 returns
        // start and a projection of 7 returns end.
        d = Mathf.Clamp(d, 0f, len); 
        return start + line * d;
    }
	
    /// <summary>
    /// Expects line already normalized and lineMagnitude as its length, so callers testing many
    /// points against one segment skip the square root.
    /// </summary>
    public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 pnt, Vector3 line, float lineMagnitude) {
        Vector3 v = pnt - start;
        float d = Vector3.Dot(v, line); 
        d = Mathf.Clamp(d, 0f, lineMagnitude); 
        return start + line * d;
    }
	
    public static int Sign(float f)
    {
        // Zero counts as positive, so SignEqual(0, 3) is true and SignEqual(0, -3) is false.
        return f < 0 ? -1 : 1;
    }
    public static bool SignEqual(this float a, float b)
    {
        return Sign(a) == Sign(b);
    }
    public static bool SignEqual(float a, float b, float c)
    {
        return (SignEqual(a, b) && SignEqual(b, c));
    }

    public static bool isBetween(float value, float a, float b)
    {
        // Inclusive at both ends, and accepts the bounds in either order.
        return (value <= a && value >= b) || (value >= a && value <= b);
    }
    public static bool isBetween(Vector3 value, Vector3 a, Vector3 b)
    {
        // Per-axis test, so the point must lie inside the axis-aligned box spanned by a and b.
        return isBetween(value.x, a.x, b.x) && isBetween(value.y, a.y, b.y) && isBetween(value.z, a.z, b.z);
    }

    public static float SmoothMoveFloat(float from, float to, float rate)
    {
        // Moves by rate per second without overshooting: from 0 to 1 at rate 4 over 0.5 s gives 2,
        // clamped to 1. Equal values return unchanged.
        if (from < to)
        {
            from = from + rate * Time.deltaTime;
            if (from > to)
                from = to;
        }
        else if (from > to)
        {
            from = from - rate * Time.deltaTime;
            if (from < to)
                from = to;
        }
        return from;
    }

    public static float SmoothMoveFloat(float from, float to, float rate, float deltaTime)
    {
        if (from < to)
        {
            from = from + rate * deltaTime;
            if (from > to)
                from = to;
        }
        else if (from > to)
        {
            from = from - rate * deltaTime;
            if (from < to)
                from = to;
        }
        return from;
    }

    public static Vector2 Vector3ToVector2(Vector3 vector)
    {
        return new Vector2(vector.x, vector.z);
    }

    public static bool Approximately(this float a, float b, float error) { return Mathf.Abs(a - b) <= error; }
	
    public static bool PointInPolygon(Vector2[] verts, Vector2 test)
    {
        int i, j = 0;
        bool c = false;

        // Even-odd crossing test: j trails i so each edge is checked once, and every edge that
        // crosses the horizontal line through test to its right flips c.
        for (i = 0, j = verts.Length - 1; i < verts.Length; j = i++)
        {
            // The first condition short-circuits, so the division runs only when the edge
            // endpoints differ in y.
            if ((((verts[i].y > test.y) != (verts[j].y > test.y)) &&
             (test.x < (verts[j].x - verts[i].x) * (test.y - verts[i].y) / (verts[j].y - verts[i].y) + verts[i].x)))
                c = !c;
        }

        return c;
    }
    /// <summary>
    /// Look rotation for game objects that need their local X axis to do the pointing
    /// </summary>
    /// <param name="up"> world-space up vector</param>
    public static Quaternion XLookRotation(Vector3 right, Vector3 up = default(Vector3))
    {
        // A zero vector stands for world up.
        if (up == default(Vector3)) up = Vector3.up;

        Quaternion DQ = Quaternion.Euler(0, -90, 0); //Delta quaternion from *Up to local-Right
        Quaternion LQ = Quaternion.LookRotation(right, up);

        return LQ * DQ; //Local deltaRotation * rotation = worldRotation     
    }
    public static Quaternion YLookRotation(Vector3 forward, Vector3 up)
    {
        // Turns the result so the object's local Y follows the given up direction.
        Quaternion deltaRotation = Quaternion.Euler(90,0,0);

        Quaternion q = Quaternion.LookRotation(up, forward);

        return q * deltaRotation;
    }

    /// <summary>
    /// Proper Ray - Triangle intersection
    /// </summary>
    ///  http://en.wikipedia.org/wiki/M%C3%B6ller%E2%80%93Trumbore_intersection_algorithm
    public static float IntersectRayTriangle(Ray ray, Vector3 v0, Vector3 v1, Vector3 v2)
    {

        // find vectors for two edges sharing vert0 
        Vector3 edge1 = v1 - v0; 
        Vector3 edge2 = v2 - v0; 
     
        // begin calculating determinant - also used to calculate U parameter 
        Vector3 pvec = Vector3.Cross(ray.direction, edge2); 
     
        // if determinant is near zero, ray lies in plane of triangle 
        float det = Vector3.Dot(edge1, pvec); 
     
        if (det > -kEpsilon && det < kEpsilon) 
            return float.NaN; 
        float inv_det = 1.0f / det; 
     
        //calculate distance from vert0 to ray origin 
        Vector3 tvec = ray.origin - v0; 
     
        //calculate U parameter and test bound 
        float u = inv_det * Vector3.Dot(tvec, pvec); 
        if ((u < 0.0f) || (u > 1.0f)) 
            return float.NaN; 
     
        //prepare to test V parameter 
        Vector3 qvec = Vector3.Cross(tvec, edge1);
     
        //calculate V parameter and test bound 
        float v = inv_det * Vector3.Dot(ray.direction, qvec); 
        if ((v < 0.0f) || (u + v > 1.0f)) 
            return float.NaN; 
     
        // calculate t, scale parameters, ray intersects triangle 
        float t = inv_det * Vector3.Dot(edge2, qvec);
        // Returns the distance along the ray to the hit. It returns NaN for parallel rays, misses,
        // and hits at or behind the origin, so callers must test the result with float.IsNaN.
        return t > kEpsilon ? t : float.NaN;
    }
    public static int Loop(int a, int b)
    {
        // Non-negative remainder by repeated subtraction: Loop(7, 3) gives 1. A negative a or a
        // non-positive b gives 0.
        if (a < 0) return 0;
        if (b <= 0) return 0;
        while(a >= b)
        {
            a -= b;
        }
        return a;
    }
}
