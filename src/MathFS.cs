/*
 * Geometry helpers: horizontal distance and heading on the XZ plane, plus a sector-versus-circle
 * overlap test built from a segment-versus-circle test and a vector rotation.
 */
using UnityEngine;

static public class MathFS
{
public static float Distance2D(Vector3 from, Vector3 to)
{
// Vector3 is a struct, so zeroing y here changes only the local copies, not the caller's vectors.
from.y = 0; to.y = 0;
return Vector3.Distance(from, to);
}

public static float HorizontalAngle(Vector3 direction)
{
    // Atan2(x, z) measures from +Z toward +X, so (1,0,0) gives 90 and (0,0,-1) gives 180.
    return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
}

public static bool IntersectSectorAndCircle(Vector2 sectorPoint, Vector2 sectorDir, float sectorRadius, float sectorAngle, Vector2 circlePoint, float circleRadius)
                                            {
    // отдаляемся если центры кругов далеко
    var v = circlePoint - sectorPoint;
    if (v.magnitude > sectorRadius + circleRadius)
        return false;
    // проекция круга на позицию сектора, если попали в сектор
    if (Vector2.Angle(sectorDir, v) <= sectorAngle / 2)
        return true; // и не нужно дальше продолжать    
    // When neither check above decides, the two straight edges of the sector are tested; each edge
    // is the direction rotated by plus or minus half the angle and scaled to the radius.
    var sectorRad = sectorDir.normalized * sectorRadius;

    var one = sectorPoint + Rotate(sectorRad, sectorAngle / 2);
    var two = sectorPoint + Rotate(sectorRad, -sectorAngle / 2);

    if (IntersectCircleLine(circlePoint, circleRadius, sectorPoint, one))
        return true;
    if (IntersectCircleLine(circlePoint, circleRadius, sectorPoint, two))
        return true;
    return false;
}

public static bool IntersectCircleLine(Vector2 center, float radius, Vector2 p1, Vector2 p2)
{
    float ax = p1.x - center.x,
          ay = p1.y - center.y,
          bx = p2.x - center.x,
          by = p2.y - center.y;

    float _x = bx - ax,
          _y = by - ay,

          a = _x * _x + _y * _y,
          b = 2 * (ax * _x + ay * _y),
          c = ax * ax + ay * ay - radius * radius;

    // With |p1 + t(p2-p1) - center|² - r² = at² + bt + c, the minimum lies at t = -b/2a: if t < 0
    // only p1 matters, if t falls inside the segment the minimum value is tested, otherwise p2 is
    // tested.
    if (-b < 0) return (c < 0);
    if (-b < (2 * a)) return (4 * a * c - b * b < 0);
    return (a + b + c < 0);
}

public static Vector2 Rotate(Vector2 v, float degrees)
{
    var angle = degrees * Mathf.Deg2Rad;
    var sin = Mathf.Sin(angle);
    var cos = Mathf.Cos(angle);

    float tx = v.x;
    float ty = v.y;
    return new Vector2(cos * tx - sin * ty, sin * tx + cos * ty);
}
}
