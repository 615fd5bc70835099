/*
 * Can render the game camera into a smaller RenderTexture that is shown through a UI texture, and
 * separately rescales the screen resolution. Update polls DebugSettings each frame. A texture
 * downscale above 1 creates the texture, and a change in screen width over downscale either
 * recreates it or, at downscale 1, detaches it.
 */
using UnityEngine;

public class RenderTargetController : MonoBehaviour
{
    public Camera cam_game;
    public Camera cam_render;
    public UITexture uiTex;

    [Space(20)]
    public RenderTexture tex;
    public Vector2 v2_orgScreen;

    [ContextMenu("Enable")]
    public void EnableRenderTarget()
    {
        // The old texture is detached from the camera before Release and Destroy, so the camera is
        // not left pointing at a destroyed texture.
        if (tex != null)
        {
            cam_game.targetTexture = null;
            tex.Release();
            Destroy(tex);
        }

        // RGB565 is used where supported, otherwise the default format; depth bits are 0 either
        // way. For example, 1920x1080 at downscale 2 gives 960x540.
        if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
        {
            tex = new RenderTexture(
                (int) (Screen.width / DebugSettings.Instance.i_textureDownscale),
                (int) (Screen.height / DebugSettings.Instance.i_textureDownscale),
                0,
                RenderTextureFormat.RGB565);
        }
        else
        {
            tex = new RenderTexture(
                (int) (Screen.width / DebugSettings.Instance.i_textureDownscale),
                (int) (Screen.height / DebugSettings.Instance.i_textureDownscale),
                0);
        }
        tex.antiAliasing = 2;

        cam_game.targetTexture = tex;
        cam_render.enabled = true;
        uiTex.mainTexture = tex;
    }

    [ContextMenu("Disable")]
    public void DisableRenderTarget()
    {
        cam_game.targetTexture = null;
        cam_render.enabled = false;
    }

    public void addListeners()
    {
    }

    public void removeListeners()
    {
    }

    private void Awake()
    {
    }

    private void Start()
    {
        addListeners();
        DebugSettings.Instance.f_resDownscale = 1f;
        v2_orgScreen = new Vector2(Screen.width, Screen.height);
    }

    private void OnDestroy()
    {
        removeListeners();
    }

    private void Update()
    {
        if (tex == null && DebugSettings.Instance.i_textureDownscale > 1f)
        {
            EnableRenderTarget();
        }

        if (tex != null)
        {
            // Only the width is compared. On a 1920-wide screen with a 960 texture, changing
            // downscale from 2 to 3 gives 640, so the texture is rebuilt.
            if (tex.width != (int)(Screen.width / DebugSettings.Instance.i_textureDownscale))
            {
                if (DebugSettings.Instance.i_textureDownscale == 1f)
                {
                    DisableRenderTarget();
                }
                else
                {
                    EnableRenderTarget();
                }
            }
        }

        // With 1920x1080 recorded in Start and f_resDownscale at 1.5, the target is 1280x720. It
        // is applied full screen whenever the current resolution differs.
        if (v2_orgScreen.x != 0f)
        {
            if ((int)(v2_orgScreen.x / DebugSettings.Instance.f_resDownscale) != Screen.width ||
                (int)(v2_orgScreen.y / DebugSettings.Instance.f_resDownscale) != Screen.height)
            {
                Screen.SetResolution((int)(v2_orgScreen.x / DebugSettings.Instance.f_resDownscale), (int)(v2_orgScreen.y / DebugSettings.Instance.f_resDownscale), true);
            }
        }
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
    }
}
