// Stand-in for R.E.P.O.'s level assets: Level with the settings a level carries, LevelValuables, LevelAmbience and PrefabRef.
using System.Collections.Generic;
using UnityEngine;

public class PrefabRef
{
}

public class LevelAmbience : ScriptableObject
{
}

public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny;
    public List<PrefabRef> small;
    public List<PrefabRef> medium;
    public List<PrefabRef> big;
    public List<PrefabRef> wide;
    public List<PrefabRef> tall;
    public List<PrefabRef> veryTall;
}

public class Level : ScriptableObject
{
    public string NarrativeName = string.Empty;
    public int ModuleAmount = 6;
    public int PassageMaxAmount = 2;
    public bool HasEnemies = true;
    public Sprite LoadingGraphic01;
    public Sprite LoadingGraphic02;
    public Sprite LoadingGraphic03;
    public PrefabRef ConnectObject;
    public PrefabRef BlockObject;
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
    public List<LevelAmbience> AmbiencePresets = new List<LevelAmbience>();
    public Color FogColor = Color.black;
    public float FogStartDistance;
    public float FogEndDistance = 60f;
    public Color AmbientColor = Color.black;
    public Color AmbientColorAdaptation = Color.black;
    public float ColorTemperature;
    public Color ColorFilter = Color.white;
    public float BloomIntensity;
    public float BloomThreshold;
    public Color VignetteColor = Color.black;
    public float VignetteIntensity;
    public float VignetteSmoothness;
    public string DiscordIcon = string.Empty;
}
