// Stand-in for Unity's UI, rendering enums and post-processing stack (UnityEngine.UI,
// UnityEngine.Rendering, UnityEngine.PostProcessing): the fields that the plug-in reads and writes.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public int resizeTextMaxSize = 40;
        public int resizeTextMinSize = 10;
    }

    public class Toggle : Behaviour
    {
        public bool isOn;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        On,
        TwoSided
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    public class DepthOfFieldModel
    {
        public bool enabled;
    }
}
