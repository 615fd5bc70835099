/*
 * A camera effect that renders each frame into a temporary texture scaled down by downsize, then
 * draws it to the screen through pass 0 of fastBloomMaterial. OnPreRender acquires the texture and
 * makes it the camera target. OnPostRender clears the target, blits, and releases the texture, so
 * the two must run as a pair every frame. On unsupported platforms the texture is copied to the
 * screen without the material.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    [RequireComponent (typeof(Camera))]
    [AddComponentMenu ("Image Effects/Canvas")]
    
	public class CanvasFilter : PostEffectsBase
    {
        public enum BlurType
        {
            Standard = 0,
            Sgx = 1,
        }

        public enum Resolution
        {
            Low = 0,
            High = 1,
        }
        
        [Range(0.0f, 1.5f)]
        public float threshold = 0.25f;
        [Range(0f, 2.5f)]
        public float intensity = 0.75f;
        [Range(0.25f, 5.5f)]
        public float blurSize = 1.0f;
        [Range(1, 4)]
        public int blurIterations = 1;

        public float downsize = 1.0f;

        public BlurType blurType = BlurType.Standard;
        public Resolution resolution = Resolution.Low;
        
        public Shader fastBloomShader = null;
        public Material fastBloomMaterial = null;
        
        public Camera cam = null;
        RenderTexture myRenderTexture;

        public override bool CheckResources () {
            // Support is checked without requiring a depth texture.
            CheckSupport (false);
            if (!isSupported)
                ReportAutoDisable ();
            return isSupported; 
        }

        void OnDisable () {
        }
        
        void OnPreRender()
        {
            if (cam==null) {
                cam = GetComponent<Camera>();
            }
           
            // A 1920x1080 camera with downsize 2 gets a 960x540 texture, and a downsize below 1
            // enlarges it. The result must be nonzero.
            myRenderTexture = RenderTexture.GetTemporary((int)(cam.pixelWidth / downsize), (int)(cam.pixelHeight / downsize), 0);
            cam.targetTexture = myRenderTexture;


        }
        void OnPostRender()
        {
            // The target must be cleared first so that blitting to null writes to the screen.
            cam.targetTexture = null;
          
            if (CheckResources() == false)
            {
                Graphics.Blit(myRenderTexture, null);
                RenderTexture.ReleaseTemporary(myRenderTexture); 
           
                return;
            }

           
            int divider = resolution == Resolution.Low ? 8 : 2;
            float widthMod = resolution == Resolution.Low ? 0.25f : 1.0f;  
            
            myRenderTexture.filterMode = FilterMode.Bilinear;
            int rtW = myRenderTexture.width / divider;
            int rtH = myRenderTexture.height / divider;

            RenderTexture lrt = RenderTexture.GetTemporary (rtW, rtH, 0, myRenderTexture.format);
            lrt.filterMode = FilterMode.Bilinear;
            // A null destination draws straight to the screen using pass 0 of the material.
            Graphics.Blit(myRenderTexture, null,  fastBloomMaterial, 0);
          
            RenderTexture.ReleaseTemporary (lrt);
            // The texture is released every frame, and OnPreRender fetches a fresh one on the next
            // frame.
            RenderTexture.ReleaseTemporary( myRenderTexture);      
        }
    }
}
