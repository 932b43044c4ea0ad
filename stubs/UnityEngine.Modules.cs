// Stand-in for the engine's smaller modules: UnityEngine.Audio (AudioMixer), UnityEngine.Video
// (VideoPlayer, VideoClip), UnityEngine.UI (RawImage) and UnityEngine.Rendering. The engine and
// its packages cannot be had here; these keep what the game sets.
using System.Collections.Generic;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video {
    public class VideoClip : Object {
        public uint width, height;
    }

    // Preparing finishes at once; nothing is decoded or shown.
    public class VideoPlayer : Behaviour {
        public VideoClip clip;
        public RenderTexture targetTexture;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public void Prepare() { isPrepared = clip != null; }
        public void Play() { isPlaying = isPrepared; }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}

namespace UnityEngine.UI {
    public class RawImage : Behaviour { public Texture texture; }
}

namespace UnityEngine.Rendering {
    // The game imports this namespace without using a member of it.
    public enum ShadowCastingMode { Off, On }
}
