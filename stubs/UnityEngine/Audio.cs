// Stand-in for Unity audio and asset bundles: clips keep their samples, sources keep settings and playing state, a bundle file holds one clip named after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    public sealed class AudioClip : Object
    {
        private float[] _samples = new float[0];

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _samples = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, _samples, offsetSamples * channels, System.Math.Min(data.Length, _samples.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(_samples, offsetSamples * channels, data, 0, System.Math.Min(data.Length, _samples.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public float spatialBlend { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public bool isPlaying { get; private set; }

        /// <summary>
        /// No sound is produced and only isPlaying changes. Unlike in Unity, it stays true even
        /// after the clip's length has passed.
        /// </summary>
        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.Play();
            Destroy(go, clip.samples / (float)clip.frequency);
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>
        /// Any existing file gives a bundle holding one empty clip named after the file, whatever
        /// the file contains, whereas Unity reads the bundle's real assets.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }
            string name = System.IO.Path.GetFileName(path);
            AssetBundle bundle = new AssetBundle { name = name };
            bundle._assets[name] = AudioClip.Create(name, 0, 1, 44100, false);
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            return new List<string>(_assets.Keys).ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return _assets.TryGetValue(name, out Object asset) ? asset as T : null;
        }
    }
}
