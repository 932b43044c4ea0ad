// Stand-in for the engine's rendering, audio and effect components (UnityEngine: Mesh, MeshFilter,
// MeshRenderer, Material, Texture, Texture2D, RenderTexture, Light, Camera, Animator, AudioClip,
// AudioSource, ParticleSystem). Nothing is drawn or heard: they keep the state the game sets,
// audio plays for its clip's length, and particles move and expire. The engine cannot be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Imitates the engine's render, audio and effect components. A mesh's arrays are plain fields
    /// here that hand out the stored array, while the engine's getters return copies.
    /// </summary>
    public class Mesh : Object {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public int[] triangles;
    }

    /// <summary>
    /// Reading mesh here does not give each filter its own copy of a shared mesh, unlike the
    /// engine's getter.
    /// </summary>
    public class MeshFilter : Component { public Mesh mesh; }

    public class Material : Object {
        public Texture mainTexture;
        [NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name) { this.name = name; }
        public Material(Material source) {
            name = source.name;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
        }
        public void SetFloat(string property, float value) { floats[property] = value; }
    }

    public class MeshRenderer : Component {
        public Material sharedMaterial;
        // As in the engine, the first read of material gives this renderer a copy of its own.
        [NonSerialized] Material own;
        public Material material {
            get {
                if (own == null && sharedMaterial != null) own = new Material(sharedMaterial);
                return own;
            }
            set { sharedMaterial = value; own = null; }
        }
        public Material[] materials => material == null ? new Material[0] : new[] { material };
    }

    public class Texture : Object {
        public int width, height;
    }
    public enum TextureFormat { ARGB32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Point }
    public class Texture2D : Texture {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        readonly Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = false) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        /// <summary>
        /// Coordinates out of range throw or land on another row here, while the engine clamps or
        /// repeats them by wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
        public void Apply() { }
    }
    public class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Light : Behaviour {
        public float spotAngle = 30f;
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class Camera : Behaviour { public float fieldOfView = 60f; }

    public class Animator : Behaviour {
        public float speed = 1f;
        // Stand-in only: the state and normalized time last played.
        public int stateHash;
        public float normalizedTime;
        public void Play(int stateNameHash, int layer, float normalizedTime) {
            stateHash = stateNameHash;
            this.normalizedTime = normalizedTime;
        }
        // FNV-1a over the characters: the same string always gives the same hash.
        public static int StringToHash(string name) {
            uint h = 2166136261u;
            foreach (char c in name) { h ^= c; h *= 16777619u; }
            return (int)h;
        }
    }

    public class AudioClip : Object {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour, ITicked {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        [NonSerialized] float played = -1f;
        public bool isPlaying => played >= 0f;
        public void Play() { played = clip != null ? 0f : -1f; }
        public void Stop() { played = -1f; }
        void ITicked.Tick() {
            if (played < 0f) return;
            // Pitch is ignored here, so a clip always ends after its length, while in the engine
            // pitch 2 ends it in half that time.
            played += Time.unscaledDeltaTime;
            if (played >= clip.length) played = loop ? played - clip.length : -1f;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmitting }

    public class ParticleSystem : Component, ITicked {
        public struct Particle {
            public Vector3 position, velocity;
            public float remainingLifetime;
        }
        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public int maxParticles => system.maxParticles;
        }
        // Stand-in settings: particles leave the system's origin along its local forward axis.
        public int maxParticles = 100;
        public float emissionRate = 30f;
        public float startSpeed = 2f;
        public float startLifetime = 2f;
        /// <summary>
        /// Emission starts only on Play here, while the engine's default playOnAwake starts it by
        /// itself.
        /// </summary>
        [NonSerialized] bool emitting;
        [NonSerialized] float toEmit;
        [NonSerialized] readonly List<Particle> particles = new List<Particle>();

        public MainModule main => new MainModule(this);
        public bool isPlaying => emitting || particles.Count > 0;
        public void Play() { emitting = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) { emitting = false; }
        public int GetParticles(Particle[] into) {
            int n = Math.Min(into.Length, particles.Count);
            particles.CopyTo(0, into, 0, n);
            return n;
        }
        public void SetParticles(Particle[] from, int count) {
            particles.Clear();
            for (int i = 0; i < count; i++) if (from[i].remainingLifetime > 0f) particles.Add(from[i]);
        }
        void ITicked.Tick() {
            float dt = Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--) {
                Particle p = particles[i];
                p.position += p.velocity * dt;
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
            if (!emitting) return;
            for (toEmit += emissionRate * dt; toEmit >= 1f && particles.Count < maxParticles; toEmit -= 1f)
                particles.Add(new Particle { velocity = Vector3.forward * startSpeed, remainingLifetime = startLifetime });
            toEmit = Math.Min(toEmit, 1f);
        }
    }

    public class TextMesh : Component { public string text; }
}
