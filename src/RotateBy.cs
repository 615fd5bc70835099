/*
 * Turns the object each frame by euler degrees per second on each local axis, scaled by the frame
 * time.
 */
using UnityEngine;

public class RotateBy : MonoBehaviour {

	public Vector3 euler;
	
	// Update is called once per frame
	void Update () {
	
		// Angles are read back from the current rotation each frame, and Unity may report them in
		// a different but equivalent form.
		transform.localRotation = Quaternion.Euler(new Vector3( transform.localRotation.eulerAngles.x + euler.x * Time.deltaTime, transform.localRotation.eulerAngles.y + euler.y * Time.deltaTime, transform.localRotation.eulerAngles.z + euler.z * Time.deltaTime));

	}
}
