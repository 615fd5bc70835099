/*
 * Lays out a reward wheel from a list of rewards and their chances, and picks a goal angle inside
 * the chosen reward's slice. It then spins a board controller with randomised motion values. Init
 * copies and normalises the chances, positions slices and divisors, styles the reward widgets and
 * computes the goal, in that order. StartWheel launches the spin. Update advances the board until
 * it finishes and tilts the pin meanwhile. After the reward animation and a further wait, Update
 * raises OnFinish.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WheelController : MonoBehaviour
{
    public Action OnFinish;

    /// <summary>
    /// Holds the reward data of one spin; Init replaces it each time.
    /// </summary>
    [Serializable]
    public class Params
    {
        public int i_chosenIndex;

        public List<UFOReward> l_rewards = new List<UFOReward>();
        public List<float> l_rewardChances = new List<float>();
    }

    public WheelBoardController board;

    #region Rewards & Divisors
    public List<WheelReward> l_rewards;
    public List<Transform> l_divisor;
    public float f_rewards_posY_local = 115;
    public float f_pinAngleInterval = 15;
    public float f_pinAngle = 5;
    #endregion

    public Params param;

    public UITweenerAnimation anim;

    public UITexture tex_base_reward;

    #region Pin params
    [Space(20)]
    public Transform trans_pin;
    public AnimationCurve curve_pinAngle;
    #endregion

    #region Gameplay values
    [Space(20)]
    public float f_anglePadding = 1.5f;
    [Space(20)]
    public float f_goalAngle;

    [Space(20)]
    public float f_pendingFinishInterval = 1;
    public bool b_pendingFinish;
    float f_pendingFinishTimer;

    public Range_Float range_gainVelocityTime;
    public Range_Float range_gainFinalVelocity;
    public AnimationCurve curve_gainVelocity;

    [Space(10)]
    public Range_Float range_loseVelocity_flat;
    public Range_Float range_loseFinalVelocity_flat;

    [Space(10)]
    public Range_Int range_loseVelocityTime_curve;
    public AnimationCurve curve_loseVelocity;
    #endregion

    [Space(20)]
    public Color[] col_bg;

    [Space(20)]
    public bool b_ru;

    #region IO
    /// <summary>
    /// _chances must have at least as many entries as _powers, since it is indexed by the same
    /// counter.
    /// </summary>
    public void Init(List<UFOReward> _powers, List<float> _chances, int _index)
    {
        param = new Params();
        param.i_chosenIndex = _index;

        float _sum = 0;
        for (int _i = 0; _i < _powers.Count; _i++)
        {
            param.l_rewards.Add(_powers[_i]);
            param.l_rewardChances.Add(_chances[_i]);

            _sum += _chances[_i];
        }

        // Sums below or above 1 are normalised, so slices then fill the circle exactly. A sum of 0
        // would divide by zero.
        if (_sum != 1)
        {
            for (int _i = 0; _i < param.l_rewardChances.Count; _i++)
                param.l_rewardChances[_i] /= _sum;
        }

        // The finish wait timer is reset only here, so Init must precede each spin for the full
        // wait before OnFinish.
        f_pendingFinishTimer = 0;

        // All three steps read param, so they must run after the lists are filled and normalised.
        UpdateWheelTransformsAndBase();
        UpdateRewards();

        UpdateGoalAngle();

        board.ResetAngle();

        anim.Reset("Reward", false);
    }

    /// <summary>
    /// Angles are in fractions of a turn and run negative from zero, so each slice starts where the
    /// previous one ended.
    /// </summary>
    void UpdateWheelTransformsAndBase()
    {
        float _refAngle = 0;
        int _index = 0;

        // Whatever share of the circle the chances leave unassigned is clamped at zero and shifts
        // all slices back by that amount.
        float _chancesNull = 1;
        for (int _i = 0; _i < param.l_rewardChances.Count; _i++)
            _chancesNull -= param.l_rewardChances[_i];

        if (_chancesNull < 0)
            _chancesNull = 0;

        _refAngle -= _chancesNull;

        // Divisor 0 marks zero; divisor i + 1 marks the start of slice i, so a non-empty list
        // needs one more entry than there are chances.
        if (l_divisor.Count > 0)
        {
            for (int _i = 0; _i < l_divisor.Count; _i++)
                l_divisor[_i].gameObject.SetActive(false);

            l_divisor[0].gameObject.SetActive(true);
            l_divisor[0].transform.localEulerAngles = Vector3.zero;
        }

        for (int _i = 0; _i < l_rewards.Count; _i++)
        {
            l_rewards[_i].anim.Reset("Reward", false);

            if (_i >= param.l_rewardChances.Count)
            {
                l_rewards[_i].tex_base.fillAmount = 0;
                continue;
            }

            // For chances 0.5, 0.3 and 0.2, slice 0 starts at -0.5 with its middle at -0.25, or
            // -90 degrees.
            float _start = _refAngle - param.l_rewardChances[_i];
            float _mid = _refAngle - param.l_rewardChances[_i] / 2;

            float _eulerAngle = 360 * _mid;
            Quaternion _quat = Quaternion.Euler(0, 0, _eulerAngle);
            l_rewards[_i].trans_pivot.localRotation = _quat;

            l_rewards[_i].parent.localPosition = new Vector3(0, f_rewards_posY_local, 0);
            l_rewards[_i].parent.localRotation = Quaternion.identity;

            // The fill equals one plus the running angle, so the same example fills 1, 0.5 and
            // 0.2; later slices draw on top through their higher depth set in UpdateRewards.
            l_rewards[_i].tex_base.fillAmount = (1 + _start + param.l_rewardChances[_i]);//Always make first index acend from 0
            // col_bg needs an entry for every slice that has a chance.
            l_rewards[_i].tex_base.color = col_bg[_i];

            _refAngle -= param.l_rewardChances[_i];

            if (l_divisor.Count > 0)
            {
                l_divisor[_i + 1].gameObject.SetActive(true);
                l_divisor[_i + 1].transform.localEulerAngles = new Vector3(0, 0, _start * 360);
            }
        }

        // The chosen reward's colour also tints the separate base texture.
        tex_base_reward.color = col_bg[param.i_chosenIndex];

        // Only the z tilt of the pin is cleared; x and y are kept.
        Vector3 euler = trans_pin.localRotation.eulerAngles;
        euler.z = 0;
        trans_pin.localRotation = Quaternion.Euler(euler);
    }

    void UpdateRewards()
    {
        for (int _i = 0; _i < l_rewards.Count; _i++)
            l_rewards[_i].trans_pivot.gameObject.SetActive(false);

        for (int _i = 0; _i < l_rewards.Count; _i++)
        {
            if (param.l_rewardChances.Count <= _i)
                break;

            // Slices at or below 0.005 keep their base fill but show no icon or label.
            if (param.l_rewardChances[_i] <= 0.005f)
                continue;

            l_rewards[_i].trans_pivot.gameObject.SetActive(true);

            GameUtils.SetWidgetByUFOReward(l_rewards[_i].spr, l_rewards[_i].lbl, param.l_rewards[_i], l_rewards[_i].lbl_alwaysShown, ThemeController.Instance.s_theme);

            // The chosen reward's icon and labels get higher depths so they draw over neighbouring
            // slices.
            if (param.i_chosenIndex == _i)
            {
                l_rewards[_i].spr.depth = 151;
                l_rewards[_i].lbl.depth = l_rewards[_i].lbl_alwaysShown.depth = 152;
            }
            else
            {
                l_rewards[_i].spr.depth = 101;
                l_rewards[_i].lbl.depth = l_rewards[_i].lbl_alwaysShown.depth = 102;
            }

            l_rewards[_i].tex_base.depth = 30 + _i;
        }
    }

    void UpdateGoalAngle()
    {
        f_goalAngle = 0;
        // Four uniform draws sum to a value from 0 to 1 that clusters around 0.5.
        float _linearity = UnityEngine.Random.Range(0, 0.25f) + UnityEngine.Random.Range(0, 0.25f) + UnityEngine.Random.Range(0, 0.25f) + UnityEngine.Random.Range(0, 0.25f);
        _linearity -= 0.5f;
        // Folding around the centre maps values near 0.5 to the edges, for example a sum of 0.6
        // becomes 0.9 and 0.4 becomes 0.1, so the goal tends to land near a slice border.
        _linearity = (_linearity < 0) ? -(0.5f - Mathf.Abs(_linearity)) : (0.5f - Mathf.Abs(_linearity));

        _linearity += 0.5f;

        float _goalAngleMin = 0;
        float _goalAngleMax = 0;

        // Sums the chances of all slices before the chosen one.
        float _chancesIndexSum = 0;
        for (int _i = 0; _i < param.l_rewardChances.Count; _i++)
        {
            if (_i < param.i_chosenIndex)
            {
                _chancesIndexSum += param.l_rewardChances[_i];
                continue;
            }
            break;
        }

        float _residual = 1;
        for (int _i = 0; _i < param.l_rewardChances.Count; _i++)
            _residual -= param.l_rewardChances[_i];

        if (_residual < 0)
            _residual = 0;

        _chancesIndexSum += _residual;

        // An index past the reward list selects the unassigned remainder, from zero to the
        // residual times 360.
        _goalAngleMin = param.i_chosenIndex >= param.l_rewards.Count ? 0 : _chancesIndexSum * 360;
        // For chances 0.5, 0.3 and 0.2 with index 1, the range is 180 to 288 degrees, narrowed by
        // the padding to 181.5 to 286.5.
        _goalAngleMax = param.i_chosenIndex >= param.l_rewards.Count ? _residual * 360 : (_chancesIndexSum + param.l_rewardChances[param.i_chosenIndex]) * 360;

        _goalAngleMin += f_anglePadding;
        _goalAngleMax -= f_anglePadding;
        f_goalAngle = Mathf.Lerp(_goalAngleMin, _goalAngleMax, _linearity);
    }

    /// <summary>
    /// The goal was fixed by Init; only the motion values are drawn afresh for each spin.
    /// </summary>
    public void StartWheel()
    {
        AudioSet.playSFX("wheel");
        board._Start(f_goalAngle,
            curve_gainVelocity,
            range_gainVelocityTime.Randomize(),
            range_gainFinalVelocity.Randomize(),
            range_loseVelocity_flat.Randomize(),
            range_loseFinalVelocity_flat.Randomize(),
            range_loseVelocityTime_curve.Randomize());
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
    public void Update()
    {
        // Runs the board only until its finished flag is set, then reacts once on the frame it
        // flips.
        if (!board.b_finished)
        {
            board._Update();

            if(board.b_finished)
            {
                anim.Play("Reward");
                AudioSet.playSFX("wheel_reward");
                // Captures the reward's current pose as the tween start so the reward animation
                // begins from where the widget sits now.
                l_rewards[param.i_chosenIndex].twn.SetStartToCurrentValue();
                l_rewards[param.i_chosenIndex].anim.Play("Reward");

                // OnFinish fires after the reward animation's duration plus
                // f_pendingFinishInterval.
                DOTween.Sequence().AppendInterval(anim.Duration("Reward")).AppendCallback(() =>
                {
                    b_pendingFinish = true;
                });

            }
        }

        if(b_pendingFinish)
        {
            f_pendingFinishTimer += Time.deltaTime;

            if(f_pendingFinishTimer >= f_pendingFinishInterval)
            {
                b_pendingFinish = false;

                if (OnFinish != null)
                    OnFinish();
            }
        }

        if (board.f_velocity != 0)
        {
            // While speeding up, the pin tilts linearly from zero to f_pinAngle over the gain
            // time.
            if (board.b_gainVelocity)
            {
                Vector3 euler = trans_pin.localRotation.eulerAngles;
                euler.z = f_pinAngle * (board.f_gainVelocityTimer / board.f_gainVelocityInterval);
                trans_pin.localRotation = Quaternion.Euler(euler);
            }
            else if(board.b_loseVelocity_curve)
            {
                // The pin follows the wheel's position within each pin interval, for example angle
                // 37 with interval 15 gives 7 / 15, about 0.47, into curve_pinAngle.
                float _angle = board.f_angle % f_pinAngleInterval / f_pinAngleInterval;
                float _eulerAngle_Z = curve_pinAngle.Evaluate(_angle) * f_pinAngle;
                // When the wheel turns against the sign of the gain velocity, the pin only moves
                // while its current tilt is at or above the new value; otherwise it holds.
                if (board.f_velocity > 0 && board.f_gainFinalVelocity < 0
                    || board.f_velocity < 0 && board.f_gainFinalVelocity > 0)
                {
                    if (Mathf.Abs(trans_pin.localRotation.eulerAngles.z) < _eulerAngle_Z)
                        return;
                }

                Vector3 euler = trans_pin.localRotation.eulerAngles;
                euler.z = _eulerAngle_Z;
                trans_pin.localRotation = Quaternion.Euler(euler);
            }
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
        // Runs Init with the inspector debug lists, then starts the spin two seconds later.
        Init(d_powers, d_chances, d_index);
        DOTween.Sequence().AppendInterval(2f).AppendCallback(() =>
        {
            StartWheel();
        }
        );
    }

    [ContextMenu("Debug2")]
    void d_debu2g()
    {
        for (int _i = 0; _i < l_rewards.Count; _i++)
        {
            // Rewires each reward's always-shown label to the sibling of lbl named
            // lbl_q_200_always.
            l_rewards[_i].lbl_alwaysShown = l_rewards[_i].lbl.transform.parent.Find("lbl_q_200_always").GetComponent<UILabel>();
        }
    }

    [Space(100)]
    public List<UFOReward> d_powers;
    public List<float> d_chances;
    public int d_index;
    #endregion
}
