/*
 * Pushes blendColor into the sprite material's _Blend property just before each render. The
 * listener and lifecycle methods are empty.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class SpriteBlendRenderer : MonoBehaviour {

	public Color blendColor;

	private SpriteRenderer spr;
	private int ID;

	public void addListeners( ) {

	}

	public void removeListeners () {

	}

	private void Awake ()
	{
		
	}
	private void Start ()
	{
		addListeners ();
	}
	private void OnDestroy () {
		removeListeners ();
	}

	void OnWillRenderObject()
	{
		if (spr == null) 
		{
			spr = GetComponent<SpriteRenderer> ();
			ID = Shader.PropertyToID ("_Blend");
		}
		// Accessing material creates a per-object copy, so it is used only in play mode.
		if (spr != null && Application.isPlaying)
			spr.material.SetColor (ID,blendColor);
	}

	void Update() {
		
	}

	[ContextMenu("Debug")]
	void d_debug () {


	}
}
