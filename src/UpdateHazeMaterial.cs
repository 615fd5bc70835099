/*
 * During play, binds a screen-sized camera render texture to one material and passes the screen
 * size as _resolution. Outside play in the editor, Update fills an empty material texture with
 * defaultTexture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UpdateHazeMaterial : MonoBehaviour {

    public Camera cam;

    public Material mat;

    public RenderTexture defaultTexture;

    void Awake() {
        if (!Application.isPlaying) return;

        // The texture is created once at full screen size, so a later screen resize is not
        // followed.
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 16);
        cam.targetTexture = rt;
        mat.mainTexture = rt;
        mat.SetVector("_resolution", new Vector4(Screen.width, Screen.height, 0, 0));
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
        if (!Application.isPlaying && mat.mainTexture == null) {
            mat.mainTexture = defaultTexture;
        }
    }

    [ContextMenu("Debug")]
    void d_debug() {
    }
}
