/*
 * Builds the Standard-shader materials for the Grid level: a shared set of level materials that
 * EnsureCreated makes once and keeps in static properties, plus per-colour trail, cap and bike
 * materials made fresh on each call. Three private builders set the Standard shader's blend state
 * by hand: opaque metallic, alpha-blended transparent (glass only raises gloss and metal on top of
 * it), and additive emissive, where only the emission colour shows. Rider colours come from a
 * fixed eight-entry palette read through RiderColor. The static properties stay null until
 * EnsureCreated has run, so callers must call it before reading them.
 */
using UnityEngine;

namespace Alranix.REPO.TheGrid
{
    /// <summary>
    /// Hologram style: near-black strips glowing electric blue, semi-transparent walls
    /// with a bright glowing rim, and glossy metallic riders.
    /// </summary>
    internal static class GridMaterials
    {
        public static Material DeckMaterial { get; private set; }
        public static Material DeckTrimMaterial { get; private set; }
        public static Material GridLineMaterial { get; private set; }
        public static Material GridLineMajorMaterial { get; private set; }
        public static Material WallMaterial { get; private set; }
        public static Material WallTrimMaterial { get; private set; }
        public static Material RampMaterial { get; private set; }
        public static Material BoostMaterial { get; private set; }
        public static Material JumpMaterial { get; private set; }
        public static Material PillarMaterial { get; private set; }

        /// <summary>
        /// Fixed rider palette; RiderColor wraps around it, so index 9 gives 9 % 8 = 1, the orange
        /// entry.
        /// </summary>
        private static readonly Color[] RiderColors =
        {
            new Color(0.15f, 0.85f, 1f),  // cyan
            new Color(1f, 0.45f, 0.1f),   // orange
            new Color(0.35f, 1f, 0.4f),   // green
            new Color(1f, 0.2f, 0.55f),   // pink
            new Color(0.85f, 0.4f, 1f),   // violet
            new Color(1f, 0.92f, 0.2f),   // yellow
            new Color(0.3f, 0.55f, 1f),   // blue
            new Color(1f, 0.3f, 0.25f)    // red
        };

        public static void EnsureCreated()
        {
            // DeckMaterial acts as the "already built" flag: every property is assigned in one
            // pass below, so a non-null deck means the whole set exists and repeat calls return
            // without making new materials.
            if (DeckMaterial != null)
            {
                return;
            }

            // Near-black albedo with high metallic and gloss, so the deck shows reflections rather
            // than its own colour.
            DeckMaterial = CreateOpaqueMetallic(new Color(0.004f, 0.006f, 0.009f, 1f), 0.9f, 0.94f);
            DeckTrimMaterial = CreateAdditive(new Color(0.25f, 0.9f, 1f), 5f);

            GridLineMaterial = CreateAdditive(new Color(0.2f, 0.85f, 1f), 3.6f);
            GridLineMajorMaterial = CreateAdditive(new Color(0.5f, 0.97f, 1f), 6.5f);

            // The wall base alpha is 0.2, so under alpha blending about 80% of what lies behind
            // shows through, while the emission gives the glow.
            WallMaterial = CreateGlass(new Color(0.04f, 0.22f, 0.42f, 0.2f), new Color(0.12f, 0.6f, 0.95f), 1.6f);
            WallTrimMaterial = CreateAdditive(new Color(0.3f, 0.85f, 1f), 6f);

            RampMaterial = CreateOpaqueMetallic(new Color(0.006f, 0.009f, 0.013f, 1f), 0.85f, 0.9f);
            BoostMaterial = CreateAdditive(new Color(1f, 0.8f, 0.12f), 6f);
            JumpMaterial = CreateAdditive(new Color(1f, 0.22f, 0.6f), 6f);
            PillarMaterial = CreateAdditive(new Color(0.25f, 0.85f, 1f), 4.5f);
        }

        public static Color RiderColor(int index)
        {
            // C# remainder keeps the sign of the dividend, so -3 % 8 would be -3 and index outside
            // the array; negative indices are clamped to the first colour.
            if (index < 0)
            {
                index = 0;
            }

            return RiderColors[index % RiderColors.Length];
        }

