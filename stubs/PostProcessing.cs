// Stand-in for the post-processing package (UnityEngine.PostProcessing): the behaviour on the
// camera and its profile's bloom, colour grading and depth-of-field settings, which the game
// copies, changes and assigns back. Nothing is rendered; the package cannot be had here.
namespace UnityEngine.PostProcessing {
    public class PostProcessingBehaviour : MonoBehaviour {
        public PostProcessingProfile profile = new PostProcessingProfile();
    }

    public class PostProcessingProfile {
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    public class BloomModel {
        public struct BloomSettings { public float intensity; }
        public struct Settings { public BloomSettings bloom; }
        public Settings settings;
    }

    public class ColorGradingModel {
        public struct BasicSettings { public float temperature; }
        public struct Settings { public BasicSettings basic; }
        public Settings settings;
    }

    public class DepthOfFieldModel {
        public struct Settings { public float focusDistance; }
        public Settings settings;
    }
}
