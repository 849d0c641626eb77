// Stand-in for R.E.P.O.'s level directors and UI (EnvironmentDirector, PostProcessing, LevelMusic, ConstantMusic, ValuableDirector, RoundDirector, LoadingUI, ItemManager, ItemAttributes, HUD).
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EnvironmentDirector : MonoBehaviour
{
    public static EnvironmentDirector Instance;

    public bool SetupDone;
    public Camera MainCamera;
    public Color AmbientColor;
    public Color AmbientColorNew;
    public Color AmbientColorPrevious;
    public Color AmbientColorAdaptation;
    public Color AmbientColorAdaptationNew;
    public Color AmbientColorAdaptationPrevious;
    public float DarkAdaptationLerp;
    public Color FogColor;
    public Color FogColorNew;
    public Color FogColorPrevious;
    public float FogStartDistance;
    public float FogStartDistanceNew;
    public float FogStartDistancePrevious;
    public float FogEndDistance;
    public float FogEndDistanceNew;
    public float FogEndDistancePrevious;

    private void Awake()
    {
        Instance = this;
    }

    public void Setup()
    {
        Level level = LevelGenerator.Instance.Level;
        FogColor = level.FogColor;
        FogEndDistance = level.FogEndDistance;
        RenderSettings.fogColor = level.FogColor;
        RenderSettings.fogEndDistance = level.FogEndDistance;
        SetupDone = true;
    }
}

public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Setup does nothing in this stub, while the game's PostProcessing applies the level's color
    /// grading, bloom and vignette values here.
    /// </summary>
    public void Setup()
    {
    }
}

public class LevelMusic : MonoBehaviour
{
    public static LevelMusic instance;

    private void Awake()
    {
        instance = this;
    }

    public void Setup()
    {
    }
}

public class ConstantMusic : MonoBehaviour
{
    public static ConstantMusic instance;

    private void Awake()
    {
        instance = this;
    }

    public void Setup()
    {
    }
}

public class ValuableDirector : MonoBehaviour
{
    public static ValuableDirector instance;

    public bool setupComplete;
    public bool valuablesSpawned;

    private void Awake()
    {
        instance = this;
    }
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;

    public int extractionPoints;
    public int extractionPointsCompleted;
    public List<GameObject> extractionPointList = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }
}

public class LoadingUI : MonoBehaviour
{
    public static LoadingUI instance;

    public TextMeshProUGUI levelNumberText;
    public TextMeshProUGUI levelNameText;
    public bool levelAnimationCompleted;
    private bool _levelAnimationStarted;
    private float _levelAnimationTime;

    private void Awake()
    {
        instance = this;
        RectTransform screen = FullScreen(gameObject.AddComponent<RectTransform>());
        GameObject texts = new GameObject("Level Texts");
        RectTransform container = FullScreen(texts.AddComponent<RectTransform>());
        container.SetParent(screen, false);
        levelNumberText = Text(container, "Level Number");
        levelNameText = Text(container, "Level Name");
    }

    private void Update()
    {
        if (!_levelAnimationStarted && LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
        {
            _levelAnimationStarted = true;
            LevelAnimationStart();
        }
        else if (_levelAnimationStarted)
        {
            _levelAnimationTime += Time.deltaTime;
            if (_levelAnimationTime >= 3f)
            {
                levelAnimationCompleted = true;
                gameObject.SetActive(false);
            }
        }
    }

    private void LevelAnimationStart()
    {
        // The number is fixed in this stub, while the game shows the run's current level number.
        levelNumberText.text = "LEVEL 1";
        levelNameText.text = LevelGenerator.Instance.Level.NarrativeName;
    }

    private static RectTransform FullScreen(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }

    private static TextMeshProUGUI Text(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>().SetParent(parent, false);
        return go.AddComponent<TextMeshProUGUI>();
    }
}

public class ItemManager : MonoBehaviour
{
    public GameObject itemIconLights;
    public List<ItemAttributes> spawnedItems = new List<ItemAttributes>();

    private void Awake()
    {
        itemIconLights = new GameObject("Item Icon Lights");
        itemIconLights.transform.SetParent(transform, false);
        itemIconLights.AddComponent<Light>();
        for (int i = 0; i < 2; i++)
        {
            GameObject item = new GameObject("Item");
            spawnedItems.Add(item.AddComponent<ItemAttributes>());
        }
    }

    private void Start()
    {
        StartCoroutine(TurnOffIconLights());
    }

    public IEnumerator TurnOffIconLights()
    {
        yield return null;
        itemIconLights.SetActive(false);
    }
}

public class ItemAttributes : MonoBehaviour
{
    public bool hasIcon;

    private void Start()
    {
        hasIcon = true;
    }
}

public class HUD : MonoBehaviour
{
    public static HUD instance;

    public bool hidden;

    private void Awake()
    {
        instance = this;
    }

    public void Hide()
    {
        hidden = true;
    }

    public void Show()
    {
        hidden = false;
    }
}