        /// <summary>
        /// Each call returns a new alpha-blended Material with emission at three times the full
        /// rider colour, then overrides the gloss and metal values that CreateTransparent set.
        /// </summary>
        public static Material CreateTrailMaterial(Color color)
        {
            var glow = color;
            glow.a = 0.5f; // strong core so every rider reads under alpha blending
            var material = CreateTransparent(glow, color, 3f);

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0.85f);
            }

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0.3f);
            }

            return material;
        }

        /// <summary>
        /// A weaker, matte version of the trail material: lower alpha (0.4), emission strength 2.6,
        /// and gloss and metal both zeroed.
        /// </summary>
        public static Material CreateTrailBodyMaterial(Color color)
        {
            var glow = color;
            glow.a = 0.4f;
            var material = CreateTransparent(glow, color, 2.6f);

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0f);
            }

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0f);
            }

            return material;
        }

        public static Material CreateTrailCapMaterial(Color color)
        {
            return CreateAdditive(color, 6f);
        }

        /// <summary>
        /// _Mode and the blend settings are left at the shader's defaults, so the bike renders
        /// opaque; emission is 3.2 times the colour, only when the shader has an emission property.
        /// </summary>
        public static Material CreateBikeMaterial(Color color)
        {
            var material = new Material(Shader.Find("Standard"));
            material.color = color;

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0.55f);
            }

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0.85f);
            }

            if (material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", color * 3.2f);
                material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            }

            return material;
        }

        /// <summary>
        /// _Mode 0 is the Standard shader's Opaque setting, but that property alone does not change
        /// rendering, so the blend factors (One/Zero), depth writing and alpha keywords are set to
        /// match. A renderQueue of -1 makes Unity use the shader's own queue.
        /// </summary>
        private static Material CreateOpaqueMetallic(Color color, float metallic, float glossiness)
        {
            var material = new Material(Shader.Find("Standard"));
            material.SetFloat("_Mode", 0f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            material.SetInt("_ZWrite", 1);
            material.DisableKeyword("_ALPHATEST_ON");
            material.DisableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = -1;
            material.color = color;

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", metallic);
            }

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", glossiness);
            }

            return material;
        }

        /// <summary>
        /// _Mode 3 is the Standard shader's Transparent setting; source-alpha blending, no depth
        /// writes and queue 3000 (Transparent) are set explicitly to match it. Emission is only
        /// switched on when emissionStrength is above zero; with zero or less the material is plain
        /// tinted glass. Example: CreateTrailMaterial passes strength 3, so a colour of (1, 0.45,
        /// 0.1) gives emission (3, 1.35, 0.3).
        /// </summary>
        public static Material CreateTransparent(Color baseColor, Color emissionColor, float emissionStrength)
        {
            var material = new Material(Shader.Find("Standard"));
            material.SetFloat("_Mode", 3f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = 3000;
            material.color = baseColor;

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0.6f);
            }

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0.1f);
            }

            if (emissionStrength > 0f && material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", emissionColor * emissionStrength);
                material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            }

            return material;
        }

        /// <summary>
        /// Runs CreateTransparent first and then overwrites its gloss of 0.6 and metal of 0.1 with
        /// 0.92 and 0.25, so the order of these steps matters.
        /// </summary>
        private static Material CreateGlass(Color baseColor, Color emissionColor, float emissionStrength)
        {
            var material = CreateTransparent(baseColor, emissionColor, emissionStrength);

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0.92f);
            }

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0.25f);
            }

            return material;
        }

        /// <summary>
        /// One/One blending adds each pixel's output onto what is already drawn. The black albedo
        /// and zero gloss and metal leave the emission as the only visible term, so the material
        /// looks like pure light. Queue 3100 draws it after alpha-blended materials at 3000.
        /// Emission is enabled unconditionally. Example: the deck trim (0.25, 0.9, 1) at strength 5
        /// gives HDR emission (1.25, 4.5, 5).
        /// </summary>
        private static Material CreateAdditive(Color glow, float strength)
        {
            var material = new Material(Shader.Find("Standard"));
            material.SetFloat("_Mode", 3f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = 3100;
            material.color = new Color(0f, 0f, 0f, 1f);

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", 0f);
            }

            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0f);
            }

            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", glow * strength);
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;

            return material;
        }
    }
}
