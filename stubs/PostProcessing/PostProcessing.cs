// Stand-in for Unity's post-processing package and the project's CRT image effect, written for this
// project: they keep their settings, and nothing is rendered.
using System;

namespace UnityEngine.PostProcessing
{
    public class BloomModel
    {
        [Serializable]
        public struct BloomSettings
        {
            public float radius;
        }

        [Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
        }

        public Settings settings;
    }

    public class PostProcessingProfile : Object
    {
        public BloomModel bloom = new BloomModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) { Engine.DestroyNow(obj); }
    }
}

/// <summary>The CRT camera effect: only its weight is kept.</summary>
public class CRTImageEffect : UnityEngine.MonoBehaviour
{
    public float Weight;
}
