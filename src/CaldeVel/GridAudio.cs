/*
 * Supplies the grid's sounds: an engine tone and an explosion synthesized in code, and a music
 * clip loaded from an asset bundle next to the plugin. The two generated clips are built on first
 * access and cached in static fields. Music is loaded at most once by InitializeMusic, and
 * MusicClip stays null until that runs and finds a clip. A missing or unreadable bundle only logs
 * a warning.
 */
using System;
using BepInEx.Logging;
using UnityEngine;

namespace Alranix.REPO.TheGrid
{
    internal static class GridAudio
    {
        private const string MusicBundleName = "alranixtronaudio";
        /// <summary>
        /// Used both as each clip's playback rate and to turn seconds into sample counts.
        /// </summary>
        private const int SampleRate = 44100;

        private static AudioClip _engineClip;
        private static AudioClip _explosionClip;
        private static AudioClip _musicClip;
        private static AssetBundle _musicBundle;
        /// <summary>
        /// Set before any loading is tried, so a failed load is never retried.
        /// </summary>
        private static bool _musicInitialized;

        public static AudioClip EngineClip
        {
            get
            {
                // Unity's overloaded equality also treats a destroyed clip as null, so a clip
                // destroyed on unload is rebuilt on the next access.
                if (_engineClip == null)
                {
                    _engineClip = BuildEngineClip();
                }

                return _engineClip;
            }
        }

        public static AudioClip ExplosionClip
        {
            get
            {
                if (_explosionClip == null)
                {
                    _explosionClip = BuildExplosionClip();
                }

                return _explosionClip;
            }
        }

        public static AudioClip MusicClip => _musicClip;

        public static void InitializeMusic(string pluginDirectory, ManualLogSource log)
        {
            if (_musicInitialized)
            {
                return;
            }

            _musicInitialized = true;

            // ResolveMusicPath still returns a path when nothing exists, so the File.Exists check
            // here is what decides whether the bundle is missing.
            string path = ResolveMusicPath(pluginDirectory);
            if (path == null || !System.IO.File.Exists(path))
            {
                log.LogWarning("CaldeVel music bundle (" + MusicBundleName + ") not found beside DLL. The grid will run without music.");
                return;
            }

            _musicBundle = AssetBundle.LoadFromFile(path);
            if (_musicBundle == null)
            {
                log.LogWarning("CaldeVel could not load music bundle at " + path);
                return;
            }

            // The first asset that loads as an AudioClip wins; every asset after it is ignored.
            string[] names = _musicBundle.GetAllAssetNames();
            foreach (string assetName in names)
            {
                AudioClip loaded = _musicBundle.LoadAsset<AudioClip>(assetName);
                if (loaded != null)
                {
                    _musicClip = loaded;
                    break;
                }
            }

            if (_musicClip != null)
            {
                log.LogInfo("CaldeVel loaded music clip \"" + _musicClip.name + "\".");
            }
        }

        public static void PlayExplosion(Vector3 position)
        {
            // Plays at 0.3 volume through a temporary source that Unity places at the given
            // position.
            AudioSource.PlayClipAtPoint(ExplosionClip, position, 0.3f);
        }

        /// <summary>
        /// Tries the plugin folder, its Audio subfolder, then the parent folder, in that order. If
        /// none exists it returns the first candidate so the caller can report it as missing.
        /// </summary>
        private static string ResolveMusicPath(string pluginDirectory)
        {
            string[] candidates =
            {
                System.IO.Path.Combine(pluginDirectory, MusicBundleName),
                System.IO.Path.Combine(pluginDirectory ?? string.Empty, "Audio", MusicBundleName),
                System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pluginDirectory) ?? pluginDirectory ?? string.Empty, MusicBundleName)
            };

            for (int i = 0; i < candidates.Length; i++)
            {
                if (System.IO.File.Exists(candidates[i]))
                {
                    return candidates[i];
                }
            }

            return candidates[0];
        }

        /// <summary>
        /// Builds one second (44100 samples) of mono audio at 70 cycles per second: a sawtooth, a
        /// sine at twice the rate and a sine at half the rate. All three complete whole cycles in
        /// one second (70, 140 and 35), so the end joins the start without a jump when looped.
        /// </summary>
        private static AudioClip BuildEngineClip()
        {
            const int length = SampleRate;
            float[] samples = new float[length];

            float rate = 70f;
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)SampleRate * rate;
                float saw = (t - Mathf.Floor(t)) * 2f - 1f;
                float harmonic = Mathf.Sin(t * Mathf.PI * 2f * 2f) * 0.3f;
                float sub = Mathf.Sin(t * Mathf.PI * 2f * 0.5f) * 0.2f;
                // The mix peaks at 0.5 + 0.3 + 0.2 = 1.0, so the clamp only guards the edge, and
                // the 0.6 factor then sets the final level.
                samples[i] = Mathf.Clamp((saw * 0.5f + harmonic + sub), -1f, 1f) * 0.6f;
            }

            AudioClip clip = AudioClip.Create("AlranixTronEngine", length, 1, SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// 0.7 seconds, or 30870 samples, of noise mixed 70/30 with a 55 Hz sine. The (1 - t)^2.2
        /// envelope falls from 1 to 0; halfway through it is about 0.22.
        /// </summary>
        private static AudioClip BuildExplosionClip()
        {
            const int length = SampleRate * 7 / 10;
            float[] samples = new float[length];

            // A fixed seed gives the same noise, and so the same clip, every time it is built.
            System.Random random = new System.Random(1337);
            for (int i = 0; i < length; i++)
            {
                float t = (float)i / length;
                float envelope = Mathf.Pow(1f - t, 2.2f);
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                float low = Mathf.Sin(i / (float)SampleRate * Mathf.PI * 2f * 55f);
                samples[i] = Mathf.Clamp((noise * 0.7f + low * 0.3f) * envelope, -1f, 1f);
            }

            AudioClip clip = AudioClip.Create("AlranixTronExplosion", length, 1, SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
