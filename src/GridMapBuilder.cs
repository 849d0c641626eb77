/*
 * Builds a two-level arena from scaled cube primitives under a given parent and returns a GridMap
 * describing its pads, spawns and extents. Build calls GridMaterials.EnsureCreated before making
 * any box. It then adds a 140 by 140 floor with walls, trim and grid lines, an upper deck with a
 * square hole, four ramps, pads, pillars and lights. Every shape goes through CreateBox, which
 * keeps a collider only for boxes marked solid. Floors, walls and ramps therefore collide, while
 * lines, trim, pads and pillars are visual only. Decorative layers sit at staggered heights a few
 * hundredths of a unit above their surface.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Alranix.REPO.TheGrid;

internal static class GridMapBuilder
{
    /// <summary>
    /// Half-extent of the bottom deck; its surface spans x and z from -70 to 70.
    /// </summary>
    private const float BottomHalf = 70.0f;
    private const float WallHeight = 9.0f;
    private const float WallThickness = 1.2f;
    private const float DeckThickness = 1.4f;
    private const float RampThickness = 1.6f;
    /// <summary>
    /// Center height of the upper deck slabs; with DeckThickness their top face is at 12.7.
    /// </summary>
    private const float TopDeckY = 12.0f;
    /// <summary>
    /// The upper deck spans ±40 in x and z, less a ±13 square hole (HoleHalf) in the middle.
    /// </summary>
    private const float TopHalf = 40.0f;
    private const float HoleHalf = 13.0f;
    /// <summary>
    /// Height above a surface at which thin line boxes are centered.
    /// </summary>
    private const float LineSurfaceOffset = 0.06f;

    public static GridMap Build(Transform parent)
    {
        // Materials are read as static fields by every builder below, so they must exist first.
        GridMaterials.EnsureCreated();
        var map = new GridMap
        {
            TopDeckY = TopDeckY,
            ArenaHalfExtent = BottomHalf,
        };

        // Line layers go at 0.06, 0.08 and 0.09 above the floor's top at y = 0, so the major
        // lines, trim and rings sit above the minor lines.
        BuildBottomDeck(parent);
        BuildPerimeterWalls(parent);
        BuildWallTrim(parent);
        BuildGridLines(parent, y: LineSurfaceOffset, half: BottomHalf, spacing: 10f);
        BuildMajorGridLines(parent, y: LineSurfaceOffset + 0.02f, half: BottomHalf, spacing: 20f);
        BuildDeckTrim(parent, y: LineSurfaceOffset + 0.02f, half: BottomHalf);
        BuildCenterRings(parent, y: LineSurfaceOffset + 0.03f);
        BuildTopDeck(parent);
        BuildHoleFrame(parent);
        BuildRamps(parent, map);
        BuildBoostPads(parent, map);
        BuildJumpPads(parent, map);
        BuildCornerPillars(parent);
        BuildLights(parent);
        BuildSpawnPositions(map);

        return map;
    }

    private static void BuildBottomDeck(Transform parent)
    {
        // Centered at -0.7, so its top face lies at y = 0, the height that floor pads and spawns
        // use.
        CreateBox(parent, "Bottom Deck", new Vector3(0f, -DeckThickness * 0.5f, 0f),
            new Vector3(140f, DeckThickness, 140f), GridMaterials.DeckMaterial, solid: true);
    }

    private static void BuildPerimeterWalls(Transform parent)
    {
        // Inner faces flush with the arena extents (+/-70).
        const float inset = -0.6f;  // pushes each wall out of the play space by half its thickness
        // 2·(70 + 0.6 + 0.6) = 142.4, so each wall reaches the outer faces of the two walls it
        // meets at the corners.
        float wallSpan = 2f * (BottomHalf + WallThickness * 0.5f + 0.6f);
        CreateBox(parent, "Wall North", new Vector3(0f, WallHeight * 0.5f, BottomHalf - inset), new Vector3(wallSpan, WallHeight, WallThickness), GridMaterials.WallMaterial, solid: true);
        CreateBox(parent, "Wall South", new Vector3(0f, WallHeight * 0.5f, -BottomHalf + inset), new Vector3(wallSpan, WallHeight, WallThickness), GridMaterials.WallMaterial, solid: true);
        CreateBox(parent, "Wall East", new Vector3(BottomHalf - inset, WallHeight * 0.5f, 0f), new Vector3(WallThickness, WallHeight, wallSpan), GridMaterials.WallMaterial, solid: true);
        CreateBox(parent, "Wall West", new Vector3(-BottomHalf + inset, WallHeight * 0.5f, 0f), new Vector3(WallThickness, WallHeight, wallSpan), GridMaterials.WallMaterial, solid: true);
    }

    private static void BuildTopDeck(Transform parent)
    {
        float y = TopDeckY;
        float farHalf = 13.5f;
        // Slab centers sit at 13 + 13.5 = 26.5: the north and south slabs cover z 13..40 across
        // the full width, and the east and west slabs fill x 13..40 between them at 26 deep,
        // leaving an open ±13 square.
        float edge = HoleHalf + farHalf;

        CreateBox(parent, "Top Deck North", new Vector3(0f, y, edge),
            new Vector3(TopHalf * 2f, DeckThickness, farHalf * 2f), GridMaterials.DeckMaterial, solid: true);
        CreateBox(parent, "Top Deck South", new Vector3(0f, y, -edge),
            new Vector3(TopHalf * 2f, DeckThickness, farHalf * 2f), GridMaterials.DeckMaterial, solid: true);
        CreateBox(parent, "Top Deck East", new Vector3(edge, y, 0f),
            new Vector3(farHalf * 2f, DeckThickness, 26f), GridMaterials.DeckMaterial, solid: true);
        CreateBox(parent, "Top Deck West", new Vector3(-edge, y, 0f),
            new Vector3(farHalf * 2f, DeckThickness, 26f), GridMaterials.DeckMaterial, solid: true);

        // Passing the hole size splits every line whose cross coordinate is within ±13, so none is
        // drawn over the opening.
        BuildGridLines(parent, y: y + DeckThickness * 0.5f + LineSurfaceOffset, half: TopHalf, spacing: 10f, hole: HoleHalf);
        BuildMajorGridLines(parent, y: y + DeckThickness * 0.5f + LineSurfaceOffset + 0.02f, half: TopHalf, spacing: 20f, hole: HoleHalf);
    }

    private static void BuildRamps(Transform parent, GridMap map)
    {
        float deckY = TopDeckY + DeckThickness * 0.5f;
        float rampLen = 64f;
        float rampWidth = 16f;

        // Each ramp climbs from the floor at 64 out to the upper deck's edge at 40: a horizontal
        // run of 24 over a rise of 12.7, giving a length of about 27.2.
        CreateRamp(parent, "Ramp South", new Vector3(0f, 0f, -rampLen), new Vector3(0f, deckY, -TopHalf), rampWidth);
        CreateRamp(parent, "Ramp North", new Vector3(0f, 0f, rampLen), new Vector3(0f, deckY, TopHalf), rampWidth);
        CreateRamp(parent, "Ramp East", new Vector3(rampLen, 0f, 0f), new Vector3(TopHalf, deckY, 0f), rampWidth);
        CreateRamp(parent, "Ramp West", new Vector3(-rampLen, 0f, 0f), new Vector3(-TopHalf, deckY, 0f), rampWidth);
    }

    private static void CreateRamp(Transform parent, string name, Vector3 bottomSurface, Vector3 topSurface, float width)
    {
        Vector3 delta = topSurface - bottomSurface;
        float length = delta.magnitude;
        // LookRotation points the box's length axis up the slope, and up becomes the slope's
        // surface normal.
        Quaternion rot = Quaternion.LookRotation(delta.normalized, Vector3.up);
        Vector3 up = rot * Vector3.up;
        // Shifting the center down by half the thickness along that normal puts the top face
        // through both surface points.
        Vector3 center = (bottomSurface + topSurface) * 0.5f - up * (RampThickness * 0.5f);

        var go = CreateBox(parent, name, center, new Vector3(width, RampThickness, length), GridMaterials.RampMaterial, solid: true);
        // CreateBox resets rotation to identity, so the slope rotation is applied afterward.
        go.transform.localRotation = rot;
        CreateRampEdgeLines(parent, name, center, rot, width, length);
    }

    // The ramp's edges are drawn as thin strips sitting on its surface.
    private static void CreateRampEdgeLines(Transform parent, string rampName, Vector3 center, Quaternion rot, float width, float length)
    {
        // Inset by 0.1, half a strip's width, so the 0.2-wide edges stay on the ramp surface.
        float x = width * 0.5f - 0.1f;
        float z = length * 0.5f - 0.1f;
        float top = RampThickness * 0.5f + LineSurfaceOffset;

        CreateRampLine(parent, rampName + " Left Edge", center, rot, new Vector3(-x, top, 0f), new Vector3(0.2f, 0.05f, length));
        CreateRampLine(parent, rampName + " Right Edge", center, rot, new Vector3(x, top, 0f), new Vector3(0.2f, 0.05f, length));
        CreateRampLine(parent, rampName + " Lower Edge", center, rot, new Vector3(0f, top, -z), new Vector3(width, 0.05f, 0.2f));
        CreateRampLine(parent, rampName + " Upper Edge", center, rot, new Vector3(0f, top, z), new Vector3(width, 0.05f, 0.2f));
    }

    private static void CreateRampLine(Transform parent, string name, Vector3 center, Quaternion rot, Vector3 localOffset, Vector3 size)
    {
        // Offsets are given in the ramp's local frame and rotated into the parent's.
        var go = CreateBox(parent, name, center + rot * localOffset, size, GridMaterials.GridLineMaterial, solid: false);
        go.transform.localRotation = rot;
    }

    private static void BuildBoostPads(Transform parent, GridMap map)
    {
        // Six pads lie on the floor; the three at 12.7 sit on the upper deck's north, south and
        // east slabs.
        Vector3[] positions =
        {
            new(-30f, 0f, -30f),
            new(30f, 0f, -30f),
            new(-30f, 0f, 30f),
            new(30f, 0f, 30f),
            new(0f, 0f, -48f),
            new(0f, 0f, 48f),
            new(0f, TopDeckY + DeckThickness * 0.5f, 30f),
            new(0f, TopDeckY + DeckThickness * 0.5f, -30f),
            new(30f, TopDeckY + DeckThickness * 0.5f, 0f),
        };

        foreach (var p in positions)
        {
            CreatePad(parent, "Boost Pad", p, GridMaterials.BoostMaterial);
            // Recorded at surface height, without the small visual lift that CreatePad adds.
            map.BoostPads.Add(p);
        }
    }

    private static void BuildJumpPads(Transform parent, GridMap map)
    {
        Vector3[] positions =
        {
            new(-48f, 0f, 0f),
            new(48f, 0f, 0f),
            new(-20f, 0f, 0f),
            new(20f, 0f, 0f),
        };

        foreach (var p in positions)
        {
            CreatePad(parent, "Jump Pad", p, GridMaterials.JumpMaterial);
            map.JumpPads.Add(p);
        }
    }

    private static void CreatePad(Transform parent, string name, Vector3 position, Material material)
    {
        // A 5.5 square turned 45° about y, so it reads as a diamond, raised by LineSurfaceOffset.
        var go = CreateBox(parent, name, position + new Vector3(0f, LineSurfaceOffset, 0f), new Vector3(5.5f, 0.12f, 5.5f), material, solid: false);
        go.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
    }

    private static void BuildGridLines(Transform parent, float y, float half, float spacing, float hole = 0f)
    {
        const float t = 0.12f;
        // The 0.01 tolerance keeps the last line at +half despite float accumulation; from -70 at
        // spacing 10 this gives 15 lines per axis.
        for (float x = -half; x <= half + 0.01f; x += spacing)
            CreateGridLine(parent, "Grid Line X", new Vector3(x, y, 0f), new Vector3(t, 0.04f, half * 2f), GridMaterials.GridLineMaterial, hole);
        for (float z = -half; z <= half + 0.01f; z += spacing)
            CreateGridLine(parent, "Grid Line Z", new Vector3(0f, y, z), new Vector3(half * 2f, 0.04f, t), GridMaterials.GridLineMaterial, hole);
    }

    private static void BuildMajorGridLines(Transform parent, float y, float half, float spacing, float hole = 0f)
    {
        const float t = 0.24f;
        // Spacing 20 from -70 gives 8 lines per axis; on the upper deck, starting from -40, it
        // gives 5.
        for (float x = -half; x <= half + 0.01f; x += spacing)
            CreateGridLine(parent, "Grid Line Major X", new Vector3(x, y, 0f), new Vector3(t, 0.05f, half * 2f), GridMaterials.GridLineMajorMaterial, hole);
        for (float z = -half; z <= half + 0.01f; z += spacing)
            CreateGridLine(parent, "Grid Line Major Z", new Vector3(0f, y, z), new Vector3(half * 2f, 0.05f, t), GridMaterials.GridLineMajorMaterial, hole);
    }

    // A line that crosses the upper deck's hole is drawn as two runs, one on each side of the hole.
    private static void CreateGridLine(Transform parent, string name, Vector3 center, Vector3 size, Material material, float hole)
    {
        // Orientation comes from the longer horizontal size, and the test uses the line's
        // cross-axis coordinate; with the default hole of 0 every line is drawn whole.
        bool alongZ = size.z > size.x;
        if (Mathf.Abs(alongZ ? center.x : center.z) >= hole)
        {
            CreateBox(parent, name, center, size, material, solid: false);
            return;
        }
        Vector3 axis = alongZ ? Vector3.forward : Vector3.right;
        // Upper deck example: length 80 and hole 13 give run 27 and runSize 80 - 53 = 27, centered
        // at ±26.5, so each run covers 13..40 on its side.
        float run = Vector3.Dot(size, axis) * 0.5f - hole;
        Vector3 runSize = size - axis * (run + 2f * hole);
        CreateBox(parent, name, center + axis * (hole + run * 0.5f), runSize, material, solid: false);
        CreateBox(parent, name, center - axis * (hole + run * 0.5f), runSize, material, solid: false);
    }

    private static void BuildDeckTrim(Transform parent, float y, float half)
    {
        // Trim sits 0.6 inside the deck edge at ±69.4, and each strip is 138.8 long.
        float inset = half - 0.6f;
        float thick = 0.4f;
        CreateBox(parent, "Deck Trim North", new Vector3(0f, y, inset), new Vector3(inset * 2f, 0.06f, thick), GridMaterials.DeckTrimMaterial, solid: false);
        CreateBox(parent, "Deck Trim South", new Vector3(0f, y, -inset), new Vector3(inset * 2f, 0.06f, thick), GridMaterials.DeckTrimMaterial, solid: false);
        CreateBox(parent, "Deck Trim East", new Vector3(inset, y, 0f), new Vector3(thick, 0.06f, inset * 2f), GridMaterials.DeckTrimMaterial, solid: false);
        CreateBox(parent, "Deck Trim West", new Vector3(-inset, y, 0f), new Vector3(thick, 0.06f, inset * 2f), GridMaterials.DeckTrimMaterial, solid: false);
    }

    private static void BuildWallTrim(Transform parent)
    {
        float topY = WallHeight - 0.3f;
        float bottomY = 0.3f;
        // 69.93 keeps the trim 0.07 inside the inner wall faces at ±70.
        float offset = BottomHalf - 0.07f; // just inside each wall's inner face
        BuildWallSideTrim(parent, "Wall Trim North", offset, alongX: true, topY, bottomY);
        BuildWallSideTrim(parent, "Wall Trim South", -offset, alongX: true, topY, bottomY);
        BuildWallSideTrim(parent, "Wall Trim East", offset, alongX: false, topY, bottomY);
        BuildWallSideTrim(parent, "Wall Trim West", -offset, alongX: false, topY, bottomY);
    }

    private static void BuildWallSideTrim(Transform parent, string name, float offset, bool alongX, float topY, float bottomY)
    {
        // Rails run the full 140 of each wall.
        float len = 140f;
        float mid = (topY + bottomY) * 0.5f;
        float height = topY - bottomY;
        const float depth = 0.12f;
        const float barThick = 0.1f;

        Vector3 railSize = alongX ? new Vector3(len, 0.22f, depth) : new Vector3(depth, 0.22f, len);
        Vector3 barSize = alongX ? new Vector3(barThick, height, depth) : new Vector3(depth, height, barThick);

        Vector3 railTop = alongX ? new Vector3(0f, topY, offset) : new Vector3(offset, topY, 0f);
        Vector3 railBottom = alongX ? new Vector3(0f, bottomY, offset) : new Vector3(offset, bottomY, 0f);

        CreateBox(parent, name + " Top Rail", railTop, railSize, GridMaterials.WallTrimMaterial, solid: false);
        CreateBox(parent, name + " Bottom Rail", railBottom, railSize, GridMaterials.WallTrimMaterial, solid: false);

        const int barCount = 14;
        // barCount + 1 = 15 ribs, with t from -1 to 1, placed every 10 units from -70 to 70.
        for (int i = 0; i <= barCount; i++)
        {
            float t = (float)i / barCount * 2f - 1f;
            float along = t * BottomHalf;
            Vector3 barPos = alongX ? new Vector3(along, mid, offset) : new Vector3(offset, mid, along);
            CreateBox(parent, name + " Rib", barPos, barSize, GridMaterials.WallTrimMaterial, solid: false);
        }
    }

    private static void BuildCornerPillars(Transform parent)
    {
        // Four corners and four side midpoints at ±69.4; pillars are centered at half height so
        // their bases rest on y = 0.
        float inset = BottomHalf - 0.6f;
        float pillarHeight = 14f;
        Vector3[] positions =
        {
            new(inset, 0f, inset),
            new(-inset, 0f, inset),
            new(inset, 0f, -inset),
            new(-inset, 0f, -inset),
            new(inset, 0f, 0f),
            new(-inset, 0f, 0f),
            new(0f, 0f, inset),
            new(0f, 0f, -inset),
        };

        foreach (var p in positions)
            CreateBox(parent, "Grid Pillar", new Vector3(p.x, pillarHeight * 0.5f, p.z), new Vector3(0.5f, pillarHeight, 0.5f), GridMaterials.PillarMaterial, solid: false);
    }

    private static void BuildCenterRings(Transform parent, float y)
    {
        BuildRing(parent, new Vector3(0f, y, 0f), radius: 12f, segments: 48, thickness: 0.3f, GridMaterials.GridLineMajorMaterial);
        BuildRing(parent, new Vector3(0f, y, 0f), radius: 7f, segments: 36, thickness: 0.22f, GridMaterials.GridLineMaterial);
    }

    private static void BuildRing(Transform parent, Vector3 center, float radius, int segments, float thickness, Material material)
    {
        // Each segment is a straight chord between consecutive points on the circle; 48 chords
        // approximate the radius-12 ring.
        for (int i = 0; i < segments; i++)
        {
            float a0 = (i / (float)segments) * Mathf.PI * 2f;
            float a1 = ((i + 1) / (float)segments) * Mathf.PI * 2f;
            Vector3 p0 = center + new Vector3(Mathf.Cos(a0) * radius, 0f, Mathf.Sin(a0) * radius);
            Vector3 p1 = center + new Vector3(Mathf.Cos(a1) * radius, 0f, Mathf.Sin(a1) * radius);
            Vector3 mid = (p0 + p1) * 0.5f;
            var segment = p1 - p0;
            float length = segment.magnitude;

            var go = CreateBox(parent, "Center Ring", mid, new Vector3(thickness, 0.05f, length), material, solid: false);
            // Turns the box's z (length) axis along the chord.
            go.transform.localRotation = Quaternion.LookRotation(segment.normalized, Vector3.up);
        }
    }

    private static void BuildHoleFrame(Transform parent)
    {
        float y = TopDeckY + DeckThickness * 0.5f + LineSurfaceOffset + 0.03f;
        float r = HoleHalf + 0.4f; // sits on the upper deck just beyond the hole's edge
        const float t = 0.5f;
        CreateBox(parent, "Hole Frame North", new Vector3(0f, y, r), new Vector3(r * 2f, 0.06f, t), GridMaterials.GridLineMajorMaterial, solid: false);
        CreateBox(parent, "Hole Frame South", new Vector3(0f, y, -r), new Vector3(r * 2f, 0.06f, t), GridMaterials.GridLineMajorMaterial, solid: false);
        CreateBox(parent, "Hole Frame East", new Vector3(r, y, 0f), new Vector3(t, 0.06f, r * 2f), GridMaterials.GridLineMajorMaterial, solid: false);
        CreateBox(parent, "Hole Frame West", new Vector3(-r, y, 0f), new Vector3(t, 0.06f, r * 2f), GridMaterials.GridLineMajorMaterial, solid: false);
    }

    private static void BuildLights(Transform parent)
    {
        Vector3[] positions =
        {
            new(-40f, 28f, -40f),
            new(40f, 28f, -40f),
            new(-40f, 28f, 40f),
            new(40f, 28f, 40f),
            new(0f, 34f, 0f),
        };

        foreach (var p in positions)
        {
            // Five point lights: four over the arena quarters at height 28 and one above the
            // center at 34.
            var lightGo = new GameObject("Grid Light");
            lightGo.transform.SetParent(parent, false);
            lightGo.transform.localPosition = p;

            var light = lightGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.30f, 0.80f, 1.0f);
            light.intensity = 2.2f;
            light.range = 90f;
        }
    }

    private static void BuildSpawnPositions(GridMap map)
    {
        int count = 8;
        float radius = 26f;
        for (int i = 0; i < count; i++)
        {
            // Eight points 45° apart at radius 26, one unit above the floor; i = 0 gives (26, 1,
            // 0) and i = 2 gives (0, 1, 26).
            float angle = (i / (float)count) * Mathf.PI * 2f;
            var p = new Vector3(Mathf.Cos(angle) * radius, 1.0f, Mathf.Sin(angle) * radius);
            map.SpawnPositions.Add(p);
        }
    }

    private static GameObject CreateBox(Transform parent, string name, Vector3 position, Vector3 size, Material material, bool solid)
    {
        // The cube primitive is one unit on each side, so localScale equals the requested size in
        // parent units.
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        // Rotation is reset here; callers that need a rotation set it after this returns.
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = size;

        var renderer = go.GetComponent<MeshRenderer>();
        if (renderer != null && material != null)
            renderer.sharedMaterial = material;

        if (!solid)
        {
            // Non-solid boxes lose their collider and are visual only; Destroy removes it at the
            // end of the frame.
            var col = go.GetComponent<Collider>();
            if (col != null)
                Object.Destroy(col);
        }

        return go;
    }
}
