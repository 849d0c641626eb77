/*
 * Makes the main camera clear to a solid colour and turns off shadow casting on the emissive
 * renderers under a given root. Each original value is kept in static fields, so Restore undoes
 * exactly those changes and then forgets them. Apply calls Restore first, so a repeated Apply does
 * not lose the first originals, and a second Restore finds nothing left to undo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Alranix.REPO.TheGrid
{
    /// <summary>
    /// The grid's look that the level's own setups leave undone: the camera clears to the fog colour
    /// instead of a skybox, and the arena's glowing strips cast no shadows. Restore puts it all back.
    /// </summary>
    internal static class GridVisuals
    {
        /// <summary>
        /// Only renderers that Apply actually changed are listed, each with the mode it had before,
        /// so Restore puts back whatever that mode was.
        /// </summary>
        private static readonly List<KeyValuePair<Renderer, ShadowCastingMode>> ChangedRenderers = new List<KeyValuePair<Renderer, ShadowCastingMode>>();
        private static Camera _camera;
        private static CameraClearFlags _cameraClearFlags;

        public static void Apply(Transform root)
        {
            Restore();

            Camera camera = Camera.main;
            if (camera != null)
            {
                _camera = camera;
                _cameraClearFlags = camera.clearFlags;
                camera.clearFlags = CameraClearFlags.SolidColor;
            }

            if (root == null)
            {
                return;
            }

            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Material material = renderer.sharedMaterial;
                if (material == null || !material.IsKeywordEnabled("_EMISSION") || renderer.shadowCastingMode == ShadowCastingMode.Off)
                {
                    continue;
                }
                ChangedRenderers.Add(new KeyValuePair<Renderer, ShadowCastingMode>(renderer, renderer.shadowCastingMode));
                renderer.shadowCastingMode = ShadowCastingMode.Off;
            }
        }

        public static void Restore()
        {
            if (_camera != null)
            {
                _camera.clearFlags = _cameraClearFlags;
            }
            _camera = null;

            for (int i = 0; i < ChangedRenderers.Count; i++)
            {
                // A renderer destroyed since Apply compares equal to null in Unity and is skipped.
                if (ChangedRenderers[i].Key != null)
                {
                    ChangedRenderers[i].Key.shadowCastingMode = ChangedRenderers[i].Value;
                }
            }
            ChangedRenderers.Clear();
        }
    }
}
