/*
 * Keeps two cloud particle systems tinted to match the sky: every frame it reads the back and
 * front cloud tints from sky and writes them as the start colour of every live particle.
 * ExecuteInEditMode makes Update run in the editor too, so the clouds follow the sky while a scene
 * is edited.
 */
using UnityEngine;
using DG.Tweening;

[ExecuteInEditMode]
public class CloudAnimation : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    public UIGradientAnimation sky;
    public ParticleSystem ps_back;
    public ParticleSystem ps_front;

    [Space(20)]
    public Color currentTint;
    public Color currentTint_front;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    /// <summary>
    /// Particle buffers reused across frames, so each frame only copies particles instead of
    /// allocating new arrays.
    /// </summary>
    private ParticleSystem.Particle[] m_particles_back;
    private ParticleSystem.Particle[] m_particles_front;

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"

    #endregion

    #region "Protected: Functions"

    #endregion

    #region "Private: Functions"

    private void Awake()
    {

    }

    private void Start()
    {
        this.addListeners();
    }

    void OnDestroy()
    {
        this.removeListeners();
    }

    void Update()
    {
        // A buffer is reallocated only when it is missing or smaller than maxParticles; raising
        // maxParticles from 100 to 200 grows it once, while lowering it keeps the larger array.
        if (m_particles_front == null || m_particles_front.Length < ps_front.maxParticles)
        {
            m_particles_front = new ParticleSystem.Particle[ps_front.maxParticles];
        }

        if (m_particles_back == null || m_particles_back.Length < ps_back.maxParticles)
        {
            m_particles_back = new ParticleSystem.Particle[ps_back.maxParticles];
        }

        currentTint_front = sky.currentCloudTint_front;
        int numParticlesAlive_front = ps_front.GetParticles(m_particles_front);
        for (int i = 0; i < numParticlesAlive_front; i++)
        {
            m_particles_front[i].startColor = currentTint_front;
        }
        // Only the first numParticlesAlive_front entries are written back, so unused buffer slots
        // never become particles.
        ps_front.SetParticles(m_particles_front, numParticlesAlive_front);

        currentTint = sky.currentCloudTint;
        int numParticlesAlive = ps_back.GetParticles(m_particles_back);
        for (int i = 0; i < numParticlesAlive; i++)
        {
            m_particles_back[i].startColor = currentTint;
        }
        ps_back.SetParticles(m_particles_back, numParticlesAlive);
    }



    public void addListeners()
    {

    }
    public void removeListeners()
    {

    }

    [ContextMenu("Debug")]
    private void d_debug()
    {

    }

    #endregion

    #region "Getter or Setter: Functions"

    #endregion
}
