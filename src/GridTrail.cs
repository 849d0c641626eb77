/*
 * Keeps a time-ordered list of sampled positions. While recording, each new sample lays a segment
 * from the previous point: a tall body cube topped by a wider, thin cap, both owned by that older
 * point. Each Sample also drops points older than the lifetime along with their segments, so the
 * wall shortens from its tail. Intersects checks a position against the remaining points, and
 * ClearTrail removes everything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.TheGrid;

// A light wall laid point by point behind a rider. The wall is drawn as segments between the points;
// crashes are found by Intersects, so the segments carry no colliders.
internal sealed class GridTrail : MonoBehaviour
{
    private const float WallHeight = 1.4f;
    private const float WallThickness = 0.12f;
    private const float CapHeight = 0.08f;

    private readonly List<TrailPoint> _points = new();
    private Material? _bodyMaterial;
    private Material? _capMaterial;
    private float _lifetime;
    private bool _recording;

    public static GridTrail Create(Transform parent, Material bodyMaterial, Material capMaterial, float lifetime)
    {
        GameObject go = new("Alranix Light Trail");
        go.transform.SetParent(parent, false);
        GridTrail trail = go.AddComponent<GridTrail>();
        trail._bodyMaterial = bodyMaterial;
        trail._capMaterial = capMaterial;
        trail._lifetime = lifetime;
        return trail;
    }

    public void SetRecording(bool recording)
    {
        _recording = recording;
    }

    public void Sample(Vector3 position)
    {
        float now = Time.time;
        // When not recording, nothing is added, but old points still age out below, so a stopped
        // trail that is still sampled shrinks away.
        if (_recording)
        {
            if (_points.Count > 0)
                BuildSegment(_points[_points.Count - 1], position);
            _points.Add(new TrailPoint { Position = position, Time = now });
        }

        // Example: with a lifetime of 3 at time 10.0, a point stamped 6.9 is removed, but one
        // stamped 7.0 is kept, since its age is not above 3.
        while (_points.Count > 0 && now - _points[0].Time > _lifetime)
        {
            DestroySegment(_points[0]);
            _points.RemoveAt(0);
        }
    }

    public bool Intersects(Vector3 position, float radius, int skipNewestCount)
    {
        // The newest skipNewestCount points are left out, and a negative count counts as 0. With
        // 10 points and a skip of 3, points 0 to 6 are tested, and point 6 only as a lone point,
        // because its partner lies beyond count.
        int count = _points.Count - Mathf.Max(0, skipNewestCount);
        for (int i = 0; i < count; i++)
        {
            Vector3 a = _points[i].Position;
            Vector3 b = i + 1 < count ? _points[i + 1].Position : a;
            // The wall spans from the lower end's height to WallHeight above the higher end,
            // widened by radius. With both ends at y 0 and a radius of 0.5, y from -0.5 to 1.9
            // passes.
            if (position.y < Mathf.Min(a.y, b.y) - radius || position.y > Mathf.Max(a.y, b.y) + WallHeight + radius)
                continue;
            if (HorizontalDistance(position, a, b) <= radius)
                return true;
        }
        return false;
    }

    public void ClearTrail()
    {
        foreach (TrailPoint point in _points)
            DestroySegment(point);
        _points.Clear();
    }

    private static float HorizontalDistance(Vector3 position, Vector3 a, Vector3 b)
    {
        Vector2 p = new(position.x, position.z);
        Vector2 start = new(a.x, a.z);
        Vector2 along = new Vector2(b.x, b.z) - start;
        // t is the clamped fraction along the segment nearest to p. For start (0,0), end (4,0) and
        // p (6,3), t = 24/16 is clamped to 1, so the distance is measured from (4,0) and is about
        // 3.61.
        float t = along.sqrMagnitude > 0f ? Mathf.Clamp01(((p.x - start.x) * along.x + (p.y - start.y) * along.y) / along.sqrMagnitude) : 0f;
        return (p - (start + along * t)).magnitude;
    }

    private void BuildSegment(TrailPoint from, Vector3 to)
    {
        Vector3 delta = to - from.Position;
        float length = delta.magnitude;
        // A move under 1 cm draws nothing, but Sample still adds the point, so the next segment
        // starts from it.
        if (length < 0.01f)
            return;

        Quaternion rotation = Quaternion.LookRotation(delta / length, Vector3.up);
        Vector3 middle = (from.Position + to) * 0.5f;
        from.Body = AddStrip("Trail Body", middle + Vector3.up * (WallHeight * 0.5f), rotation, new Vector3(WallThickness, WallHeight, length), _bodyMaterial);
        from.Cap = AddStrip("Trail Cap", middle + Vector3.up * (WallHeight + CapHeight * 0.5f), rotation, new Vector3(WallThickness * 1.6f, CapHeight, length), _capMaterial);
    }

    private GameObject AddStrip(string name, Vector3 position, Quaternion rotation, Vector3 scale, Material? material)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(transform, false);
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.transform.localScale = scale;

        Collider col = go.GetComponent<Collider>();
        if (col != null)
            Destroy(col);

        Renderer rend = go.GetComponent<Renderer>();
        if (rend != null && material != null)
            rend.sharedMaterial = material;

        return go;
    }

    private static void DestroySegment(TrailPoint point)
    {
        if (point.Body != null)
            Destroy(point.Body);
        if (point.Cap != null)
            Destroy(point.Cap);
    }

    /// <summary>
    /// This is a class, not a struct, so BuildSegment's writes to Body and Cap land on the point
    /// held in the list.
    /// </summary>
    private sealed class TrailPoint
    {
        public Vector3 Position;
        public float Time;
        public GameObject? Body;
        public GameObject? Cap;
    }
}
