// Stand-in for Unity rendering (renderers, materials, shaders, lights, cameras, render settings, textures, sprites): no drawing, they keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine
{
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1
    }

    public enum LightType
    {
        Spot,
        Point
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unlike Unity, where Find gives null for a shader name it does not know, this stub gives
        /// a new Shader carrying any name it is passed.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public Color color { get; set; } = Color.white;

        public int renderQueue { get; set; } = -1;

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public bool HasProperty(string propertyName)
        {
            // The property name is ignored, unlike Unity, which checks the shader for that
            // property: here the answer is true only when the shader is named "Standard".
            return shader != null && shader.name == "Standard";
        }

        public void SetFloat(string propertyName, float value)
        {
            _properties[propertyName] = value;
        }

        public void SetInt(string propertyName, int value)
        {
            _properties[propertyName] = value;
        }

        public void SetColor(string propertyName, Color value)
        {
            _properties[propertyName] = value;
        }

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            _keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return _keywords.Contains(keyword);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // Unlike Unity, which gives the first enabled camera tagged MainCamera, this stub
                // gives the first Camera found, whatever its tag.
                Camera[] cameras = FindObjectsOfType<Camera>();
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; }

        public float farClipPlane { get; set; } = 1000f;
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; }

        public static Color ambientLight { get; set; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The pixel is dropped here, unlike Unity, which stores it; the constructor likewise keeps
        /// no width, height or format.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // All arguments are ignored, unlike Unity, whose sprite keeps its texture, rect and
            // pivot.
            return new Sprite();
        }
    }
}
