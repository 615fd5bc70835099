/*
 * Renders a camera into a half-resolution render texture and gives that texture, plus the full
 * main-camera pixel size, to a list of materials. mainCamera prefers UICamera.mainCamera and falls
 * back to Camera.main. During play, Awake builds the first texture, and Update replaces it and
 * releases the old one whenever the main camera's size changes. Outside play in the editor, Update
 * points the materials at defaultTexture instead.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class UpdateCCMaterial : MonoBehaviour {

    public Camera cam;

    public RenderTexture defaultTexture;

    public List<Material> mats = new List<Material>();

    public Camera mainCamera {
        get {
            if (UICamera.mainCamera == null) return Camera.main;
            return UICamera.mainCamera;
        }
    }

    public bool b_attachToUICam;

    void Awake() {
        if (!Application.isPlaying) return;

        if (mainCamera == null) return;
        // Integer halving means a 1920x1080 main camera gives a 960x540 texture with a 16-bit
        // depth buffer.
        RenderTexture rt = new RenderTexture(mainCamera.pixelWidth/2 ,mainCamera.pixelHeight/2, 16);
        cam.targetTexture = rt;

        for(int i = 0; i < mats.Count; i++) {
            var m = mats[i];
            m.mainTexture = rt;
            m.SetVector("_resolution", new Vector4(mainCamera.pixelWidth, mainCamera.pixelHeight, 0, 0));
        }

        // Only position is copied from the main camera; rotation is left unchanged.
        if (b_attachToUICam) this.transform.position = mainCamera.transform.position;
    }

    public void addListeners() {
       
    }

    public void removeListeners() {

    }

	void Start () {
        addListeners();
	}

    void OnDestroy() {
        removeListeners();
    }

    void Update() {
        if (!Application.isPlaying) {
            if (mats == null) return;
            if (mainCamera == null) return;
            for (int i = 0; i < mats.Count; i++) {
                var m = mats[i];
                m.mainTexture = defaultTexture;
                m.SetVector("_resolution", new Vector4(mainCamera.pixelWidth, mainCamera.pixelHeight, 0, 0));
            }
        } else {
            if (mainCamera == null) return;


            // The check uses the same halved size as creation, so an odd width such as 1921 still
            // matches 960 and does not trigger a rebuild every frame.
            if (cam.targetTexture == null || cam.targetTexture.width != mainCamera.pixelWidth / 2 || cam.targetTexture.height != mainCamera.pixelHeight / 2) {
                RenderTexture old = cam.targetTexture;
                RenderTexture rt = new RenderTexture(mainCamera.pixelWidth / 2, mainCamera.pixelHeight / 2, 16);
                cam.targetTexture = rt;
                if (old != null) {
                    old.Release();
                    Destroy(old);
                }



                for (int i = 0; i < mats.Count; i++) {
                    var m = mats[i];
                    m.mainTexture = rt;
                    m.SetVector("_resolution", new Vector4(mainCamera.pixelWidth, mainCamera.pixelHeight, 0, 0));
                }
            }
        }
    }

    [ContextMenu("Debug")]
    void d_debug() {
        Debug.LogError(Screen.height+ " "+ Screen.width + " "+ cam.pixelHeight + " " + cam.pixelWidth);
    }
}
