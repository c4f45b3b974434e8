// Stand-in for Unity's post-processing package (UnityEngine.PostProcessing): the behaviour, the
// profile with its colour grading and bloom models, and GraphicsUtils.Destroy. Nothing renders.
using System;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public BloomModel bloom = new BloomModel();
    }

    [Serializable]
    public abstract class PostProcessingModel
    {
        public bool enabled;
    }

    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
    }

    [Serializable]
    public class BloomModel : PostProcessingModel
    {
        Settings m_Settings;

        /// <summary>A struct: reading it gives a copy.</summary>
        public Settings settings
        {
            get => m_Settings;
            set => m_Settings = value;
        }

        [Serializable]
        public struct BloomSettings
        {
            public float intensity;
        }

        [Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
        }
    }

    public static class GraphicsUtils
    {
        /// <summary>Destroys the object at once.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                Object.DestroyImmediate(obj);
        }
    }
}
