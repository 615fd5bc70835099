/*
 * Drives two randomly chosen blend shapes of the attached skinned mesh in opposite phase, so their
 * weights always sum to 100. Each instance also gets a speed randomized to 80–120% of its set
 * value.
 */
using UnityEngine;

public class JigglyBlendShapeAnimation : MonoBehaviour {

	private SkinnedMeshRenderer smr;

	private int shape1;
	private int shape2;

	public float speed = 3f;

	// Use this for initialization
	private void Start () {
		smr = GetComponent<SkinnedMeshRenderer> ();
		int shapeCount = smr.sharedMesh.blendShapeCount;
		shape1 = Random.Range (0, shapeCount);
		shape2 = Random.Range (0, shapeCount);
		// This rerolls until the two shapes differ. With fewer than two shapes the loop is
		// skipped, because it could never end.
		while (shapeCount > 1 && shape1 == shape2) {
			shape2 = Random.Range (0, shapeCount);
		}
		speed *= Random.Range (0.8f, 1.2f);
	}
	
	// Update is called once per frame
	void Update () {
		// The sine lies in -1..1, so amount spans 0..100. For example, a sine of 0.5 gives weights
		// of 75 and 25.
		float amount = 50f * (Mathf.Sin (Time.time * speed) + 1f);
		smr.SetBlendShapeWeight (shape1, amount);
		smr.SetBlendShapeWeight (shape2, 100f - amount);
	}
}
