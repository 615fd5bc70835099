/*
 * Rotates a wheel board to a goal angle in three phases. First, velocity rises along a gain curve.
 * Next, velocity falls at a flat rate toward a floor. Last, a generated curve eases the angle onto
 * the goal. _Start resets all state, and _Update advances whichever phase flag is set and applies
 * the angle to the parent transform. Another component reads the phase flags, timers and velocity
 * each frame to drive its own effects and detect b_finished.
 */
using UnityEngine;

public class WheelBoardController : MonoBehaviour
{
    public float f_goalAngle;

    [Space(20)]
    public Transform trans_parent;

    [Space(20)]
    public AnimationCurve curve_gainVelocity;
    public float f_gainVelocityInterval;
    public float f_gainFinalVelocity;
    //Gain velocity along with above params
    [Space(5)]
    public bool b_gainVelocity;
    public float f_gainVelocityTimer;

    [Space(20)]
    public bool b_loseVelocity_flat;
    public float f_loseVelocity_flat;
    public float f_loseFinalVelocity_flat;

    [Space(20)]
    public AnimationCurve curve_loseVelocity_curve;
    public float f_loseVelocityInterval_curve;
    /// <summary>
    /// Divided by the curve interval to give the switch threshold used in the flat phase.
    /// </summary>
    public float f_minTangentNormalized_loseVelocity_curve = -3.45f;
    [Space(5)]
    public float f_loseVelocityStartAngle_curve;
    public bool b_loseVelocity_curve;
    public float f_loseVelocityTimer_curve;

    [Space(20)]
    public float f_angle;
    public float f_velocity;

    public bool b_finished;

    public void _Start(float _f_goalAngle, AnimationCurve _curve_gainVelocity, float _f_gainVelocityTime, float _f_gainFinalVelocity, float _f_loseVelocity_flat, float _f_loseFinalVelocity_flat, float _f_loseVelocityTime_curve)
    {
        b_finished = false;

        curve_gainVelocity = _curve_gainVelocity;

        b_gainVelocity = true;
        f_gainVelocityTimer = 0;
        f_gainVelocityInterval = _f_gainVelocityTime;
        f_gainFinalVelocity = _f_gainFinalVelocity;

        b_loseVelocity_flat = false;
        f_loseVelocity_flat = _f_loseVelocity_flat;
        f_loseFinalVelocity_flat = _f_loseFinalVelocity_flat;

        b_loseVelocity_curve = false;
        f_loseVelocityTimer_curve = 0;
        f_loseVelocityInterval_curve = _f_loseVelocityTime_curve;

        f_angle = 0;
        f_velocity = 0;

        f_goalAngle = _f_goalAngle;
    }

    public void _Update()
    {
        if (b_gainVelocity)
        {
            f_gainVelocityTimer += Time.deltaTime;

            f_velocity = curve_gainVelocity.Evaluate(f_gainVelocityTimer / f_gainVelocityInterval) * f_gainFinalVelocity;
            f_angle += f_velocity * Time.deltaTime;

            if (f_gainVelocityTimer >= f_gainVelocityInterval)
            {
                b_gainVelocity = false;
                b_loseVelocity_flat = true;
            }
        }
        else if (b_loseVelocity_flat)
        {
            // Velocity is reduced by the flat rate per second while its magnitude is above the
            // floor, then snapped to the floor once it drops below.
            if (Mathf.Abs(f_velocity) > Mathf.Abs(f_loseFinalVelocity_flat))
            {
                f_velocity -= f_loseVelocity_flat * Time.deltaTime;
            }
            if (Mathf.Abs(f_velocity) < Mathf.Abs(f_loseFinalVelocity_flat))
            {
                f_velocity = f_loseFinalVelocity_flat;
            }
            f_angle += f_velocity * Time.deltaTime;

            // The ratio is the out tangent the final curve would get if the switch happened now:
            // velocity over the distance from the goal to a start point that many full turns out.
            float _calc = f_velocity / ((360 * f_loseVelocityInterval_curve) + (f_angle % 360) - (f_goalAngle));
            // The switch happens once the ratio rises above the threshold; with interval 3 and the
            // default -3.45 the threshold is -1.15, so -1500 over 1000 keeps waiting and -1000
            // over 1000 switches. A positive ratio always exceeds a negative threshold.
            if (_calc > f_minTangentNormalized_loseVelocity_curve / f_loseVelocityInterval_curve)
            {
                b_loseVelocity_flat = false;
                b_loseVelocity_curve = true;
                // Moves the angle to whole extra turns plus its wrapped value, the same start
                // point used in the ratio above.
                f_angle = f_loseVelocityStartAngle_curve = ((360 * f_loseVelocityInterval_curve) + f_angle % 360);
                Keyframe[] _keys = new Keyframe[2];
                // This tangent keeps the angle's rate equal to the current velocity at the start
                // of the curve.
                _keys[0] = new Keyframe(0, 1, 0, f_velocity / (f_loseVelocityStartAngle_curve - f_goalAngle));
                _keys[1] = new Keyframe(f_loseVelocityInterval_curve, 0);

                curve_loseVelocity_curve = new AnimationCurve(_keys);
            }
        }
        else if (b_loseVelocity_curve)
        {
            f_loseVelocityTimer_curve += Time.deltaTime;
            float _lerp = curve_loseVelocity_curve.Evaluate(f_loseVelocityTimer_curve);
            float _prevAngle = f_angle;
            f_angle = f_goalAngle + (f_loseVelocityStartAngle_curve - f_goalAngle) * _lerp;
            // Velocity is derived from the angle change so readers of f_velocity see the slowdown.
            f_velocity = (f_angle - _prevAngle) / Time.deltaTime;

            if (f_loseVelocityTimer_curve >= f_loseVelocityInterval_curve)
            {
                b_loseVelocity_curve = false;
                b_finished = true;
            }
        }

        // Applied on every call, including after b_finished.
        trans_parent.localRotation = Quaternion.Euler(0f, 0f, f_angle);
    }

    /// <summary>
    /// Resets only the transform; f_angle keeps its value until the next _Start.
    /// </summary>
    public void ResetAngle()
    {
        trans_parent.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    #region Test
    [Space(20)]
    public float _f;
    public float _t;
    public AnimationCurve _curve;
    [ContextMenu("Debug")]
    void d_debug()
    {
        // Builds a two-key curve from _f and _t in the same shape as the final-phase curve, for
        // preview in the inspector.
        Keyframe[] _keys = new Keyframe[2];
        _keys[0] = new Keyframe(0, 1, 0, _f);
        _keys[1] = new Keyframe(_t, 0);

        _curve = new AnimationCurve(_keys);
    }
    #endregion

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
    #endregion
}
