/*
 * Mirrors a particle system with game objects. One prefab instance is created per possible
 * particle at start. Each frame, the first count instances copy a live particle's position,
 * rotation and size, and the rest have their renderer hidden.
 */
using UnityEngine;

public class ReplicatePrefabAlongParticle : MonoBehaviour
{
	public GameObject prefab;

	private ParticleSystem.Particle[] particles;
	private GameObject[] pool;

	private void Start ()
	{
		particles = new ParticleSystem.Particle[GetComponent<ParticleSystem>().maxParticles];
		pool = new GameObject[GetComponent<ParticleSystem>().maxParticles];
		for (int i = 0; i < GetComponent<ParticleSystem>().maxParticles; i++) {
			pool [i] = Instantiate (prefab);
		}
	}
	
	private void Update ()
	{
		int count = GetComponent<ParticleSystem>().GetParticles (particles);
		for (int i = 0; i < count; i++) 
		{
			pool [i].transform.position = particles[i].position;
			pool [i].transform.localRotation = Quaternion.AngleAxis (particles[i].rotation, particles[i].axisOfRotation);
			pool [i].transform.localScale = Vector3.one * particles [i].size;
			// Instances are only shown or hidden, never destroyed, so the prefab needs a Renderer.
			pool [i].GetComponent<Renderer> ().enabled = true;
		}
		for (int i = count; i < pool.Length; i++) {
			pool [i].GetComponent<Renderer> ().enabled = false;
		}
	}
}
