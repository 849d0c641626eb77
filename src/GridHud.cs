/*
 * Draws an immediate-mode overlay with a large countdown, a colored banner and a speedometer in
 * miles per hour, and can hide and later restore the game's own HUD. Callers push state through
 * the setters. OnGUI reads that state each time Unity calls it and draws nothing until
 * SetVisible(true). The component lives on a hidden, persistent GameObject, so it survives scene
 * loads.
 */
using UnityEngine;

namespace Alranix.REPO.TheGrid;

internal sealed class GridHud : MonoBehaviour
{
    private string _countdown = string.Empty;
    private string _banner = string.Empty;
    private Color _bannerColor = Color.white;
    private bool _visible;
    /// <summary>
    /// Tracks whether this class hid the game HUD, so ShowRepoHud only undoes a hide that this
    /// class performed.
    /// </summary>
    private bool _repoHudHidden;
    private int _speedMph;

    private GUIStyle? _countdownStyle;
    private GUIStyle? _bannerStyle;
    private GUIStyle? _speedStyle;
    private GUIStyle? _unitStyle;
    private bool _stylesReady;

    public static GridHud Create()
    {
        GameObject go = new("Alranix Grid HUD")
        {
            transform = { parent = null }
        };
        // The object is hidden from the hierarchy, never saved, and kept across scene loads by
        // DontDestroyOnLoad.
        go.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go.AddComponent<GridHud>();
    }

    public void SetVisible(bool visible)
    {
        _visible = visible;
    }

    /// <summary>
    /// The result is rounded to a whole number: 10 m/s × 2.23694 = 22.37, which displays as 22.
    /// </summary>
    public void SetSpeed(float metersPerSecond)
    {
        // Meters per second -> miles per hour.
        _speedMph = Mathf.RoundToInt(metersPerSecond * 2.23694f);
    }

    public void SetCountdown(string text)
    {
        _countdown = text ?? string.Empty;
    }

    public void SetBanner(string text, Color color)
    {
        _banner = text ?? string.Empty;
        _bannerColor = color;
    }

    public void HideRepoHud()
    {
        if (_repoHudHidden)
            return;

        // If no HUD instance exists yet, the flag stays false so that a later call can still hide
        // it.
        if (HUD.instance != null)
        {
            HUD.instance.Hide();
            _repoHudHidden = true;
        }
    }

    public void ShowRepoHud()
    {
        if (!_repoHudHidden)
            return;

        if (HUD.instance != null)
        {
            HUD.instance.Show();
        }

        // The flag is cleared even when no HUD instance exists, so a stale flag cannot block the
        // next HideRepoHud.
        _repoHudHidden = false;
    }

    private void OnGUI()
    {
        if (!_visible)
            return;

        // Styles are built lazily here because GUI.skin can only be used inside OnGUI.
        EnsureStyles();

        float width = Screen.width;
        float height = Screen.height;

        if (!string.IsNullOrEmpty(_countdown))
        {
            // The countdown fills a full-width band from 22% to 62% of the screen height. The
            // banner sits just below it, from 62% to 78%.
            DrawShadowed(new Rect(0f, height * 0.22f, width, height * 0.40f), _countdown, _countdownStyle!, new Color(0.5f, 0.95f, 1.0f));
        }

        if (!string.IsNullOrEmpty(_banner))
        {
            DrawShadowed(new Rect(0f, height * 0.62f, width, height * 0.16f), _banner, _bannerStyle!, _bannerColor);
        }

        // Speedometer overlay, bottom right.
        string speed = _speedMph.ToString();
        // The speedometer is drawn whenever the HUD is visible, even with no countdown or banner.
        DrawShadowed(new Rect(width - 360f, height - 150f, 300f, 110f), speed, _speedStyle!, new Color(0.4f, 0.95f, 1.0f));
        DrawShadowed(new Rect(width - 360f, height - 56f, 300f, 36f), "MPH", _unitStyle!, new Color(0.6f, 0.85f, 1.0f));
    }

    private static void DrawShadowed(Rect rect, string text, GUIStyle style, Color color)
    {
        Color oldColor = GUI.color;
        // A dark, mostly opaque copy offset 3 pixels down and right forms the shadow. GUI.color is
        // restored afterwards so that later GUI calls are not tinted.
        GUI.color = new Color(0f, 0.04f, 0.08f, 0.85f);
        GUI.Label(new Rect(rect.x + 3f, rect.y + 3f, rect.width, rect.height), text, style);
        GUI.color = color;
        GUI.Label(rect, text, style);
        GUI.color = oldColor;
    }

    private void EnsureStyles()
    {
        if (_stylesReady)
            return;

        _countdownStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 180,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter
        };

        _bannerStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 60,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter
        };

        _speedStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 80,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.LowerRight
        };

        _unitStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 28,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.LowerRight
        };

        _stylesReady = true;
    }
}
