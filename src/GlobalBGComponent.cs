using DG.Tweening;
using UnityEngine;
using Ixnonia;

/// <summary>
/// Background that fades its cloud particles together with the panel alpha.
/// </summary>
public class GlobalBGComponent : GenericMenuViewComponent
{
	[Space(20)]
	public UIPanel panel;


	public ParticleSystem ps_cloud;


	private ParticleSystem.Particle[] m_particles_cloud = null;




	#region Implementation Methods
	void LateUpdate() 
	{
		// Only works while a show or hide tween runs, since particle alpha follows the panel only
		// then.
		if (!(b_tweening || b_tweeningReverse)) return;



		// Initialisation of all arrays is done lazily, so that unless you're 
		// using the effect these arrays are not needed / not allocated.
		if (m_particles_cloud == null || m_particles_cloud.Length < ps_cloud.maxParticles)
		{
			m_particles_cloud = new ParticleSystem.Particle[ps_cloud.maxParticles];
		}

		int count = ps_cloud.GetParticles(m_particles_cloud);

		// Panel alpha 0 to 1 becomes byte 0 to 255, e.g. 0.5 gives 127; only alpha changes, the
		// colour is kept.
		byte a = (byte)(panel.alpha * 255);

		for (int i = 0; i < count; i++) 
		{
			m_particles_cloud[i].startColor = new Color32(m_particles_cloud[i].startColor.r, m_particles_cloud[i].startColor.g, m_particles_cloud[i].startColor.b, a);
		}

		ps_cloud.SetParticles(m_particles_cloud, count);

	}
	#endregion

	#region Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
		
	}
	#endregion
}
