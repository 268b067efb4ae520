/*
 * Splits a polygon given as a point array into triangles, returned as index triples into that
 * array. Triangulate first orders the indices counter-clockwise by the sign of the area. It then
 * walks round the remaining vertices, cutting off each convex corner whose triangle holds no other
 * vertex. When a full round finds no ear, it drops a collinear vertex and starts over. If no
 * collinear vertex exists, it stops with the triangles found so far. A null array or fewer than
 * three points give an empty array.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ear-clipping triangulation of a simple polygon given in either winding.
/// The triangles index the polygon's points and all wind clockwise.
/// </summary>
public class SFTriangulator
{
    private readonly Vector2[] _points;

    public SFTriangulator(Vector2[] points)
    {
        _points = points;
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
        int n = _points == null ? 0 : _points.Length;
        if (n < 3)
        {
            return indices.ToArray();
        }

        // work counter-clockwise: an ear's corner then turns left
        List<int> polygon = new List<int>();
        // The shoelace area is positive for counter-clockwise input; clockwise or zero-area input
        // is walked in reverse, so n = 4 gives 3, 2, 1, 0.
        bool counterClockwise = Area() > 0f;
        for (int i = 0; i < n; i++)
        {
            polygon.Add(counterClockwise ? i : n - 1 - i);
        }

        int v = 0;
        // Counts vertices tried in a row without an ear; reaching the list's size means a whole
        // round failed.
        int misses = 0;
        while (polygon.Count > 2)
        {
            int count = polygon.Count;
            if (misses >= count)
            {
                // no ear all the way round: drop a straight corner (it covers nothing), else the polygon is not simple
                int straight = FindStraight(polygon);
                if (straight < 0)
                {
                    // Returns the triangles found so far rather than failing.
                    break;
                }
                polygon.RemoveAt(straight);
                v = 0;
                misses = 0;
                continue;
            }

            int a = polygon[(v + count - 1) % count];
            int b = polygon[v];
            int c = polygon[(v + 1) % count];
            // A positive cross product is a left turn at b, i.e. a convex corner in
            // counter-clockwise order; straight or reflex corners are never cut.
            if (Cross(_points[a], _points[b], _points[c]) > 0f && !HasPointInside(polygon, a, b, c))
            {
                // Written as c, b, a, the reverse of the counter-clockwise walk, which is what
                // makes the output wind clockwise.
                indices.Add(c);
                indices.Add(b);
                indices.Add(a);
                polygon.RemoveAt(v);
                // After the removal the next vertex slides into index v; the modulo wraps to 0
                // when the removed vertex was the last.
                v %= polygon.Count;
                misses = 0;
            }
            else
            {
                v = (v + 1) % count;
                misses++;
            }
        }
        return indices.ToArray();
    }

    private float Area()
    {
        float area = 0f;
        for (int p = _points.Length - 1, q = 0; q < _points.Length; p = q++)
        {
            // Example: the unit square (0,0), (1,0), (1,1), (0,1) sums to 2, giving an area of 1.
            area += _points[p].x * _points[q].y - _points[q].x * _points[p].y;
        }
        return area * 0.5f;
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        // Twice the signed area of triangle abc; positive when a, b, c turn left.
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    private int FindStraight(List<int> polygon)
    {
        int count = polygon.Count;
        for (int i = 0; i < count; i++)
        {
            // An exact float comparison, so only corners that are exactly collinear in float
            // arithmetic count.
            if (Cross(_points[polygon[(i + count - 1) % count]], _points[polygon[i]], _points[polygon[(i + 1) % count]]) == 0f)
            {
                return i;
            }
        }
        return -1;
    }

    private bool HasPointInside(List<int> polygon, int a, int b, int c)
    {
        foreach (int p in polygon)
        {
            Vector2 point = _points[p];
            // Points sharing a position with a corner are skipped, so duplicated points do not
            // block an ear.
            if (p == a || p == b || p == c || point == _points[a] || point == _points[b] || point == _points[c])
            {
                continue;
            }
            // Points on an edge count as inside because of the >= tests, so an ear is refused if
            // another vertex touches it.
            if (Cross(_points[a], _points[b], point) >= 0f && Cross(_points[b], _points[c], point) >= 0f && Cross(_points[c], _points[a], point) >= 0f)
            {
                return true;
            }
        }
        return false;
    }
}
