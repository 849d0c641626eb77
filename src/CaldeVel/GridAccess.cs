/*
 * Gives the rest of the mod typed read and write access, by field or method name, to members of
 * the game's environment, level generator, run, avatar, valuable, round, loading, module, level
 * point, item and camera classes through Harmony's AccessTools. Every FieldInfo and MethodInfo is
 * looked up once in a static initializer. When a lookup finds nothing, its handle stays null and
 * each helper quietly does nothing or returns a default (null, false, 0 or 0f), so a missing
 * member never throws here. The environment setters write the current, New and Previous copies of
 * a value together, and two game methods are bound to delegates so they can be called directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace Alranix.REPO.TheGrid
{
    internal static class GridAccess
    {
        /// <summary>
        /// Cached field handles, resolved once when the class is first touched; a null entry here
        /// turns every accessor that uses it into a no-op or a default return.
        /// </summary>
        private static readonly FieldInfo EnvironmentSetupDoneField = AccessTools.Field(typeof(EnvironmentDirector), "SetupDone");
        private static readonly FieldInfo EnvironmentMainCameraField = AccessTools.Field(typeof(EnvironmentDirector), "MainCamera");
        private static readonly FieldInfo EnvironmentAmbientColorField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColor");
        private static readonly FieldInfo EnvironmentAmbientColorNewField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorNew");
        private static readonly FieldInfo EnvironmentAmbientColorPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorPrevious");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptation");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationNewField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptationNew");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptationPrevious");
        private static readonly FieldInfo EnvironmentDarkAdaptationLerpField = AccessTools.Field(typeof(EnvironmentDirector), "DarkAdaptationLerp");
        private static readonly FieldInfo EnvironmentFogColorField = AccessTools.Field(typeof(EnvironmentDirector), "FogColor");
        private static readonly FieldInfo EnvironmentFogColorNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogColorNew");
        private static readonly FieldInfo EnvironmentFogColorPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogColorPrevious");
        private static readonly FieldInfo EnvironmentFogStartDistanceField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistance");
        private static readonly FieldInfo EnvironmentFogStartDistanceNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistanceNew");
        private static readonly FieldInfo EnvironmentFogStartDistancePreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistancePrevious");
        private static readonly FieldInfo EnvironmentFogEndDistanceField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistance");
        private static readonly FieldInfo EnvironmentFogEndDistanceNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistanceNew");
        private static readonly FieldInfo EnvironmentFogEndDistancePreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistancePrevious");

        /// <summary>
        /// The generator's playerSpawned field is handled as an int count by the accessors below,
        /// not as a flag.
        /// </summary>
        private static readonly FieldInfo LevelGeneratorAllPlayersReadyField = AccessTools.Field(typeof(LevelGenerator), "AllPlayersReady");
        private static readonly FieldInfo LevelGeneratorEnemyReadyField = AccessTools.Field(typeof(LevelGenerator), "EnemyReady");
        private static readonly FieldInfo LevelGeneratorModulesSpawnedField = AccessTools.Field(typeof(LevelGenerator), "ModulesSpawned");
        private static readonly FieldInfo LevelGeneratorPlayerSpawnedField = AccessTools.Field(typeof(LevelGenerator), "playerSpawned");
        private static readonly FieldInfo RunManagerLevelPreviousField = AccessTools.Field(typeof(RunManager), "levelPrevious");

        private static readonly FieldInfo PlayerAvatarIsDisabledField = AccessTools.Field(typeof(PlayerAvatar), "isDisabled");
        private static readonly FieldInfo PlayerAvatarDeadSetField = AccessTools.Field(typeof(PlayerAvatar), "deadSet");
        private static readonly FieldInfo PlayerAvatarIsLocalField = AccessTools.Field(typeof(PlayerAvatar), "isLocal");
        private static readonly FieldInfo PlayerAvatarIsTumblingField = AccessTools.Field(typeof(PlayerAvatar), "isTumbling");
        private static readonly FieldInfo PlayerAvatarNameField = AccessTools.Field(typeof(PlayerAvatar), "playerName");

        private static readonly FieldInfo ValuableDirectorSetupCompleteField = AccessTools.Field(typeof(ValuableDirector), "setupComplete");
        private static readonly FieldInfo ValuableDirectorValuablesSpawnedField = AccessTools.Field(typeof(ValuableDirector), "valuablesSpawned");
        private static readonly FieldInfo RoundDirectorExtractionPointsField = AccessTools.Field(typeof(RoundDirector), "extractionPoints");
        private static readonly FieldInfo RoundDirectorExtractionPointsCompletedField = AccessTools.Field(typeof(RoundDirector), "extractionPointsCompleted");
        private static readonly FieldInfo RoundDirectorExtractionPointListField = AccessTools.Field(typeof(RoundDirector), "extractionPointList");

        private static readonly FieldInfo LoadingUiLevelAnimationCompletedField = AccessTools.Field(typeof(LoadingUI), "levelAnimationCompleted");

        private static readonly FieldInfo ModuleSetupDoneField = AccessTools.Field(typeof(Module), "SetupDone");
        private static readonly FieldInfo ModuleStartRoomField = AccessTools.Field(typeof(Module), "StartRoom");
        private static readonly FieldInfo ModuleGridXField = AccessTools.Field(typeof(Module), "GridX");
        private static readonly FieldInfo ModuleGridYField = AccessTools.Field(typeof(Module), "GridY");
        private static readonly FieldInfo LevelPointInStartRoomField = AccessTools.Field(typeof(LevelPoint), "inStartRoom");
        private static readonly FieldInfo ItemAttributesHasIconField = AccessTools.Field(typeof(ItemAttributes), "hasIcon");
        private static readonly FieldInfo CameraAimHorizontalField = AccessTools.Field(typeof(CameraAim), "aimHorizontal");
        private static readonly FieldInfo CameraAimVerticalField = AccessTools.Field(typeof(CameraAim), "aimVertical");
        private static readonly FieldInfo CameraAimPlayerAimField = AccessTools.Field(typeof(CameraAim), "playerAim");

        /// <summary>
        /// GenerateDone is resolved by its parameter list, so only the overload taking a single
        /// PhotonMessageInfo is bound.
        /// </summary>
        private static readonly MethodInfo ModuleSetAllChecklistMethod = AccessTools.Method(typeof(Module), "SetAllChecklist");
        private static readonly MethodInfo LevelGeneratorGenerateDoneMethod = AccessTools.Method(typeof(LevelGenerator), "GenerateDone", new[] { typeof(PhotonMessageInfo) });

        /// <summary>
        /// These must stay below the MethodInfo fields: static field initializers run in textual
        /// order, so moving them above would hand CreateDelegate a still-null method and leave the
        /// delegate null for good.
        /// </summary>
        private static readonly ModuleSetAllChecklistDelegate ModuleSetAllChecklistCall = CreateDelegate<ModuleSetAllChecklistDelegate>(ModuleSetAllChecklistMethod);
        private static readonly LevelGeneratorGenerateDoneDelegate LevelGeneratorGenerateDoneCall = CreateDelegate<LevelGeneratorGenerateDoneDelegate>(LevelGeneratorGenerateDoneMethod);

        /// <summary>
        /// The instance comes first in each signature because the delegates are open-instance: the
        /// object to call on is passed as the first argument.
        /// </summary>
        private delegate void ModuleSetAllChecklistDelegate(Module module);
        private delegate void LevelGeneratorGenerateDoneDelegate(LevelGenerator instance, PhotonMessageInfo info);

        /// <summary>
        /// Each of the three fog values is written to its current, New and Previous field, for nine
        /// writes in all. Example: red, 5, 40 puts red in FogColor, FogColorNew and
        /// FogColorPrevious and 5 and 40 in the matching distance fields, so any blend between
        /// Previous and New stays at exactly those values.
        /// </summary>
        public static void SetEnvironmentFog(EnvironmentDirector director, Color color, float startDistance, float endDistance)
        {
            SetField(EnvironmentFogColorField, director, color);
            SetField(EnvironmentFogColorNewField, director, color);
            SetField(EnvironmentFogColorPreviousField, director, color);
            SetField(EnvironmentFogStartDistanceField, director, startDistance);
            SetField(EnvironmentFogStartDistanceNewField, director, startDistance);
            SetField(EnvironmentFogStartDistancePreviousField, director, startDistance);
            SetField(EnvironmentFogEndDistanceField, director, endDistance);
            SetField(EnvironmentFogEndDistanceNewField, director, endDistance);
            SetField(EnvironmentFogEndDistancePreviousField, director, endDistance);
        }

        /// <summary>
        /// Same three-copy pattern as the fog setter, applied to the ambient colour and to the
        /// separate adaptation colour.
        /// </summary>
        public static void SetEnvironmentAmbient(EnvironmentDirector director, Color ambient, Color adaptation)
        {
            SetField(EnvironmentAmbientColorField, director, ambient);
            SetField(EnvironmentAmbientColorNewField, director, ambient);
            SetField(EnvironmentAmbientColorPreviousField, director, ambient);
            SetField(EnvironmentAmbientColorAdaptationField, director, adaptation);
            SetField(EnvironmentAmbientColorAdaptationNewField, director, adaptation);
            SetField(EnvironmentAmbientColorAdaptationPreviousField, director, adaptation);
        }

        /// <summary>
        /// Only the single lerp field is written; it has no New or Previous copy to keep in step.
        /// </summary>
        public static void SetEnvironmentDarkAdaptation(EnvironmentDirector director, float value)
        {
            SetField(EnvironmentDarkAdaptationLerpField, director, value);
        }

        /// <summary>
        /// Returns null when the field is unresolved, the director is null, or the stored value is
        /// not a Camera.
        /// </summary>
        public static Camera GetEnvironmentMainCamera(EnvironmentDirector director)
        {
            return Get<Camera>(EnvironmentMainCameraField, director);
        }

        public static void SetEnvironmentMainCamera(EnvironmentDirector director, Camera camera)
        {
            SetField(EnvironmentMainCameraField, director, camera);
        }

        public static void SetEnvironmentSetupDone(EnvironmentDirector director, bool value)
        {
            SetField(EnvironmentSetupDoneField, director, value);
        }

        public static void SetAllPlayersReady(LevelGenerator generator, bool value)
        {
            SetField(LevelGeneratorAllPlayersReadyField, generator, value);
        }

        /// <summary>
        /// False also covers an unresolved field or a null generator, so callers cannot tell "not
        /// ready" from "not readable".
        /// </summary>
        public static bool GetAllPlayersReady(LevelGenerator generator)
        {
            return GetBool(LevelGeneratorAllPlayersReadyField, generator);
        }

        public static void SetEnemyReady(LevelGenerator generator, bool value)
        {
            SetField(LevelGeneratorEnemyReadyField, generator, value);
        }

        public static void SetModulesSpawned(LevelGenerator generator, int value)
        {
            SetField(LevelGeneratorModulesSpawnedField, generator, value);
        }

        /// <summary>
        /// Writes the int count held in the playerSpawned field; the getter below returns 0 when
        /// the field is unresolved or holds a non-int.
        /// </summary>
        public static void SetPlayerSpawnedCount(LevelGenerator generator, int value)
        {
            SetField(LevelGeneratorPlayerSpawnedField, generator, value);
        }

        public static int GetPlayerSpawnedCount(LevelGenerator generator)
        {
            return GetInt(LevelGeneratorPlayerSpawnedField, generator);
        }

        public static void SetLevelPrevious(RunManager manager, Level level)
        {
            SetField(RunManagerLevelPreviousField, manager, level);
        }

        /// <summary>
        /// These four avatar flags read false for a null avatar, an unresolved field or a non-bool
        /// value.
        /// </summary>
        public static bool GetIsDisabled(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarIsDisabledField, avatar);
        }

        public static bool GetDeadSet(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarDeadSetField, avatar);
        }

        public static bool GetIsLocal(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarIsLocalField, avatar);
        }

        public static bool GetIsTumbling(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarIsTumblingField, avatar);
        }

        /// <summary>
        /// Falls back in three steps: the playerName field, then the GameObject name with the
        /// avatar prefixes cut out, then the literal "RIDER". Example: an empty playerName and an
        /// object named "Player Avatar 3" yields "3".
        /// </summary>
        public static string GetPlayerName(PlayerAvatar avatar)
        {
            if (avatar == null)
            {
                return "RIDER";
            }

            string name = Get<string>(PlayerAvatarNameField, avatar);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            // "Player Avatar " is removed before "PlayerAvatar", so a name with the spaced prefix
            // loses it whole; Trim then drops any space left at either end.
            string objectName = (avatar.gameObject != null ? avatar.gameObject.name : string.Empty)
                .Replace("Player Avatar ", string.Empty)
                .Replace("PlayerAvatar", string.Empty)
                .Trim();
            if (!string.IsNullOrWhiteSpace(objectName))
            {
                return objectName;
            }

            return "RIDER";
        }

        public static void SetValuableSetupComplete(ValuableDirector director, bool value)
        {
            SetField(ValuableDirectorSetupCompleteField, director, value);
        }

        public static void SetValuableValuablesSpawned(ValuableDirector director, bool value)
        {
            SetField(ValuableDirectorValuablesSpawnedField, director, value);
        }

        /// <summary>
        /// Zeroes both extraction counters and empties the existing list in place, so anything
        /// already holding that list sees it cleared; the null-conditional skips the Clear when the
        /// list cannot be read.
        /// </summary>
        public static void ResetRoundExtraction(RoundDirector director)
        {
            SetField(RoundDirectorExtractionPointsField, director, 0);
            SetField(RoundDirectorExtractionPointsCompletedField, director, 0);
            Get<List<GameObject>>(RoundDirectorExtractionPointListField, director)?.Clear();
        }

        public static bool GetLevelAnimationCompleted(LoadingUI ui)
        {
            return GetBool(LoadingUiLevelAnimationCompletedField, ui);
        }

        /// <summary>
        /// The checklist method runs first and is skipped if it was not found; the SetupDone and
        /// StartRoom flags and the grid coordinates are written either way.
        /// </summary>
        public static void ConfigureStartRoomModule(Module module, int gridX, int gridY)
        {
            ModuleSetAllChecklistCall?.Invoke(module);
            SetField(ModuleSetupDoneField, module, true);
            SetField(ModuleStartRoomField, module, true);
            SetField(ModuleGridXField, module, gridX);
            SetField(ModuleGridYField, module, gridY);
        }

        public static void MarkLevelPointInStartRoom(LevelPoint point, bool value)
        {
            SetField(LevelPointInStartRoomField, point, value);
        }

        public static bool GetItemHasIcon(ItemAttributes attributes)
        {
            return GetBool(ItemAttributesHasIconField, attributes);
        }

        /// <summary>
        /// A null camera returns before any work, including building the rotation.
        /// </summary>
        public static void SetCameraHeading(CameraAim cameraAim, float horizontal, float vertical)
        {
            if (cameraAim == null)
            {
                return;
            }

            SetField(CameraAimHorizontalField, cameraAim, horizontal);
            SetField(CameraAimVerticalField, cameraAim, vertical);
            // Euler takes pitch, yaw, roll, so vertical becomes the X rotation and horizontal the
            // Y rotation. Example: horizontal 90 and vertical 10 give Euler(10, 90, 0).
            SetField(CameraAimPlayerAimField, cameraAim, Quaternion.Euler(vertical, horizontal, 0f));
        }

        /// <summary>
        /// Reads 0 when the camera is null, the field is unresolved, or the value is not a float.
        /// </summary>
        public static float GetCameraVertical(CameraAim cameraAim)
        {
            return GetFloat(CameraAimVerticalField, cameraAim);
        }

        /// <summary>
        /// Calls the generator's GenerateDone with a default PhotonMessageInfo; does nothing if
        /// that method was not found.
        /// </summary>
        public static void GenerateDone(LevelGenerator generator)
        {
            LevelGeneratorGenerateDoneCall?.Invoke(generator, default);
        }

        /// <summary>
        /// The "as" cast turns a value of the wrong type into null rather than an exception.
        /// </summary>
        private static T Get<T>(FieldInfo field, object instance) where T : class
        {
            if (field == null || instance == null)
            {
                return null;
            }

            return field.GetValue(instance) as T;
        }

        private static bool GetBool(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
            {
                return false;
            }

            object value = field.GetValue(instance);
            // The pattern match yields false for a null value or any non-bool, and otherwise the
            // stored bool.
            return value is bool b && b;
        }

        private static int GetInt(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
            {
                return 0;
            }

            object value = field.GetValue(instance);
            // A stored value that is not exactly a boxed int reads as 0.
            return value is int i ? i : 0;
        }

        private static float GetFloat(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
            {
                return 0f;
            }

            object value = field.GetValue(instance);
            return value is float f ? f : 0f;
        }

        /// <summary>
        /// No conversion happens here; the boxed value goes straight to FieldInfo.SetValue, which
        /// rejects a type that does not fit the field.
        /// </summary>
        private static void SetField(FieldInfo field, object instance, object value)
        {
            if (field == null || instance == null)
            {
                return;
            }

            field.SetValue(instance, value);
        }

        /// <summary>
        /// Returns null for a missing method so callers can use ?.Invoke. A null target makes
        /// Harmony build an open-instance delegate, and virtualCall true dispatches to an override
        /// on the runtime type.
        /// </summary>
        private static TDelegate CreateDelegate<TDelegate>(MethodInfo method) where TDelegate : Delegate
        {
            if (method == null)
            {
                return null;
            }

            return AccessTools.MethodDelegate<TDelegate>(method, null, true);
        }
    }
}
