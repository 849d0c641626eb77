/*
 * Represents one rider in the grid mode. It pairs a player avatar with a colored trail wall, a
 * bike model built from primitives, a point light and a looping engine sound, and it hides the
 * avatar's own renderers while it exists. Create builds an instance and wires the trail, bike and
 * hidden renderers together. Each Sample call reads the avatar position, feeds a wall point that
 * trails behind the rider to the trail, moves and turns the bike, and retunes the engine pitch
 * from the distance covered since the previous call. Eliminate freezes the rider once, and Dispose
 * restores the avatar and destroys the objects this class created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.TheGrid;

internal sealed class GridCycle
{
    // Gap kept behind the avatar so the wall trails the rider without weaving inside them.
    private const float TrailGap = 4.5f;

    /// <summary>
    /// Holds only the renderers this class switched off, so ShowAvatar re-enables those and leaves
    /// alone any that were already disabled.
    /// </summary>
    private readonly List<Renderer> _hiddenAvatarRenderers = new();
    private GridTrail? _trail;
    private Light? _glow;
    /// <summary>
    /// Last travel heading. It is kept across samples so a rider who stops keeps the bike pointing
    /// the way it was going.
    /// </summary>
    private Quaternion _facing = Quaternion.identity;
    private Transform? _bike;
    private AudioSource? _engine;
    /// <summary>
    /// Position from the previous Sample call. _hasLastSample guards the first call, where no
    /// direction can be derived yet.
    /// </summary>
    private Vector3 _lastSamplePosition;
    private bool _hasLastSample;

    public PlayerAvatar? Avatar { get; private set; }
    public int ViewId { get; private set; }
    public int ColorIndex { get; private set; }
    public bool IsLocal { get; private set; }
    public bool Eliminated { get; private set; }
    public Color Color { get; private set; }

    public static GridCycle Create(PlayerAvatar avatar, int viewId, int colorIndex, bool isLocal, Transform trailParent, float trailLifetime)
    {
        GridCycle cycle = new()
        {
            Avatar = avatar,
            ViewId = viewId,
            ColorIndex = colorIndex,
            IsLocal = isLocal,
            Color = GridMaterials.RiderColor(colorIndex)
        };

        // Each rider gets its own body and cap materials tinted with its color, and these go to a
        // new trail created under trailParent.
        Material bodyMat = GridMaterials.CreateTrailBodyMaterial(cycle.Color);
        Material capMat = GridMaterials.CreateTrailCapMaterial(cycle.Color);
        cycle._trail = GridTrail.Create(trailParent, bodyMat, capMat, trailLifetime);

        cycle.BuildBike(trailParent);
        // Runs after the bike is built. Every renderer this hides is remembered so Dispose can
        // turn it back on.
        cycle.HideAvatar();
        return cycle;
    }

    public Vector3 Position => Avatar != null ? Avatar.transform.position : Vector3.zero;
    public bool IsValid => Avatar != null;

    public void SetRecording(bool recording)
    {
        // Recording is forced off for an eliminated rider, so a later SetRecording(true) cannot
        // restart its wall.
        if (_trail != null)
            _trail.SetRecording(recording && !Eliminated);
    }

    public void ClearTrail()
    {
        if (_trail != null)
            _trail.ClearTrail();
    }

    public void Sample()
    {
        if (Avatar == null)
            return;

        Vector3 position = Avatar.transform.position;
        Vector3 delta = position - _lastSamplePosition;
        // Vertical motion is dropped so that jumps or slopes neither count as movement nor tilt
        // the facing.
        delta.y = 0f;
        float moved = delta.magnitude;

        Vector3 wallPosition = position + Vector3.up * 0.1f;
        // Below 0.08 units of horizontal travel the direction is unreliable, so the wall point
        // stays under the rider and the old facing is kept. For example, a move from (0,0,0) to
        // (0,0,1) gives forward (0,0,1) and a wall point at (0,0.1,-4.5).
        if (_hasLastSample && moved > 0.08f)
        {
            Vector3 forward = delta.normalized;
            wallPosition -= forward * TrailGap;
            _facing = Quaternion.LookRotation(forward, Vector3.up);
        }

        if (_trail != null)
            _trail.Sample(wallPosition);

        if (_bike != null)
        {
            _bike.position = position + Vector3.up * 0.05f;
            _bike.rotation = _facing;
        }

        if (_engine != null)
        {
            // Speed is distance over frame time, with a floor on the divisor so a zero delta
            // cannot divide by zero. Target pitch is 0.6 + 0.05 × speed, clamped to 0.6–2.2: 20
            // units/s gives 1.6, and 32 or more hits the cap. The lerp by deltaTime × 6 eases
            // toward the target instead of jumping to it.
            float speed = moved / Mathf.Max(0.0001f, Time.deltaTime);
            _engine.pitch = Mathf.Lerp(_engine.pitch, Mathf.Clamp(0.6f + speed * 0.05f, 0.6f, 2.2f), Time.deltaTime * 6f);
        }

        _lastSamplePosition = position;
        _hasLastSample = true;
    }

    public bool TrailIntersects(Vector3 position, float radius, int skipNewestCount)
    {
        return _trail != null && _trail.Intersects(position, radius, skipNewestCount);
    }

    public void Eliminate()
    {
        // Repeat calls return early, so the light dimming, sound stop and bike hiding happen only
        // once.
        if (Eliminated)
            return;

        Eliminated = true;
        if (_trail != null)
            _trail.SetRecording(false);
        if (_glow != null)
            _glow.intensity = 0.4f;
        if (_engine != null)
            _engine.Stop();
        if (_bike != null)
            _bike.gameObject.SetActive(false);
    }

    public void Dispose()
    {
        // The avatar renderers come back first, so the player is visible again once the bike and
        // trail objects are gone.
        ShowAvatar();
        if (_trail != null)
            UnityEngine.Object.Destroy(_trail.gameObject);
        if (_bike != null)
            UnityEngine.Object.Destroy(_bike.gameObject);
    }

    private void BuildBike(Transform parent)
    {
        GameObject bikeGo = new($"Alranix Light Bike {ViewId}");
        bikeGo.transform.SetParent(parent, false);
        _bike = bikeGo.transform;

        Material bright = GridMaterials.CreateBikeMaterial(Color);
        Material dark = GridMaterials.CreateBikeMaterial(Color * 0.5f);

        // Light-cycle body: long low elongated wedge.
        AddPart(bikeGo.transform, "Body", PrimitiveType.Cube, new Vector3(0f, 0.45f, 0f), new Vector3(0.42f, 0.38f, 2.0f), bright);
        AddPart(bikeGo.transform, "Canopy", PrimitiveType.Cube, new Vector3(0f, 0.72f, -0.25f), new Vector3(0.34f, 0.30f, 0.90f), bright);
        // The 90° Z rotation lays each cylinder on its side so that its axis runs across the bike,
        // like an axle.
        AddPart(bikeGo.transform, "Front Wheel", PrimitiveType.Cylinder, new Vector3(0f, 0.42f, 0.95f), new Vector3(0.78f, 0.08f, 0.78f), dark).transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        AddPart(bikeGo.transform, "Rear Wheel", PrimitiveType.Cylinder, new Vector3(0f, 0.42f, -0.95f), new Vector3(0.86f, 0.08f, 0.86f), dark).transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        AddPart(bikeGo.transform, "Light Strip", PrimitiveType.Cube, new Vector3(0f, 0.62f, 0f), new Vector3(0.46f, 0.06f, 1.6f), bright);

        GameObject glowGo = new("Bike Glow");
        glowGo.transform.SetParent(bikeGo.transform, false);
        glowGo.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        _glow = glowGo.AddComponent<Light>();
        _glow.type = LightType.Point;
        _glow.color = Color;
        _glow.intensity = 2.4f;
        _glow.range = 8f;

        _engine = bikeGo.AddComponent<AudioSource>();
        _engine.clip = GridAudio.EngineClip;
        _engine.loop = true;
        _engine.volume = 0.1f;
        // The local rider's engine is mostly non-spatial, so its own player hears a steady sound.
        // Remote riders are fully 3D and fade linearly between 4 and 60 units.
        _engine.spatialBlend = IsLocal ? 0.2f : 1.0f;
        _engine.minDistance = 4f;
        _engine.maxDistance = 60f;
        _engine.rolloffMode = AudioRolloffMode.Linear;
        _engine.pitch = 0.6f;
        _engine.Play();
    }

    private static GameObject AddPart(Transform parent, string name, PrimitiveType type, Vector3 localPosition, Vector3 localScale, Material? material)
    {
        GameObject go = GameObject.CreatePrimitive(type);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        go.transform.localScale = localScale;

        // Colliders are removed so the decorative parts do not block or push anything.
        // Object.Destroy takes effect at the end of the frame.
        Collider col = go.GetComponent<Collider>();
        if (col != null)
            UnityEngine.Object.Destroy(col);

        Renderer rend = go.GetComponent<Renderer>();
        if (rend != null && material != null)
            rend.sharedMaterial = material;

        return go;
    }

    private void HideAvatar()
    {
        if (Avatar == null)
            return;

        // Passing true includes renderers on inactive children. Only the ones that are currently
        // enabled are disabled and recorded.
        Renderer[] renderers = Avatar.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (renderer != null && renderer.enabled)
            {
                renderer.enabled = false;
                _hiddenAvatarRenderers.Add(renderer);
            }
        }
    }

    private void ShowAvatar()
    {
        for (int i = 0; i < _hiddenAvatarRenderers.Count; i++)
        {
            if (_hiddenAvatarRenderers[i] != null)
                _hiddenAvatarRenderers[i].enabled = true;
        }
        _hiddenAvatarRenderers.Clear();
    }
}
