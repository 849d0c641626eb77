/*
 * Verifies level generation and presentation, with the grid on and off. The grid checks cover the
 * generated hierarchy, the start module, spawn points, player placement, fog and camera look, the
 * loading screen and item icon lights. Each grid test has an off-grid counterpart showing the
 * game's own path still runs, such as NavMesh checks on level points and icon lights going off
 * before generation. Tests wait for LevelGenerator.Instance.Generated before inspecting the scene,
 * then step extra frames for anything that runs after generation.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class LevelTests
{
    [Fact]
    public void TheGridIsGeneratedUnderTheLevelParentAndThePlayerPutOnASpawnPoint()
    {
        Game.Load(grid: true);
        LevelGenerator generator = LevelGenerator.Instance;
        Game.Until(() => generator.Generated);

        // The grid root must be the first child of the level parent, so any object generated ahead
        // of it breaks this lookup.
        Transform root = generator.LevelParent.transform.GetChild(0);
        Assert.Equal("Alranix Grid Root", root.name);
        string[] parts = root.GetComponentsInChildren<Transform>(true).Select(t => t.name).ToArray();
        foreach (string part in new[] { "Bottom Deck", "Top Deck North", "Wall East", "Ramp South", "Boost Pad", "Jump Pad", "Grid Pillar", "Grid Light" })
        {
            Assert.Contains(part, parts);
        }
        // Exactly one Module may exist, and it must already report start room, setup and checklist
        // as done.
        Module module = Assert.Single(root.GetComponentsInChildren<Module>(true));
        Assert.True(module.StartRoom && module.SetupDone && module.ChecklistDone);
        Assert.Equal(8, root.GetComponentsInChildren<SpawnPoint>(true).Length);
        Assert.All(root.GetComponentsInChildren<LevelPoint>(true), p => Assert.True(p.inStartRoom));
        Assert.Equal(2, root.GetComponentsInChildren<LevelPoint>(true).Length);
        // Parts above local height 5 are taken as the top decks.
        Transform[] upper = root.GetComponentsInChildren<Transform>(true).Where(t => t.localPosition.y > 5f).ToArray();
        // A pad's bottom face is its centre height minus half its height scale; three pads must
        // have that bottom at 12.69 or higher, on the upper deck.
        Assert.Equal(3, upper.Count(t => t.name == "Boost Pad" && t.localPosition.y - t.localScale.y * 0.5f >= 12.69f));
        // For each upper grid line, the larger of its x and z inner-edge distances from the centre
        // must be at least 12.99, so no upper line crosses the central opening; for example, a
        // line at x 20 with scale x 14 has an inner edge at 13.
        Assert.All(upper.Where(t => t.name.StartsWith("Grid Line")), l => Assert.True(Mathf.Max(Mathf.Abs(l.localPosition.x) - l.localScale.x * 0.5f, Mathf.Abs(l.localPosition.z) - l.localScale.z * 0.5f) >= 12.99f));
        Assert.True(ValuableDirector.instance.setupComplete && ValuableDirector.instance.valuablesSpawned);
        // The NavMesh must be built from physics colliders rather than render meshes.
        Assert.Equal(UnityEngine.AI.NavMeshCollectGeometry.PhysicsColliders, generator.GetComponent<Unity.AI.Navigation.NavMeshSurface>().useGeometry);
        Assert.Equal(1, generator.playerSpawned);
        Transform player = PlayerController.instance.transform;
        // The player starts at x 26, z 0, facing yaw 90; height is checked only after a second of
        // frames.
        Assert.Equal((26f, 0f, 90f), (player.position.x, player.position.z, Mathf.Round(player.eulerAngles.y)));

        Game.Frames(1f);
        Assert.Equal(GameDirector.gameState.Main, GameDirector.instance.currentState);
        Assert.InRange(PlayerController.instance.transform.position.y, 0.99f, 1.02f);
        // On the grid the level points stay unchecked, whereas the next test shows an ordinary
        // level checking them.
        Assert.All(root.GetComponentsInChildren<LevelPoint>(true), p => Assert.False(p.NavMeshChecked));
    }

    [Fact]
    public void AnotherLevelIsGeneratedAndSetUpByTheGamesOwnCode()
    {
        Game.Load(grid: false);
        LevelGenerator generator = LevelGenerator.Instance;
        // The point exists before generation finishes, so whatever sets NavMeshChecked on it is
        // the game's own setup.
        LevelPoint point = new GameObject("Level Point").AddComponent<LevelPoint>();
        Game.Until(() => generator.Generated);
        Game.Frames(1f);

        // On an ordinary level the only mesh under the level parent is the start room.
        Assert.Equal("Start Room", Assert.Single(generator.LevelParent.transform.GetComponentsInChildren<MeshRenderer>(true)).name);
        Assert.True(point.NavMeshChecked);
        Assert.Equal(Game.Run.levelCurrent.FogColor, EnvironmentDirector.Instance.FogColor);
        // A skybox and a far clip of 1000 show that the grid's camera settings were not applied.
        Assert.Equal((CameraClearFlags.Skybox, 1000f), (Camera.main.clearFlags, Camera.main.farClipPlane));
    }

    [Fact]
    public void TheGridAppliesItsFogAndLookAndRestoresTheLookWhenLeft()
    {
        Game.Load(grid: true);
        Level level = CaldeVelPlugin.GridLevel;
        Game.Until(() => LevelGenerator.Instance.Generated);

        EnvironmentDirector director = EnvironmentDirector.Instance;
        // The fog colour and the previous fog colour are both the level's fog colour, so there is
        // no fade from an older colour; fog runs from 20 to 220.
        Assert.Equal((level.FogColor, level.FogColor, 220f, 20f), (director.FogColor, director.FogColorPrevious, director.FogEndDistanceNew, director.FogStartDistance));
        Assert.Equal((level.AmbientColor, level.AmbientColorAdaptation, 0.1f, true), (director.AmbientColorNew, director.AmbientColorAdaptation, director.DarkAdaptationLerp, director.SetupDone));
        Assert.Equal((level.FogColor, level.AmbientColor, 220f), (RenderSettings.fogColor, RenderSettings.ambientLight, RenderSettings.fogEndDistance));
        Camera camera = Camera.main;
        Assert.Same(camera, director.MainCamera);
        // The camera clears to the fog colour with a far clip of 228, eight units past the fog end
        // at 220.
        Assert.Equal((level.FogColor, 228f, CameraClearFlags.SolidColor), (camera.backgroundColor, camera.farClipPlane, camera.clearFlags));
        Renderer[] renderers = LevelGenerator.Instance.LevelParent.transform.GetComponentsInChildren<Renderer>(true);
        Renderer deck = renderers.First(r => r.name == "Bottom Deck");
        Renderer line = renderers.First(r => r.name == "Grid Line X");
        // Decks cast shadows but grid lines do not; the end of the test expects the line back at
        // On after leaving.
        Assert.Equal((UnityEngine.Rendering.ShadowCastingMode.On, UnityEngine.Rendering.ShadowCastingMode.Off), (deck.shadowCastingMode, line.shadowCastingMode));

        Game.Frames(1f);
        // Switching to the first ordinary level and stepping 0.1 s is what triggers the restore.
        Game.Run.levelCurrent = Game.Run.levels[0];
        Game.Frames(0.1f);
        Assert.Equal((CameraClearFlags.Skybox, UnityEngine.Rendering.ShadowCastingMode.On), (camera.clearFlags, line.shadowCastingMode));
    }

    [Fact]
    public void TheLoadingScreenPlaysThePerspectiveGridBehindTheGridsTitles()
    {
        Game.Load(grid: true);
        LoadingUI ui = LoadingUI.instance;
        Game.Until(() => LevelGenerator.Instance.Generated);
        Game.Frames(0.1f);

        Transform grid = ui.transform.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Alranix Grid Loading");
        Assert.Same(ui.transform, grid.parent);
        Assert.True(grid.gameObject.activeSelf);
        // A lower sibling index is drawn earlier, which places the grid behind the titles'
        // container.
        Assert.True(grid.GetSiblingIndex() < ui.levelNameText.transform.parent.GetSiblingIndex());
        Assert.Equal(("ENTER", "Alranix - The Grid"), (ui.levelNumberText.text, ui.levelNameText.text));
        Image horizon = grid.GetComponentsInChildren<Image>(true).Single(i => i.name == "Horizon");
        Image[] verticals = grid.GetComponentsInChildren<Image>(true).Where(i => i.name == "Grid Vertical").ToArray();
        Image nearest = grid.GetComponentsInChildren<Image>(true).First(i => i.name == "Grid Horizontal");
        float horizonStart = horizon.rectTransform.anchoredPosition.y;
        // These starting values are recorded so the direction of each change can be compared
        // later.
        float spreadStart = verticals[0].rectTransform.sizeDelta.x;

        // By 1.5 s the scroll is running, and the nearest horizontal line must move down over the
        // next 0.3 s.
        Game.Frames(1.5f);
        float scrollStart = nearest.rectTransform.anchoredPosition.y;
        Game.Frames(0.3f);
        Assert.True(nearest.rectTransform.anchoredPosition.y < scrollStart);
        // The horizon must settle at -540 + 0.58 × 1080 = 86.4, within half a unit; it must also
        // have risen from its start and become fully opaque.
        Assert.Equal(-540f + 0.58f * 1080f, horizon.rectTransform.anchoredPosition.y, 0.5f);
        Assert.True(horizon.rectTransform.anchoredPosition.y > horizonStart);
        Assert.True(verticals[0].rectTransform.sizeDelta.x > spreadStart);
        Assert.Equal(1f, horizon.color.a, 0.01f);

        Game.Frames(1.5f);
        // About 3.4 s after generation (0.1 + 1.5 + 0.3 + 1.5) the loading screen must be
        // inactive.
        Assert.False(ui.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AnotherLevelsLoadingScreenKeepsItsTitlesWithoutTheGrid()
    {
        Game.Load(grid: true);
        Game.Until(() => LevelGenerator.Instance.Generated);
        Game.Frames(0.1f);
        // Loading an ordinary level after a grid level checks that neither the grid titles nor the
        // loading grid object carry over.
        Game.Load(grid: false);
        Game.Until(() => LevelGenerator.Instance.Generated);
        Game.Frames(0.1f);

        LoadingUI ui = LoadingUI.instance;
        Assert.Equal(("LEVEL 1", Game.Run.levelCurrent.NarrativeName), (ui.levelNumberText.text, ui.levelNameText.text));
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "Alranix Grid Loading");
    }

    [Fact]
    public void OnTheGridTheIconLightsWaitForGenerationAndEveryItemsIcon()
    {
        Game.Load(grid: true);
        ItemManager items = Object.FindObjectsOfType<ItemManager>().Single();
        // Deactivating one spawned item before generation finishes must keep the icon lights on.
        GameObject late = items.spawnedItems[1].gameObject;
        late.SetActive(false);
        Game.Until(() => LevelGenerator.Instance.Generated);
        Game.Frames(0.5f);
        Assert.True(items.itemIconLights.activeSelf);

        late.SetActive(true);
        Game.Frames(0.5f);
        // Half a second after that item is active again, the lights must be off.
        Assert.False(items.itemIconLights.activeSelf);
    }

    [Fact]
    public void OnAnotherLevelTheIconLightsGoOffTheGamesWay()
    {
        Game.Load(grid: false);
        ItemManager items = Object.FindObjectsOfType<ItemManager>().Single();
        Game.Frames(0.1f);
        // Off the grid the lights must already be off even though generation has not finished.
        Assert.False(LevelGenerator.Instance.Generated);
        Assert.False(items.itemIconLights.activeSelf);
    }
}
