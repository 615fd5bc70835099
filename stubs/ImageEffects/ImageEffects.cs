// Stand-in for Unity's Standard Assets image effects: there is no renderer here, so the effects keep their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources()
        {
            Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
            return isSupported;
        }

        // Image effects are supported by the headless renderer (which draws nothing).
        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            return true;
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }
    }

    public class BloomOptimized : PostEffectsBase
    {
        [Range(0.0f, 1.5f)] public float threshold = 0.25f;
        [Range(0.0f, 2.5f)] public float intensity = 0.75f;
        [Range(0.25f, 5.5f)] public float blurSize = 1.0f;
        [Range(1, 4)] public int blurIterations = 1;
        public float downsize = 1.0f;

        public override bool CheckResources()
        {
            return CheckSupport(false);
        }
    }
}

// Colour grading through a 3D lookup texture (the legacy global image effect); no lookup is converted here.
public class ColorCorrectionLookup : UnityStandardAssets.ImageEffects.PostEffectsBase
{
    public Texture3D converted3DLut = null;

    public override bool CheckResources()
    {
        return CheckSupport(false);
    }
}
