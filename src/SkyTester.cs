/*
 * A test harness for a two-texture sky blend material on the attached sprite. Each l_values entry
 * pairs with a texture: x is the starting pivot height, y the tweened end height, z the softness,
 * and a positive w enables middle_tex. Play sets up the material, then tweens the pivot from x to
 * y.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class SkyTester : MonoBehaviour {

	public List<Vector4> l_values;
	public List<Texture2D> l_tex;
	public float f_current;

	[Space (20)]
	public int i_set;

	public float f_animTime = 3;
	public float f_waitTime = 1;

	private Material _mat;

	/// <summary>
	/// Outside play mode this edits the shared material asset. In play mode it caches a per-object
	/// instance.
	/// </summary>
	public Material mat {

		get { 

			if (!Application.isPlaying)
			return GetComponent<SpriteRenderer>().sharedMaterial;

			if  (_mat == null)
				_mat = GetComponent<SpriteRenderer>().material;

			return _mat; }

	}

	public void SetMaterial( int _index ) {

		mat.SetTexture("_MainTexA",l_tex[_index]);
		// The index wraps, so with 3 textures, index 2 blends into texture 0.
		mat.SetTexture("_MainTexB",l_tex[(_index+1)%l_tex.Count]);
		mat.SetVector("_Pivot",new Vector4 (0.5f, l_values[_index].x,0,0));
		mat.SetFloat ("_SoftnessAB",l_values [_index].z);

		if (l_values [_index].w > 0)
			mat.EnableKeyword ("middle_tex");
		else
			mat.DisableKeyword ("middle_tex");

		mat.SetVector("_Pivot",new Vector4 (0.5f, l_values[_index].x,0,0));

	}

	public void UpdateMaterial ( float _y ) {
		mat.SetVector("_Pivot",new Vector4 (0.5f, _y,0,0));

	}

	public void Play(int _index) {

		SetMaterial (_index);

		DOTween.To (_x =>
		{
			f_current = _x;
			UpdateMaterial ( _x);
		}, l_values[_index].x,l_values[_index].y ,f_animTime);

	}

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

	void Update() {
		
	}

	[ContextMenu("Debug")]
	void d_debug () {

		DOTween.Kill ("test");
		SetMaterial (0);

		// Each step waits f_animTime plus f_waitTime, which lets one tween finish before the next
		// Play. The "test" id lets a rerun kill the previous sequence.
		var s = DOTween.Sequence ();
		s.AppendInterval (f_animTime+ f_waitTime);
		s.SetId ("test");

		for (int i =0 ; i <  l_values.Count; i ++)
		{
			int _i = i;
			s.AppendCallback (delegate {
				Play (_i);
			});
			s.AppendInterval (f_animTime + f_waitTime);
		}

	}

	[ContextMenu("Debug Set")]
	void d_set () {

		SetMaterial (i_set);

	}
}
