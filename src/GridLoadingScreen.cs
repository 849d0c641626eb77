/*
 * Draws an animated perspective grid as UI Images inside the game's loading UI, and only while
 * Apply is called with a grid level. Apply builds one shared instance on first use, parents it
 * behind the branch that holds the level-name text, and restarts the animation. Each frame Update
 * derives the horizon height, fan spread and scroll phase from unscaled time. It hands these to
 * the horizon, vertical and horizontal updaters, and each of them positions its lines through
 * Place. Every line is an Image on one cached white sprite, so the colour set on the Image is the
 * colour seen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Alranix.REPO.TheGrid;

// A perspective grid that plays behind the level-loading screen. On load the horizon rises into
// place while the vertical lines fan out, and the horizontal lines keep scrolling toward the viewer.
internal sealed class GridLoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Nineteen vertical lines in total: this many on each side plus one down the center.
    /// </summary>
    private const int VerticalLinesPerSide = 9;
    private const int HorizontalLines = 13;
    /// <summary>
    /// Fraction of the root's height, measured up from its bottom edge, at which the horizon
    /// settles once the intro ends.
    /// </summary>
    private const float HorizonFrac = 0.58f;
    /// <summary>
    /// Sets how quickly horizontal lines bunch toward the horizon as depth grows; see
    /// UpdateHorizontals.
    /// </summary>
    private const float DepthScale = 0.55f;
    /// <summary>
    /// Phase units per second, so one full scroll cycle (one line spacing) takes about 3.1 s.
    /// </summary>
    private const float ScrollSpeed = 0.32f;
    private const float IntroDuration = 1.4f;
    /// <summary>
    /// Half-width of the fan at the bottom edge as a multiple of half the screen width, so the
    /// outer lines run off the sides.
    /// </summary>
    private const float BottomSpread = 1.35f;

    private static readonly Color LineColor = new(0.16f, 0.68f, 1f, 1f);
    private static readonly Color HorizonColor = new(0.6f, 0.95f, 1f, 1f);

    /// <summary>
    /// Shared across loads; created on the first grid-level Apply and then only hidden or reused.
    /// </summary>
    private static GridLoadingScreen _instance;
    private static Sprite _sprite;

    private readonly List<Image> _verticals = new();
    private readonly List<Image> _horizontals = new();
    private RectTransform _root;
    private Image _horizon;
    private Image _horizonGlow;
    /// <summary>
    /// Seconds since the last Apply; drives the intro ease.
    /// </summary>
    private float _introTime;
    /// <summary>
    /// Scroll position in [0, 1), wrapped every frame.
    /// </summary>
    private float _phase;

    public static void Apply(LoadingUI ui, bool gridLevel)
    {
        if (!gridLevel)
        {
            // Hides rather than destroys, so the built lines are reused on the next grid level.
            if (_instance != null)
                _instance.gameObject.SetActive(false);
            return;
        }

        if (ui == null)
            return;

        if (_instance == null)
            _instance = Build();
        if (_instance == null)
            return;

        _instance.Reparent(ui);
        _instance.gameObject.SetActive(true);
        // Resetting both makes the rise and fan-out replay on every load.
        _instance._introTime = 0f;
        _instance._phase = 0f;
    }

    private static GridLoadingScreen Build()
    {
        var go = new GameObject("Alranix Grid Loading");
        // Kept out of the hierarchy view and not saved with the scene.
        go.hideFlags = HideFlags.HideAndDontSave;
        var root = go.AddComponent<RectTransform>();
        var screen = go.AddComponent<GridLoadingScreen>();
        screen._root = root;

        // Creation order is sibling order, and UI draws later siblings on top: the glow sits
        // behind, then the horizontals and verticals, and the horizon line is drawn above them
        // all.
        screen._horizonGlow = CreateLine(root, "Horizon Glow");
        for (int i = 0; i < HorizontalLines; i++)
            screen._horizontals.Add(CreateLine(root, "Grid Horizontal"));
        for (int i = 0; i < VerticalLinesPerSide * 2 + 1; i++)
            screen._verticals.Add(CreateLine(root, "Grid Vertical"));
        screen._horizon = CreateLine(root, "Horizon");

        return screen;
    }

    private void Reparent(LoadingUI ui)
    {
        Transform parent = ui.transform;
        _root.SetParent(parent, false);

        // Finds the direct child of the loading UI that contains the level-name text and takes its
        // index, so the grid draws behind that branch; without one, the grid becomes the first
        // sibling, behind everything.
        Transform container = TopLevelContainer(parent, ui.levelNameText != null ? ui.levelNameText.transform : null);
        if (container != null)
            _root.SetSiblingIndex(container.GetSiblingIndex());
        else
            _root.SetAsFirstSibling();

        _root.localScale = Vector3.one;
        _root.localRotation = Quaternion.identity;
        // Stretches the root to fill the parent with zero margins, whatever its previous layout
        // was.
        _root.anchorMin = Vector2.zero;
        _root.anchorMax = Vector2.one;
        _root.pivot = new Vector2(0.5f, 0.5f);
        _root.offsetMin = Vector2.zero;
        _root.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Returns the ancestor of descendant (or descendant itself) whose parent is root; null when
    /// descendant is null or root is not above it.
    /// </summary>
    private static Transform TopLevelContainer(Transform root, Transform descendant)
    {
        if (descendant == null)
            return null;

        var current = descendant;
        while (current.parent != null && current.parent != root)
            current = current.parent;

        return current.parent == root ? current : null;
    }

    void Update()
    {
        if (_root == null)
            return;

        Rect rect = _root.rect;
        float width = rect.width;
        float height = rect.height;
        // Frames where the rect is under one unit in either dimension are skipped entirely, so the
        // intro clock does not advance either.
        if (width < 1f || height < 1f)
            return;

        // Unscaled time keeps the animation moving even when the game's time scale is zero.
        _introTime += Time.unscaledDeltaTime;
        float t = Mathf.Clamp01(_introTime / IntroDuration);
        // Cubic ease-out: t = 0.5 gives 1 - 0.5^3 = 0.875, so most of the motion happens early.
        float ease = 1f - Mathf.Pow(1f - t, 3f);
        _phase = Mathf.Repeat(_phase + Time.unscaledDeltaTime * ScrollSpeed, 1f);

        // Sizes are authored for a height of 1080: a height of 540 gives 0.5, 2160 gives 2, and
        // the result never goes below 0.5.
        float scale = Mathf.Max(0.5f, height / 1080f);
        // Children are anchored at the root's center, so y runs from -height/2 to +height/2.
        float yBottom = -height * 0.5f;
        // At height 1080 the horizon rises from -540 to -540 + 626.4 = 86.4.
        float yHorizon = Mathf.Lerp(yBottom, -height * 0.5f + HorizonFrac * height, ease);
        float floorHeight = yHorizon - yBottom;
        float halfBottom = width * 0.5f * BottomSpread;
        // The fan widens from a quarter to its full width as the intro eases in.
        float spread = 0.25f + 0.75f * ease;

        UpdateHorizon(yHorizon, width, scale, ease);
        UpdateVerticals(yHorizon, yBottom, halfBottom, spread, scale, ease);
        UpdateHorizontals(yHorizon, yBottom, floorHeight, halfBottom, scale, ease);
    }

    private void UpdateHorizon(float yHorizon, float width, float scale, float ease)
    {
        float glowAlpha = 0.22f * ease;
        Place(_horizonGlow, new Vector2(0f, yHorizon), new Vector2(width, 26f * scale), 0f,
            new Color(HorizonColor.r, HorizonColor.g, HorizonColor.b, glowAlpha));
        Place(_horizon, new Vector2(0f, yHorizon), new Vector2(width, 4f * scale), 0f,
            new Color(HorizonColor.r, HorizonColor.g, HorizonColor.b, ease));
    }

    private void UpdateVerticals(float yHorizon, float yBottom, float halfBottom, float spread, float scale, float ease)
    {
        var top = new Vector2(0f, yHorizon);
        for (int i = 0; i < _verticals.Count; i++)
        {
            // Maps i = 0..18 to side -1..1; i = 9 is the center line at 0.
            float side = (i - VerticalLinesPerSide) / (float)VerticalLinesPerSide;
            float x = side * halfBottom * spread;
            var bottom = new Vector2(x, yBottom);
            Vector2 delta = bottom - top;
            float length = delta.magnitude;
            // Each line is a strip lying along x, rotated about its midpoint so that it joins the
            // horizon point to its bottom point.
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            Vector2 mid = (top + bottom) * 0.5f;
            // The center line is fully opaque and the outermost lines fade to 0.6.
            float fade = 1f - 0.4f * Mathf.Abs(side);
            var color = new Color(LineColor.r, LineColor.g, LineColor.b, ease * fade);
            Place(_verticals[i], mid, new Vector2(length, 2.4f * scale), angle, color);
        }
    }

    private void UpdateHorizontals(float yHorizon, float yBottom, float floorHeight, float halfBottom, float scale, float ease)
    {
        for (int i = 0; i < _horizontals.Count; i++)
        {
            // Depth stays in (0, 13] and shrinks as phase grows, so lines move toward the viewer;
            // when phase wraps from near 1 to 0, line i jumps to depth i+1, where line i+1 sat
            // just before, so the wrap is invisible.
            float depth = i + 1 - _phase;
            // Perspective falloff: depth 1 gives 1/1.55 ≈ 0.65, depth 13 about 0.12.
            float nearness = 1f / (1f + depth * DepthScale);
            float y = Mathf.Lerp(yHorizon, yBottom, nearness);
            // At full spread this matches the outer verticals, which reach x =
            // ±halfBottom·nearness at this height.
            float width = 2f * halfBottom * nearness;
            // Near lines are brighter; alpha runs from 0.2 to 1, scaled by the intro ease.
            float alpha = ease * Mathf.Clamp01(0.2f + 0.8f * nearness);
            var color = new Color(LineColor.r, LineColor.g, LineColor.b, alpha);
            Place(_horizontals[i], new Vector2(0f, y), new Vector2(width, (1.4f + 1.6f * nearness) * scale), 0f, color);
        }
    }

    /// <summary>
    /// Because CreateLine sets both anchors to the same point, sizeDelta is the exact size and the
    /// rotation turns about the centered pivot.
    /// </summary>
    private static void Place(Image image, Vector2 position, Vector2 size, float angle, Color color)
    {
        if (image == null)
            return;

        var rt = image.rectTransform;
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        rt.localRotation = Quaternion.Euler(0f, 0f, angle);
        image.color = color;
    }

    private static Image CreateLine(Transform parent, string name)
    {
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);

        var image = go.AddComponent<Image>();
        image.sprite = WhiteSprite();
        image.type = Image.Type.Simple;
        // The lines ignore pointer raycasts, so they do not catch clicks meant for the loading UI.
        image.raycastTarget = false;
        image.color = LineColor;
        return image;
    }

    /// <summary>
    /// Lazily creates one 1×1 white sprite shared by every line; the Image colour then supplies the
    /// whole tint.
    /// </summary>
    private static Sprite WhiteSprite()
    {
        if (_sprite != null)
            return _sprite;

        var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        tex.SetPixel(0, 0, Color.white);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.Apply();
        _sprite = Sprite.Create(tex, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
        return _sprite;
    }
}
