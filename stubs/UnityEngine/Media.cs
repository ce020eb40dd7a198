// Stand-in for the Unity engine's rendering, animation and audio parts (no registry serves Unity).
// There is no renderer, animation clip or sound device: materials keep their properties, animators
// their parameters and state, audio sources their clip and playing time; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color> { ["_Color"] = Color.white };

        public Vector2 mainTextureScale = Vector2.one;
        /// <summary>The renderer that made this copy for itself, if one did.</summary>
        internal Renderer owner;

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out float value) ? value : 0f;
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color value) ? value : default;
        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;

        /// <summary>Every property but the name.</summary>
        public void CopyPropertiesFromMaterial(Material source)
        {
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            mainTextureScale = source.mainTextureScale;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int lightmapIndex = -1;
        private Material[] shared = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = (Material[])value.Clone();
        }

        /// <summary>A read makes the renderer's own copy of each material it doesn't own yet, as Unity
        /// does; sharedMaterials read before keep the originals.</summary>
        public Material[] materials
        {
            get
            {
                shared = Array.ConvertAll(shared, m => !m || m.owner == this ? m : new Material(m) { name = m.name + " (Instance)", owner = this });
                return (Material[])shared.Clone();
            }
            set => shared = (Material[])value.Clone();
        }

        public Material material
        {
            get => materials[0];
            set => materials = new[] { value };
        }
    }

    public class Sprite : Object { }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state) { this.state = state; }

        public bool IsName(string name) => name == state;
    }

    /// <summary>Keeps its parameters (a trigger stays set until reset) and a current state.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        private string state = "";

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool value) && value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Plays a clip: isPlaying until the clip's length has passed or it is paused.</summary>
    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        private bool playing;
        private float endTime;

        public bool isPlaying => playing && clip && (loop || Time.time < endTime);

        public void Play()
        {
            playing = true;
            endTime = Time.time + (clip ? clip.length : 0f);
        }

        public void Pause() => playing = false;

        /// <summary>There is no sound device: the sound is logged.</summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log($"sound: {name} plays {(clip ? clip.name : "nothing")}");
    }

    /// <summary>There is no renderer: the particles are never drawn.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration;
        }

        public float duration = 5f;

        public MainModule main => new MainModule { duration = duration };

        public void Simulate(float t) { }
    }

    /// <summary>There is no renderer: nothing to capture.</summary>
    public class ReflectionProbe : Behaviour
    {
        public int RenderProbe() => 0;
    }
}
