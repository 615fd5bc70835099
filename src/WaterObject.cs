/*
 * Makes an object float on a procedural wave surface. It follows parent's x and z, and its height
 * is parent's plus shaderStrength times the wave value at the parent's position minus the wave
 * value at the origin. Edit mode previews at the fixed d_time, and play mode uses Time.time.
 * parent must be assigned.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class WaterObject : MonoBehaviour {

	public Transform parent;

	public float shaderStrength;
	public float shaderScale;

	public float d_time;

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

	/// <summary>
	/// Adds the average of three x sines to the average of three z sines, so the result stays
	/// within -2..2. _scale stretches wavelengths and must be nonzero.
	/// </summary>
	private float calculateSurface (float x , float z , float uTime , float _scale) {

		var y = 0f;

		y += (Mathf.Sin (x * 1f / _scale + uTime * 1) + Mathf.Sin (x * 2.3f / _scale + uTime * 1.5f) + Mathf.Sin (x * 3.3f /_scale+ uTime * 0.4f))/3;
		y += (Mathf.Sin (z * 0.2f / _scale + uTime * 1.8f) + Mathf.Sin (z * 1.8f / _scale + uTime* 1.8f) + Mathf.Sin (z * 2.8f / _scale + uTime * 0.8f))/3;
		return y;
	}

	void Update() {
		if (!Application.isPlaying)
		{
			d_debug();
			return;
		}

		// Subtracting the origin's wave value makes the offset zero at x = 0, z = 0.
		transform.position = new Vector3(parent.position.x, parent.position.y + shaderStrength * (calculateSurface(
			parent.position.x, parent.position.z,
			Time.time, shaderScale) - calculateSurface(0, 0, Time.time,shaderScale)), parent.position.z);
	}

	[ContextMenu("Debug")]
	void d_debug () {

		transform.position = new Vector3(parent.position.x, parent.position.y +  shaderStrength * (calculateSurface(
		parent.position.x, parent.position.z,
		d_time,shaderScale) - calculateSurface(0, 0, d_time, shaderScale)), parent.position.z);
	}
}
