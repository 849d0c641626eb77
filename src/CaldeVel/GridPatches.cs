/*
 * Harmony patches that steer the game onto the Grid level and swap vanilla behaviour for
 * Grid-specific handling there. Most prefixes first test CaldeVelPlugin.IsGridLevel and return
 * true, letting the original run, when the level is not the Grid. On the Grid they return false to
 * skip the original, often handing back a replacement coroutine through __result. The SetRunLevel
 * postfix picks the Grid level; after that, generation, navmesh checks, environment setup, loading
 * text, item icon lights, player physics, camera heading and tumbling each go through the patches
 * below.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace Alranix.REPO.TheGrid
{
    /// <summary>
    /// Force the Grid level for host and clients in custom runs.
    /// </summary>
    [HarmonyPatch(typeof(RunManager), nameof(RunManager.SetRunLevel))]
    internal static class GridPatchRunManagerSetRunLevel
    {
        /// <summary>
        /// Runs after the game has picked its level and overwrites that choice; if the settings are
        /// missing, the option is off, or GridLevel is null, the game's pick stands.
        /// </summary>
        private static void Postfix(RunManager __instance)
        {
            if (CaldeVelPlugin.Settings == null
                || !CaldeVelPlugin.Settings.ForceGridLevel.Value)
            {
                return;
            }

            if (CaldeVelPlugin.GridLevel == null)
            {
                return;
            }

            __instance.levelCurrent = CaldeVelPlugin.GridLevel;
        }
    }

    [HarmonyPatch(typeof(LevelGenerator), nameof(LevelGenerator.Generate))]
    internal static class GridPatchLevelGeneratorGenerate
    {
        /// <summary>
        /// The caller gets the coroutine from GridRuntime.EnsureHost().GenerateGridLevel in place
        /// of the vanilla generator, and returning false stops the original Generate from running
        /// at all.
        /// </summary>
        private static bool Prefix(LevelGenerator __instance, ref IEnumerator __result)
        {
            if (!CaldeVelPlugin.IsGridLevel(RunManager.instance ? RunManager.instance.levelCurrent : null))
            {
                return true;
            }

            __result = GridRuntime.EnsureHost().GenerateGridLevel(__instance);
            return false;
        }
    }

    [HarmonyPatch(typeof(LevelPoint), nameof(LevelPoint.NavMeshCheck))]
    internal static class GridPatchLevelPointNavMeshCheck
    {
        /// <summary>
        /// On the Grid the vanilla NavMeshCheck never runs; callers receive
        /// GridRuntime.EmptyCoroutine instead.
        /// </summary>
        private static bool Prefix(ref IEnumerator __result)
        {
            if (!CaldeVelPlugin.IsGridLevel(RunManager.instance ? RunManager.instance.levelCurrent : null))
            {
                return true;
            }

            __result = GridRuntime.EmptyCoroutine();
            return false;
        }
    }

    [HarmonyPatch(typeof(EnvironmentDirector), nameof(EnvironmentDirector.Setup))]
    internal static class GridPatchEnvironmentDirectorSetup
    {
        // On the Grid, apply the level's fog and ambient values directly instead of the director's own setup.
        private static bool Prefix(EnvironmentDirector __instance)
        {
            // Unlike the other patches, this reads the level from LevelGenerator.Instance rather
            // than RunManager, and without a generator or level it falls back to the vanilla
            // setup.
            if (!LevelGenerator.Instance)
            {
                return true;
            }

            var level = LevelGenerator.Instance.Level;
            if (!level || !CaldeVelPlugin.IsGridLevel(level))
            {
                return true;
            }

            GridAccess.SetEnvironmentFog(__instance, level.FogColor, level.FogStartDistance, level.FogEndDistance);
            GridAccess.SetEnvironmentAmbient(__instance, level.AmbientColor, level.AmbientColorAdaptation);

            // The same values also go into the global RenderSettings, since the director's own
            // setup, which would normally apply them, is skipped.
            RenderSettings.fogColor = level.FogColor;
            RenderSettings.fogStartDistance = level.FogStartDistance;
            RenderSettings.fogEndDistance = level.FogEndDistance;
            RenderSettings.ambientLight = level.AmbientColor;

            // If the director holds no camera, Camera.main is used and stored back on the
            // director.
            var mainCamera = GridAccess.GetEnvironmentMainCamera(__instance);
            if (!mainCamera)
            {
                mainCamera = Camera.main;
                GridAccess.SetEnvironmentMainCamera(__instance, mainCamera);
            }

            if (mainCamera)
            {
                mainCamera.backgroundColor = RenderSettings.fogColor;
                // The background matches the fog colour and the far clip sits 8 units past the fog
                // end (fog end 60 gives clip 68), so geometry is fully fogged before it is cut
                // off.
                mainCamera.farClipPlane = RenderSettings.fogEndDistance + 8f;
            }

            GridAccess.SetEnvironmentDarkAdaptation(__instance, 0.1f);
            // Setting this flag by hand is needed because returning false skips the original
            // Setup.
            GridAccess.SetEnvironmentSetupDone(__instance, true);
            return false;
        }
    }

    [HarmonyPatch(typeof(LoadingUI), "LevelAnimationStart")]
    internal static class GridPatchLoadingUiLevelAnimationStart
    {
        private static void Postfix(LoadingUI __instance)
        {
            // Apply runs for every level, with isGrid saying which kind; only the Grid gets the
            // text changes below.
            bool isGrid = CaldeVelPlugin.IsGridLevel(LevelGenerator.Instance ? LevelGenerator.Instance.Level : null);
            GridLoadingScreen.Apply(__instance, isGrid);

            if (!isGrid)
            {
                return;
            }

            if (__instance.levelNumberText != null)
            {
                __instance.levelNumberText.text = "ENTER";
                __instance.levelNumberText.color = new Color(0.4f, 0.95f, 1f);
                __instance.levelNumberText.gameObject.SetActive(true);
                // Moving the text to the last sibling draws it above the other children of its UI
                // parent.
                __instance.levelNumberText.transform.SetAsLastSibling();
            }

            if (__instance.levelNameText != null)
            {
                __instance.levelNameText.text = CaldeVelPlugin.GridDisplayName;
                __instance.levelNameText.color = new Color(0.5f, 1f, 0.7f);
                __instance.levelNameText.gameObject.SetActive(true);
                __instance.levelNameText.transform.SetAsLastSibling();
            }
        }
    }

    /// <summary>
    /// On the Grid, replace vanilla's item-light sweep with a hologram-safe version.
    /// </summary>
    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.TurnOffIconLights))]
    internal static class GridPatchItemManagerTurnOffIconLights
    {
        private static bool Prefix(ItemManager __instance, ref IEnumerator __result)
        {
            if (!CaldeVelPlugin.IsGridLevel(
                    RunManager.instance ? RunManager.instance.levelCurrent : null))
            {
                return true;
            }

            __result = SafeTurnOffIconLights(__instance);
            return false;
        }

        /// <summary>
        /// Exits at once when there are no icon lights, and turns them off straight away in the
        /// shop or menu. Otherwise it polls every 0.2 s until generation has finished. It then
        /// keeps polling, pruning destroyed items each pass, until every remaining spawned item
        /// reports an icon. If spawnedItems is null, the lights go off without waiting.
        /// </summary>
        private static IEnumerator SafeTurnOffIconLights(ItemManager itemManager)
        {
            if (itemManager.itemIconLights == null)
            {
                yield break;
            }

            if (SemiFunc.RunIsShop() || SemiFunc.MenuLevel())
            {
                itemManager.itemIconLights.SetActive(false);
                yield break;
            }

            while (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
            {
                yield return new WaitForSeconds(0.2f);
            }

            while (itemManager.spawnedItems != null)
            {
                itemManager.spawnedItems.RemoveAll(
                    (ItemAttributes item) => item == null);

                bool anyPending = false;
                for (int i = 0; i < itemManager.spawnedItems.Count; i++)
                {
                    ItemAttributes item = itemManager.spawnedItems[i];
                    if (item != null && !GridAccess.GetItemHasIcon(item))
                    {
                        anyPending = true;
                        break;
                    }
                }

                if (!anyPending)
                {
                    break;
                }

                yield return new WaitForSeconds(0.2f);
            }

            itemManager.itemIconLights.SetActive(false);
        }
    }

    /// <summary>
    /// While riding the Grid, bikes replace the ball locomotion entirely.
    /// </summary>
    [HarmonyPatch(typeof(PlayerController), "FixedUpdate")]
    internal static class GridPatchPlayerControllerFixedUpdate
    {
        private static bool Prefix(PlayerController __instance)
        {
            var runtime = GridRuntime.Instance;
            if (runtime == null)
            {
                return true;
            }

            // TryDriveLocalPlayer returns true when the runtime has moved the player itself, and
            // then the vanilla FixedUpdate is skipped for that step.
            return !runtime.TryDriveLocalPlayer(__instance);
        }
    }

    /// <summary>
    /// Feed the normal third-person camera our gliding bike direction.
    /// </summary>
    [HarmonyPatch(typeof(CameraAim), "Update")]
    internal static class GridPatchCameraAimUpdate
    {
        /// <summary>
        /// As a postfix this runs after CameraAim's own Update, so the bike heading overrides what
        /// vanilla just set.
        /// </summary>
        private static void Postfix()
        {
            var runtime = GridRuntime.Instance;
            if (runtime != null && runtime.LocalDriving)
            {
                runtime.ApplyCameraHeading();
            }
        }
    }

    /// <summary>
    /// Keep vanilla tumble and impact hurt logic away on the Grid level.
    /// </summary>
    [HarmonyPatch(typeof(PlayerTumble), nameof(PlayerTumble.TumbleRequest))]
    internal static class GridPatchPlayerTumbleRequest
    {
        /// <summary>
        /// Only requests to start tumbling are blocked on the Grid; requests with _isTumbling
        /// false, which end a tumble, always pass through.
        /// </summary>
        private static bool Prefix(bool _isTumbling)
        {
            if (!_isTumbling)
            {
                return true;
            }

            return !CaldeVelPlugin.IsGridLevel(RunManager.instance ? RunManager.instance.levelCurrent : null);
        }
    }

    [HarmonyPatch(typeof(PlayerTumble), nameof(PlayerTumble.ImpactHurtSet))]
    internal static class GridPatchPlayerTumbleImpactHurtSet
    {
        private static bool Prefix()
        {
            // On the Grid the original ImpactHurtSet never runs; elsewhere it runs unchanged.
            return !CaldeVelPlugin.IsGridLevel(RunManager.instance ? RunManager.instance.levelCurrent : null);
        }
    }
}
