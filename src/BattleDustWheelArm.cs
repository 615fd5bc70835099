/*
 * Spins a single arm to a goal angle in two phases, and returns true from the per-frame call once
 * it has come to rest. In the first phase, velocity follows a gain curve scaled by the start
 * velocity. The second phase begins once the arm is more than 180 degrees away from the goal. In
 * that phase, the angle is interpolated toward the goal along a two-key curve built at the moment
 * of the switch. The caller sets the goal, calls _Start, then calls _Update each frame. Particle
 * emission is scaled by the current velocity relative to the start velocity.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleDustWheelArm : MonoBehaviour
{
    #region wheel behavior public
    public Transform l_armBase;
    public float f_goalAngle;
    public List<ParticleSystem> l_vfx_arm;
    public TrailRenderer trail_arm;
    #endregion

    #region wheel behavior private
    /// <summary>
    /// When set, _SetGoal mirrors the requested angle as 360 minus the angle.
    /// </summary>
    public bool b_useAsBoard;

    [Space(20)]
    public float m_wheelAngle;
    public float m_velocity;

    [Space(20)]
    public AnimationCurve curve_gainVelocity;
    public float f_gainVelocityTime;

    [Space(20)]
    public bool m_b_gainingVelocity;
    public float m_gainTimer;
    public float f_startVelocity;

    [Space(20)]
    public bool m_b_dampingVelocity;

    [Space(20)]
    public AnimationCurve curve_decel;
    public float m_f_decelCurveStart;
    public float m_f_decelTimer;
    public float f_decelTime;

    public bool b_ended;
    #endregion

    /// <summary>
    /// Holds the emission rate of each arm particle system as captured by _Start, index for index
    /// with l_vfx_arm, so _Update can scale from it.
    /// </summary>
    public List<float> m_l_orgArmVFXEmission = new List<float>();

    public bool _Update()
    {
        if (m_b_gainingVelocity)
        {
            m_gainTimer += Time.deltaTime;

            m_velocity = curve_gainVelocity.Evaluate(m_gainTimer / f_gainVelocityTime) * f_startVelocity;
            m_wheelAngle += m_velocity * Time.deltaTime;

            if (m_gainTimer >= f_gainVelocityTime)
            {
                // The gain phase ends only when the wrapped current angle and the wrapped goal are
                // more than 180 degrees apart; until then this branch keeps running each frame
                // with the timer past the gain time.
                if (Mathf.Abs(Mathf.Abs(m_wheelAngle % 360) - Mathf.Abs(f_goalAngle % 360)) > 180)
                {
                    m_gainTimer = 0;
                    // Restarts the angle at 360 times the decel time plus the wrapped angle, so
                    // the slowdown covers extra full turns above the goal, for example decel time
                    // 3 and angle 725 give 1080 + 5 = 1085.
                    m_wheelAngle = m_f_decelCurveStart = (360 * f_decelTime) + (m_wheelAngle % 360);
                    m_f_decelTimer = 0;

                    m_b_gainingVelocity = false;
                    m_b_dampingVelocity = true;

                    Keyframe[] _keys = new Keyframe[2];
                    Debug.Log(m_velocity + " " + (m_f_decelCurveStart - f_goalAngle));
                    // The first key's out tangent is velocity divided by the remaining distance,
                    // so the angle's rate at the handoff equals the current velocity; for example
                    // 600 / (1085 - 90) is about 0.60.
                    _keys[0] = new Keyframe(0, 1, 0, m_velocity/(m_f_decelCurveStart - f_goalAngle));
                    // The key value 0 at the decel time puts the arm exactly on the goal when the
                    // timer runs out.
                    _keys[1] = new Keyframe(f_decelTime, 0);

                    curve_decel = new AnimationCurve(_keys);
                }
            }
        }
        else if (m_b_dampingVelocity)
        {
            m_f_decelTimer += Time.deltaTime;

            float _lerp = curve_decel.Evaluate(m_f_decelTimer);
            float _prevAngle = m_wheelAngle;
            // A curve value of 1 gives the start angle and 0 gives the goal.
            m_wheelAngle = f_goalAngle + (m_f_decelCurveStart - f_goalAngle) * _lerp;
            // Velocity is recovered from the frame's angle change so the emission scaling below
            // keeps tracking the slowdown.
            m_velocity = (m_wheelAngle - _prevAngle) / Time.deltaTime;

            if (m_f_decelTimer >= f_decelTime)
            {
                m_b_dampingVelocity = false;
                b_ended = true;
                
                for (int _i = 0; _i < l_vfx_arm.Count; _i++)
                    l_vfx_arm[_i].enableEmission = false;

                trail_arm.enabled = false;
            }
        }

        l_armBase.localRotation = Quaternion.Euler(0, 0, m_wheelAngle);
        if (m_b_gainingVelocity || m_b_dampingVelocity)
        {
            for (int _i = 0; _i < l_vfx_arm.Count; _i++)
            {
                // For example, an original rate of 20 at velocity 300 against a start velocity of
                // 600 gives 10.
                l_vfx_arm[_i].emissionRate = m_l_orgArmVFXEmission[_i] * m_velocity / f_startVelocity;
            }
        }

        // Stays true after the end until _Start clears it.
        return b_ended;
    }

    /// <summary>
    /// Emission rates must be captured here before _Update rescales them; calling this mid-run
    /// records whatever rates _Update last set.
    /// </summary>
    public void _Start(AnimationCurve _curve_gainVelocity, float _f_startVelocity, float _f_gainVelocityTime, float _f_decelTime)
    {
        m_l_orgArmVFXEmission.Clear();
        for (int _i = 0; _i < l_vfx_arm.Count; _i++)
        {
            m_l_orgArmVFXEmission.Add(l_vfx_arm[_i].emissionRate);
            l_vfx_arm[_i].Play(true);
            l_vfx_arm[_i].enableEmission = false;
        }
        trail_arm.enabled = false;

        b_ended = false;

        m_b_gainingVelocity = true;
        m_gainTimer = 0;
        m_b_dampingVelocity = false;
        m_wheelAngle = 0;
        m_velocity = 0;

        curve_gainVelocity = _curve_gainVelocity;
        f_startVelocity = _f_startVelocity;
        f_gainVelocityTime = _f_gainVelocityTime;
        f_decelTime = _f_decelTime;

        for (int _i = 0; _i < l_vfx_arm.Count; _i++)
            l_vfx_arm[_i].enableEmission = true;

        trail_arm.enabled = true;
    }

    /// <summary>
    /// Must be set before the gain phase ends, since that check and the curve both read the goal.
    /// </summary>
    public void _SetGoal(float _angle)
    {
        if (b_useAsBoard)
            f_goalAngle = 360 - _angle;
        else
            f_goalAngle = _angle;
    }

    #region Inherited
    public void addListeners()
    {
    }
    public void removeListeners()
    {
    }
    void Awake()
    {
    }
    void Start()
    {
        addListeners();
    }
    void OnDestroy()
    {
        removeListeners();
    }
    void Update()
    {
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
