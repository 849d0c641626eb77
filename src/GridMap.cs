/*
 * Plain container for the pad, spawn and arena values that GridMapBuilder.Build fills in; the
 * builder leaves both radius fields at their defaults.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.TheGrid;

internal sealed class GridMap
{
    public readonly List<Vector3> BoostPads = new();
    public readonly List<Vector3> JumpPads = new();
    public readonly List<Vector3> SpawnPositions = new();
    public float BoostRadius = 3.2f;
    public float JumpRadius = 3.2f;
    public float ArenaHalfExtent = 70f;
    public float KillFloorY = -25f;
    public float TopDeckY = 12f;
}
