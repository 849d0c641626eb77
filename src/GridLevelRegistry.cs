/*
 * Builds and registers an empty custom level through REPOLib. The Level asset has no modules, no
 * enemies and empty valuable lists, with a dark blue fog, ambient and post-processing look. It is
 * wrapped in a LevelContent whose module lists are all empty. Private LevelContent fields are
 * written through Harmony field references created once for the class, and Level fields are set by
 * name through reflection. RegisterGridLevel returns the created Level so callers can keep a
 * reference to it.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Alranix.REPO.TheGrid;

internal static class GridLevelRegistry
{
    /// <summary>
    /// Each FieldRef is a delegate that returns a reference to a private LevelContent field, so
    /// assigning to its result writes that field directly.
    /// </summary>
    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, Level> LevelContentLevelRef =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, Level>("_level");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentStartRoomsRef =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_startRooms");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesNormal1Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesNormal1");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesNormal2Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesNormal2");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesNormal3Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesNormal3");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesPassage1Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesPassage1");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesPassage2Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesPassage2");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesPassage3Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesPassage3");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesDeadEnd1Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesDeadEnd1");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesDeadEnd2Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesDeadEnd2");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesDeadEnd3Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesDeadEnd3");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesExtraction1Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesExtraction1");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesExtraction2Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesExtraction2");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, List<GameObject>> LevelContentModulesExtraction3Ref =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, List<GameObject>>("_modulesExtraction3");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, GameObject> LevelContentConnectObjectRef =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, GameObject>("_connectObject");

    private static readonly AccessTools.FieldRef<REPOLib.Objects.Sdk.LevelContent, GameObject> LevelContentBlockObjectRef =
        AccessTools.FieldRefAccess<REPOLib.Objects.Sdk.LevelContent, GameObject>("_blockObject");

    public static Level RegisterGridLevel()
    {
        Level level = ScriptableObject.CreateInstance<Level>();
        level.name = CaldeVelPlugin.GridLevelName;
        level.NarrativeName = CaldeVelPlugin.GridDisplayName;

        LevelValuables levelValuables = ScriptableObject.CreateInstance<LevelValuables>();
        levelValuables.name = "Valuables - CaldeVel";
        // Every size category gets an empty list rather than null, so the preset holds no entries
        // and none of its lists is null.
        levelValuables.tiny = new List<PrefabRef>();
        levelValuables.small = new List<PrefabRef>();
        levelValuables.medium = new List<PrefabRef>();
        levelValuables.big = new List<PrefabRef>();
        levelValuables.wide = new List<PrefabRef>();
        levelValuables.tall = new List<PrefabRef>();
        levelValuables.veryTall = new List<PrefabRef>();

        // Fields are set by name and silently skipped when missing or of another type, so each
        // value must match the field's declared type exactly. For example, 20f only lands in a
        // float field, and ModuleAmount's 0 only in an int field.
        SetLevelField(level, "ModuleAmount", 0);
        SetLevelField(level, "PassageMaxAmount", 0);
        SetLevelField(level, "HasEnemies", false);
        SetLevelField(level, "ValuablePresets", new List<LevelValuables> { levelValuables });
        SetLevelField(level, "AmbiencePresets", new List<LevelAmbience>());
        SetLevelField(level, "FogColor", new Color(0.010f, 0.020f, 0.050f));
        SetLevelField(level, "FogStartDistance", 20f);
        SetLevelField(level, "FogEndDistance", 220f);
        SetLevelField(level, "AmbientColor", new Color(0.040f, 0.120f, 0.220f));
        SetLevelField(level, "AmbientColorAdaptation", new Color(0.010f, 0.040f, 0.080f));
        SetLevelField(level, "ColorTemperature", -12f);
        SetLevelField(level, "ColorFilter", new Color(0.70f, 0.92f, 1.0f, 1f));
        SetLevelField(level, "BloomIntensity", 7.5f);
        SetLevelField(level, "BloomThreshold", 0.7f);
        SetLevelField(level, "VignetteColor", new Color(0.010f, 0.020f, 0.050f, 1f));
        SetLevelField(level, "VignetteIntensity", 0.36f);
        SetLevelField(level, "VignetteSmoothness", 0.8f);
        SetLevelField(level, "DiscordIcon", "level");

        // These are filled only when they are null and of a class type, so any later read of them
        // finds an object instead of null.
        EnsureLevelFieldInstance(level, "LoadingGraphic01");
        EnsureLevelFieldInstance(level, "LoadingGraphic02");
        EnsureLevelFieldInstance(level, "LoadingGraphic03");
        EnsureLevelFieldInstance(level, "ConnectObject");
        EnsureLevelFieldInstance(level, "BlockObject");

        REPOLib.Objects.Sdk.LevelContent content = ScriptableObject.CreateInstance<REPOLib.Objects.Sdk.LevelContent>();
        content.name = "CaldeVel Content";
        // The content points back to the level, and every module list is assigned an empty list
        // rather than left unset.
        LevelContentLevelRef(content) = level;
        LevelContentStartRoomsRef(content) = new List<GameObject>();
        LevelContentModulesNormal1Ref(content) = new List<GameObject>();
        LevelContentModulesNormal2Ref(content) = new List<GameObject>();
        LevelContentModulesNormal3Ref(content) = new List<GameObject>();
        LevelContentModulesPassage1Ref(content) = new List<GameObject>();
        LevelContentModulesPassage2Ref(content) = new List<GameObject>();
        LevelContentModulesPassage3Ref(content) = new List<GameObject>();
        LevelContentModulesDeadEnd1Ref(content) = new List<GameObject>();
        LevelContentModulesDeadEnd2Ref(content) = new List<GameObject>();
        LevelContentModulesDeadEnd3Ref(content) = new List<GameObject>();
        LevelContentModulesExtraction1Ref(content) = new List<GameObject>();
        LevelContentModulesExtraction2Ref(content) = new List<GameObject>();
        LevelContentModulesExtraction3Ref(content) = new List<GameObject>();
        LevelContentConnectObjectRef(content) = null!;
        LevelContentBlockObjectRef(content) = null!;

        // Registration comes last, after the level and its content are fully populated.
        REPOLib.Modules.Levels.RegisterLevel(content);
        return level;
    }

    private static void SetLevelField(Level level, string fieldName, object? value)
    {
        FieldInfo? field = AccessTools.Field(typeof(Level), fieldName);
        // Null values are skipped as well, so this helper can never clear a field.
        if (field == null || value == null)
            return;

        // IsInstanceOfType checks the runtime type of the value, boxed for value types, against
        // the field type. On a mismatch it returns without writing.
        if (!field.FieldType.IsInstanceOfType(value))
            return;

        field.SetValue(level, value);
    }

    private static void EnsureLevelFieldInstance(Level level, string fieldName)
    {
        FieldInfo? field = AccessTools.Field(typeof(Level), fieldName);
        if (field == null)
            return;

        // Value types and strings are left alone; only reference types other than string get a
        // placeholder object.
        if (!field.FieldType.IsClass || field.FieldType == typeof(string))
            return;

        // An existing value is never replaced.
        if (field.GetValue(level) != null)
            return;

        // GetUninitializedObject allocates without running any constructor, so every field of the
        // new object holds its default value. This also works for types that have no public
        // parameterless constructor.
        object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(field.FieldType);
        field.SetValue(level, instance);
    }
}
