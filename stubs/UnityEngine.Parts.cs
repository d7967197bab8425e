// Stand-in for the Unity engine's assets and parts (namespaces UnityEngine, UnityEngine.Events,
// UnityEngine.Scripting): text assets, sprites, textures, clips, materials, renderers, lights,
// animators, particle systems and audio sources. Nothing is drawn or heard; each keeps the state
// the scripts set and read, and an audio source records what it plays.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(byte[] bytes) { _bytes = bytes; }

        public byte[] bytes => _bytes;
        public string text => Encoding.UTF8.GetString(_bytes);
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class AudioClip : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Texture mainTexture;

        public Color GetColor(string propertyName) => _colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        public void SetColor(string propertyName, Color color) => _colors[propertyName] = color;
    }

    public class Renderer : Component
    {
        private Material _material;

        public bool enabled = true;

        /// <summary>The renderer's own material, made on first use.</summary>
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
    }

    public class Light : Behaviour { }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    /// <summary>Plays named states that last one second each; time runs while it is enabled.</summary>
    public class Animator : MonoBehaviour
    {
        private float _normalizedTime;
        public string state = "";
        public float speed = 1f;

        public void Play(string stateName)
        {
            state = stateName;
            _normalizedTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = _normalizedTime };

        private void Update()
        {
            _normalizedTime += Time.deltaTime * speed;
        }
    }

    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }

    /// <summary>Keeps its play state; no particles are simulated, so none are alive.</summary>
    public class ParticleSystem : Component
    {
        private ParticleSystemCullingMode _cullingMode;
        private float _simulationSpeed = 1f;

        public float time;
        public bool isPlaying;
        public int particleCount => 0;

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true) => isPlaying = true;
        public void Pause(bool withChildren = true) => isPlaying = false;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public ParticleSystemCullingMode cullingMode { get => _system._cullingMode; set => _system._cullingMode = value; }
            public float simulationSpeed { get => _system._simulationSpeed; set => _system._simulationSpeed = value; }
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;
        public bool mute;

        /// <summary>Every clip this source has played, in order, for whoever shows the sound.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();

        public void Play() => Played.Add(clip);

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => Played.Add(oneShot);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute { }
}
