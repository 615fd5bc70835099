/*
 * Pushes a color-correction lookup texture and its sampling constants into a material each frame
 * and keeps the renderer drawn late. An inspector command rebuilds listed mesh filters as flat
 * quads.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorCorrectionLookup_Plane : MonoBehaviour {

    public ColorCorrectionLookup lookup;
    public Material material;
    public Renderer rend;
    public List<MeshFilter> l_meshes = new List<MeshFilter>();

    public void addListeners() {

    }

    public void removeListeners() {
    
    }

    void Awake() {
        
    }

	void Start () {
        addListeners();
	}

    void OnDestroy() {
        removeListeners();
    }

    void Update() {
        // For a lookup width of 16, _Scale is 15/16 and _Offset is 1/32, so x*_Scale+_Offset maps
        // 0 and 1 onto the first and last texel centers, 1/32 and 31/32.
        int LUT_SIZE_ = lookup.converted3DLut.width;
        material.SetFloat("_Scale", (LUT_SIZE_ - 1.0F) / (1.0F * LUT_SIZE_));
        material.SetFloat("_Offset", 1.0F / (2.0F * LUT_SIZE_));
        material.SetTexture("_ClutTex", lookup.converted3DLut);
        rend.sortingOrder = 1000;
    }

    [ContextMenu("Debug")]
    void d_debug() {
        for(int i = 0; i < l_meshes.Count; i++) {
            l_meshes[i].mesh = CreateMesh(5f,5f);
            l_meshes[i].transform.localRotation = Quaternion.Euler(0, 0, 90);
        }
    }

    Mesh CreateMesh(float width, float height) {

        Mesh m_mesh = new Mesh();
        m_mesh.name = "ScriptedMesh";
        // The quad spans twice width by twice height and is centered, so width 5 runs from -5 to
        // 5; UV u follows the y axis and v follows the x axis.
        m_mesh.vertices = new Vector3[] {
                new Vector3(-width, -height, 0.01f),
                new Vector3(width, -height, 0.01f),
                new Vector3(width, height, 0.01f),
                new Vector3(-width, height, 0.01f)
            };
        m_mesh.uv = new Vector2[] {
                new Vector2 (0, 0),
                new Vector2 (0, 1),
                new Vector2(1, 1),
                new Vector2 (1, 0)
            };
        m_mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        m_mesh.RecalculateNormals();
        return m_mesh;
    }

}
