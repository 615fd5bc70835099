/*
 * Runs a reward wheel whose sectors are sized by reward chances, with the leftover share going to
 * a fail sector. One or more spinning arms, or the board itself, land on a goal angle picked ahead
 * of time inside the chosen sector. OnBeginShow computes each arm's goal and lays out the wheel.
 * OnFinishShow then either plays an animation that grows the chosen sector to the full wheel, or
 * waits for input. OnClickNext steps through three stages: start, stop, then finish, which invokes
 * OnFinish. Update advances the arms and plays the result once all have ended. It also shows a
 * hint, auto-finishes after a delay, and treats Escape as a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;

public class BattleDustWheelComponent : GenericMenuViewComponent {
	public Action OnFinish;

	public Params param = null;

	[Space(20)]
	public Transform l_armBase = null;
	public float f_goalAngle = 90;
	public List<ParticleSystem> l_vfx_arm = new List<ParticleSystem>();
	public TrailRenderer trail_arm = null;

	[Space(20)]
	public BattleDustWheelArm prefab_arm = null;
	public Transform parent_arm = null;

	public List<BattleDustWheelArm> l_arms = new List<BattleDustWheelArm>();

	[Space(20)]
	public BattleDustWheelArm board = null;
	public bool b_boardAsArm = true;

	[Space(20)]
	public float f_armPortion = 1.5f;

	public Range_Float range_startVelocity = null;
	public float f_startVelocity = -1000;
	public Range_Float range_gainVelocityDelayTime = null;
	public float f_gainVelocityDelayTime = 0.5f;
	public Range_Float range_gainVelocityTime = null;
	public float f_gainVelocityTime = 1;
	public AnimationCurve curve_gainVelocity;
	public Range_Int range_decelLoopAndTime = null;
	public AnimationCurve curve_decel;

	public Color[] col_bg;

	[Space(50)]
	public List<RewardView> l_rewardView = new List<RewardView>();
	public List<Transform> l_posBase = new List<Transform>();
	public List<Transform> l_pos = new List<Transform>();
	public List<UITexture> l_fillSpr = new List<UITexture>();
	public Transform trans_scale = null;

	public UIWidget widget_wheel = null;

	[Space(20)]
	public TweenData_float twnData_alpha;
	public TweenData_Vector3 twnData_scale;

	public List<ParticleSystem> l_vfx_wheel = new List<ParticleSystem>();

	public UIPlayTween twn_boxFade = null;
	public UIPlayTween twn_result = null;
	public TweenColor twn_bg = null;

	[Space(20)]
	public Collider col_next = null;

	[Space(50)]
	public GameObject go_hint = null;
	public float f_hintShowTimer = 0;
	public float f_autoFinishTimer = 0;

	//	=====

	public float posLocalY = 100;
	/// <summary>
	/// Alternate icon radius used for runs of small sectors, so that neighbouring small icons are
	/// staggered.
	/// </summary>
	public float posLocaY_alt = 130;
	/// <summary>
	/// Sectors at or below this share of a turn count as small. With the default 0.0625, that is
	/// 22.5 degrees or less.
	/// </summary>
	public float portionForPosLocalY_alt = 0.0625f;

	private float m_wheelAngle = 0;
	private float m_velocity = 0;

	private bool m_b_gainingVelocityDelay = false;
	private float m_gainDelayTimer = 0;

	private bool m_b_gainingVelocity = false;
	private float m_gainTimer = 0;

	private bool m_b_dampingVelocity = false;
	private float m_f_decelCurveStart = 0;
	private float m_f_decelTimer = 0;

	/// <summary>
	/// Emission rate of each arm particle system as captured in Awake.
	/// </summary>
	private List<float> m_l_orgArmVFXEmission = new List<float>();

	/// <summary>
	/// Working copy of the reward chances. DOChosenDust tweens it so that param.l_rewardChances
	/// stays unchanged.
	/// </summary>
	private List<float> m_l_allChances = new List<float>();

	/// <summary>
	/// These three flags select what OnClickNext does next.
	/// </summary>
	private bool m_b_readyStart = false;
	private bool m_b_readyStop = false;
	private bool m_b_readyEnd = false;

	private bool m_b_stopping = false;

	//	=====

	public AnimationCurve curve_chosenDust = null;
	public float f_chosenDustDuration = 1;
	public float f_chosenDustFadeIconDuration = 0.3f;

	public AudioClip d_clip = null;

	public int d_choseDustI = 0;

	//	=====

	//	Public Methods

	[Serializable]
	public class Params {
		public bool b_chosenAtStart = false;

		/// <summary>
		/// Sector the chosen-dust animation grows to. The result tweens and the background colour
		/// in Update also use it.
		/// </summary>
		public int i_chosenIndex = 0;

		public bool b_canFail = false;
		/// <summary>
		/// In this class it only affects icon scale, through the value passed to initWheelByGift.
		/// </summary>
		public float f_failChance = 0;

		public List<GC.GC_Power.Type> l_rewards = new List<GC.GC_Power.Type>();
		/// <summary>
		/// Fractions of a full turn, one for each entry in l_rewards. Whatever is left of 1 becomes
		/// the fail sector.
		/// </summary>
		public List<float> l_rewardChances = new List<float>();

		/// <summary>
		/// One arm is created for each entry when the board is not the arm. An index at or beyond
		/// l_rewards.Count targets the fail sector.
		/// </summary>
		public List<int> i_chosenIndice = new List<int>();
	}

	[Serializable]
	public class RewardView {
		public Transform parent = null;

		public UITexture tex = null;
		public UISprite spr = null;
		public UILabel lbl = null;

		[HideInInspector]
		public UIWidget current = null;
	}

	[Serializable]
	public class Arm {
		public Transform l_armBase = null;
		public float f_goalAngle = 90;
		public List<ParticleSystem> l_vfx_arm = new List<ParticleSystem>();
		public TrailRenderer trail_arm = null;

		[HideInInspector]
		public float m_wheelAngle = 0;
		[HideInInspector]
		public float m_velocity = 0;

		[HideInInspector]
		public AnimationCurve curve_gainVelocity;
		[HideInInspector]
		public float f_gainVelocityTime = 1;
		[HideInInspector]
		public bool m_b_gainingVelocity = false;
		[HideInInspector]
		public float m_gainTimer = 0;
		[HideInInspector]
		public float f_startVelocity = 0;

		[HideInInspector]
		public bool m_b_dampingVelocity = false;
		[HideInInspector]
		public AnimationCurve curve_decel;
		[HideInInspector]
		public float m_f_decelCurveStart = 0;
		[HideInInspector]
		public float m_f_decelTimer = 0;
		[HideInInspector]
		public float f_decelTime = 0;

		[HideInInspector]
		public bool b_ended = false;

		[HideInInspector]
		public List<float> m_l_orgArmVFXEmission = new List<float>();

		//	=====

		//	Public Methods

		public bool _Update() {
			//	Arm Rotation
			if (m_b_gainingVelocity) {
				m_gainTimer += Time.deltaTime;
				//	Vel
				m_velocity = curve_gainVelocity.Evaluate(m_gainTimer / f_gainVelocityTime) * f_startVelocity;
				//	Angle
				m_wheelAngle += m_velocity * Time.deltaTime;
				//	End Gain Velocity if reached time & is near the goal
				if (m_gainTimer >= f_gainVelocityTime && Mathf.Abs(Mathf.Abs(m_wheelAngle % 360) - Mathf.Abs(f_goalAngle % 360)) < 10) {
					//	Calculate a new goal
					m_gainTimer = 0;
					// Jumps ahead by f_decelTime full turns while keeping the same angle within
					// the turn when f_decelTime is whole. For example, with f_decelTime 3 and an
					// angle of 3610, the curve starts at 1080 + 10 = 1090.
					m_wheelAngle = m_f_decelCurveStart = 360 * f_decelTime + m_wheelAngle % 360;
					m_f_decelTimer = 0;
					m_b_gainingVelocity = false;
					m_b_dampingVelocity = true;
					// The angle is goal + (start - goal) * curve, so its rate at t=0 is (start -
					// goal) * slope. Using the slope velocity / (start - goal) makes that rate
					// equal the current velocity, so deceleration begins without a jump. The curve
					// reaches 0 at f_decelTime, which leaves the arm exactly on f_goalAngle.
					Keyframe[] l_keyframe = new Keyframe[2] {new Keyframe(0, 1, 0, m_velocity / (m_f_decelCurveStart - f_goalAngle)), new Keyframe(f_decelTime, 0)};
					curve_decel = new AnimationCurve(l_keyframe);
				}
			}
			else if (m_b_dampingVelocity) {
				m_f_decelTimer += Time.deltaTime;
				//	Arm Rotation
				float _f = curve_decel.Evaluate(m_f_decelTimer);

				float _lastWheelAngle = m_wheelAngle;

				m_wheelAngle = f_goalAngle + (m_f_decelCurveStart - f_goalAngle) * _f;

				// The velocity is derived from the angle change only so that the emission scaling
				// below can keep using it.
				m_velocity = (m_wheelAngle - _lastWheelAngle) / Time.deltaTime;

				//	End decel velocity if reached time
				if (m_f_decelTimer >= f_decelTime) {
					m_b_dampingVelocity = false;
					//	End
					b_ended = true;
					for (int i = 0; i < l_vfx_arm.Count; i ++) {
						l_vfx_arm[i].enableEmission = false;
					}
					trail_arm.enabled = false;
				}
			}
			l_armBase.localRotation = Quaternion.Euler(0, 0, m_wheelAngle);

			//	Wheelspin vfx rate
			if (m_b_gainingVelocity || m_b_dampingVelocity) {
				for (int i = 0; i < l_vfx_arm.Count; i ++) {
					// The rate scales with velocity / f_startVelocity: the original rate at full
					// speed, falling to zero as the arm stops.
					l_vfx_arm[i].emissionRate = m_l_orgArmVFXEmission[i] * m_velocity / f_startVelocity;
				}
			}
			return b_ended;
		}

		public void _Start(AnimationCurve _curve_gainVelocity, float _f_startVelocity, float _f_gainVelocityTime, float _f_decelTime) {
			b_ended = false;

			m_b_gainingVelocity = true;
			m_gainTimer = 0;

			m_b_dampingVelocity = false;

			//	Arm Calc
			m_wheelAngle = 0;
			m_velocity = 0;

			curve_gainVelocity = _curve_gainVelocity;
			f_startVelocity = _f_startVelocity;
			f_gainVelocityTime = _f_gainVelocityTime;
			f_decelTime = _f_decelTime;

			//	VFX
			for (int i = 0; i < l_vfx_arm.Count; i ++) {
				l_vfx_arm[i].enableEmission = true;
			}
			trail_arm.enabled = true;
		}

		public void _SetGoal(float _angle) {
			f_goalAngle = _angle;
		}
	}

	//	=====

	protected override void OnBeginShow() {
		base.OnBeginShow();

		// Working state is reset before param is read again.
		m_l_allChances.Clear();

		twn_result.enabled = false;
		twn_bg.enabled = false;
		twn_boxFade.enabled = false;

		// In separate-arm mode, arms from the last show are destroyed and a new one is made for
		// each chosen index. In board mode the board object is reused and is never destroyed.
		if (!b_boardAsArm) {
			for (int i = 0; i < l_arms.Count; i ++) {
				Destroy(l_arms[i].gameObject);
			}
			l_arms.Clear();
			for (int i = 0; i < param.i_chosenIndice.Count; i ++) {
				var _arm = Instantiate(prefab_arm);
				_arm.gameObject.SetActive(true);
				Ixnonia.Utils.SetParentAndResetLocalTransform(parent_arm, _arm.transform);
				l_arms.Add(_arm);
				float _f_angle = 0;
				if (param.b_chosenAtStart) {
					// When the result is revealed by the chosen-dust animation, the landing spot
					// can be anywhere on the wheel.
					_f_angle = -UnityEngine.Random.Range(0, 360f);
				}
				else {
					// The sum of four uniform draws in [0, 0.25] lies in [0, 1] and clusters
					// around 0.5. The next steps map x to sign(x)*(0.5-|x|) around the centre,
					// which pushes values toward 0 or 1. For example, a sum of 0.55 becomes 0.95,
					// 0.45 becomes 0.05, and exactly 0.5 stays 0.5. The lerp below therefore tends
					// to land near the edges of the sector.
					float _f_rand = UnityEngine.Random.Range(0, 0.25f) + UnityEngine.Random.Range(0f, 0.25f) + UnityEngine.Random.Range(0f, 0.25f) + UnityEngine.Random.Range(0f, 0.25f);
					_f_rand -= 0.5f;
					_f_rand = _f_rand < 0 ? -(0.5f - Mathf.Abs(_f_rand)) : (0.5f - Mathf.Abs(_f_rand));
					_f_rand += 0.5f;

					float _f_angleA = 0;
					float _f_angleB = 0;
					float _f_normal = 0;
					// The sectors start with the fail share at [0, fail), followed by each reward
					// in order. _f_normal is the start of the chosen sector, measured in turns.
					for (int j = 0; j < param.l_rewardChances.Count; j ++) {
						if (j < param.i_chosenIndice[i]) {
							_f_normal += param.l_rewardChances[j];
						}
						else {
							break;
						}
					}
					float _f_fail = 1;
					for (int j = 0; j < param.l_rewardChances.Count; j ++) {
						_f_fail -= param.l_rewardChances[j];
					}
					if (_f_fail < 0) {
						_f_fail = 0;
					}
					_f_normal += _f_fail;

					// Worked example: chances [0.5, 0.3] give fail 0.2. For chosen index 1, A =
					// 0.7*360 = 252 and B = 360. Insetting by 1.5 gives 253.5 to 358.5, and a draw
					// of 0.95 gives a goal of -353.25. The goal is negative because
					// setWheelTransforms lays sectors out at negative angles.
					_f_angleA = param.i_chosenIndice[i] >= param.l_rewards.Count ? 0 : _f_normal * 360;
					_f_angleB = param.i_chosenIndice[i] >= param.l_rewards.Count ? _f_fail * 360 : (_f_normal + param.l_rewardChances[param.i_chosenIndice[i]]) * 360;

					_f_angleA += f_armPortion;
					_f_angleB -= f_armPortion;

					_f_angle = -Mathf.Lerp(_f_angleA, _f_angleB, _f_rand);
				}
				_arm._SetGoal(_f_angle);
			}
		}
		else {
			l_arms.Clear();
			// Board mode uses only i_chosenIndice[0], so the list must contain at least one entry.
			BattleDustWheelArm _arm = board;
			l_arms.Add(_arm);
			float _f_angle = 0;
			if (param.b_chosenAtStart) {
				_f_angle = -UnityEngine.Random.Range(0, 360f);
			}
			else {
				float _f_rand = UnityEngine.Random.Range(0, 0.25f) + UnityEngine.Random.Range(0f, 0.25f) + UnityEngine.Random.Range(0f, 0.25f) + UnityEngine.Random.Range(0f, 0.25f);
				_f_rand -= 0.5f;
				_f_rand = _f_rand < 0 ? -(0.5f - Mathf.Abs(_f_rand)) : (0.5f - Mathf.Abs(_f_rand));
				_f_rand += 0.5f;

				float _f_angleA = 0;
				float _f_angleB = 0;
				float _f_normal = 0;
				for (int j = 0; j < param.l_rewardChances.Count; j ++) {
					if (j < param.i_chosenIndice[0]) {
						_f_normal += param.l_rewardChances[j];
					}
					else {
						break;
					}
				}
				float _f_fail = 1;
				for (int j = 0; j < param.l_rewardChances.Count; j ++) {
					_f_fail -= param.l_rewardChances[j];
				}
				if (_f_fail < 0) {
					_f_fail = 0;
				}
				_f_normal += _f_fail;

				_f_angleA = param.i_chosenIndice[0] >= param.l_rewards.Count ? 0 : _f_normal * 360;
				_f_angleB = param.i_chosenIndice[0] >= param.l_rewards.Count ? _f_fail * 360 : (_f_normal + param.l_rewardChances[param.i_chosenIndice[0]]) * 360;

				_f_angleA += f_armPortion;
				_f_angleB -= f_armPortion;

				_f_angle = -Mathf.Lerp(_f_angleA, _f_angleB, _f_rand);
			}
			_arm._SetGoal(_f_angle);
		}

		m_l_allChances = new List<float>(param.l_rewardChances);

		// A wheel that can fail keeps scale 1. Otherwise the scale is max(0.7, clamp01((1 -
		// f_failChance) * 4)): a fail chance of 0.8 gives 0.8, and 0.9 gives 0.7.
		initWheelByGift(m_l_allChances, param.l_rewards, param.b_canFail ? 1 : Mathf.Max(0.7f, Mathf.Clamp01((1 - param.f_failChance) * 4)));

		// This must come after initWheelByGift, which sets m_b_readyStart to true. Input only
		// becomes possible once OnFinishShow runs.
		m_b_readyStart = false;

		col_next.enabled = false;

		range_gainVelocityDelayTime.Randomize();
		range_gainVelocityTime.Randomize();
		range_startVelocity.Randomize();
		range_decelLoopAndTime.Randomize();

		if (param.b_chosenAtStart) {
			m_b_readyStart = false;
		}

		f_hintShowTimer = 0;
		go_hint.SetActive(false);

		//	Make sure everything's there
		for (int i = 0; i < l_rewardView.Count; i ++) {
			var _tp = (l_rewardView[i].parent.gameObject).GetComponent<TweenTransform>();
			if (_tp != null) {
				Destroy(_tp);
			}
			var _ta = (l_rewardView[i].parent.gameObject).GetComponent<TweenAlpha>();
			if (_ta != null) {
				Destroy(_ta);
			}
		}
		var _taa = widget_wheel.GetComponent<TweenAlpha>();
		if (_taa != null) {
			Destroy(_taa);
		}
	}

	protected override void OnFinishShow() {
		base.OnFinishShow();
		//	Start wheel if auto start
		if (param.b_chosenAtStart) {
			DOChosenDust(param.i_chosenIndex);
		}
		else {
			col_next.enabled = true;
			m_b_readyStart = true;
		}
	}

	/// <summary>
	/// Runs both show steps and then clicks once. Unless b_chosenAtStart is set, that click starts
	/// the spin straight away.
	/// </summary>
	public void Active() {
		OnBeginShow();
		OnFinishShow();
		OnClickNext();
	}

	public void OnClickNext() {
		if (m_b_readyStart) {
			m_b_readyStart = false;

			// Starting also sets stopping and clears readyStop, so a single click covers both
			// start and stop. The arms then end on their own.
			startWheel();

			m_b_readyStop = false;
			m_b_stopping = true;
		}
		else if (m_b_readyStop) {
			m_b_readyStop = false;

			m_b_stopping = true;
		}
		else if (m_b_readyEnd) {
			m_b_readyEnd = false;
			if (OnFinish != null) {
				OnFinish();
			}
		}
	}

	/// <summary>
	/// After 0.3 seconds, every nonzero chance tweens at the same time toward 1 for _i and toward 0
	/// for all others, and the wheel is redrawn on each update. Index 0 is always appended so that
	/// the others can join it. Active icons other than _i fade out alongside. When the sequence
	/// finishes, the next collider is enabled and the wheel waits for a click.
	/// </summary>
	private Sequence DOChosenDust(int _i) {
		Sequence _s = DOTween.Sequence();
		_s.AppendInterval(0.3f);
		for (int i = 0; i < m_l_allChances.Count; i ++) {
			int _index = i;
			if (i == 0) {
				//	Salience
				_s.Append(
					DOTween.To((float _x) => {m_l_allChances[_index] = _x;}, m_l_allChances[_index], _index == _i ? 1 : 0, f_chosenDustDuration).SetEase(curve_chosenDust)
				);
			}
			else {
				if (m_l_allChances[i] == 0) {
					continue;
				}
				else {
					//	Salience
					var _t = DOTween.To((float _x) => {m_l_allChances[_index] = _x;}, m_l_allChances[_index], _index == _i ? 1 : 0, f_chosenDustDuration).SetEase(curve_chosenDust);
					_s.Join(
						_t
					);
				}
			}
		}
		_s.OnUpdate(
			() => {
				setWheelTransforms(m_l_allChances.ToArray());
			}
		);
		//	Put back the Dust Icon
		for (int i = 0; i < l_rewardView.Count; i ++) {
			int _index = i;
			if (i != _i) {
				if (l_rewardView[i].parent.gameObject.activeInHierarchy) {
					_s.Join(
						DOTween.To((float _x) => {l_rewardView[_index].current.alpha = _x; if (l_rewardView[_index].lbl.enabled) {l_rewardView[_index].lbl.alpha = _x;} }, 1, 0, f_chosenDustDuration)
					);
				}
			}
		}
		_s.AppendCallback(
			() => {
				col_next.enabled = true;
				m_b_readyStart = true;
			}
		);
		return _s;
	}

	//	=====

	//	Local Functions

	//	Wheel
	private void setWheelTransforms(params float[] _portion) {
		float _f_portionCur = 0;
		int _iVfxInRow = 0;
		float _mynemp = 1;
		for (int i = 0; i < _portion.Length; i ++) {
			_mynemp -= _portion[i];
		}
		if (_mynemp < 0) {
			_mynemp = 0;
		}
		_f_portionCur -= _mynemp;
		for (int i = 0; i < l_posBase.Count; i ++) {
			if (i >= _portion.Length) {
				// Fill sprites beyond the given portions are emptied.
				l_fillSpr[i].fillAmount = 0;
			}
			else {
				float _f_from = _f_portionCur - _portion[i];
				float _f_rotAngle = _f_portionCur - _portion[i] / 2;
				float _f_angle = 360 * _f_rotAngle;
				l_posBase[i].localRotation = Quaternion.Euler(0, 0, _f_angle);
				Ixnonia.Utils.SetParentAndResetLocalTransform(l_pos[i], l_rewardView[i].parent.transform);
				if (_portion[i] <= portionForPosLocalY_alt) {
					// Within a run of consecutive small sectors, odd positions use the alternate
					// radius. Any larger sector resets the run.
					_iVfxInRow ++;
					if (_iVfxInRow % 2 == 1) {
						l_pos[i].localPosition = new Vector3(l_pos[i].localPosition.x, posLocaY_alt, l_pos[i].localPosition.z);
					}
					else {
						l_pos[i].localPosition = new Vector3(l_pos[i].localPosition.x, posLocalY, l_pos[i].localPosition.z);
					}
				}
				else {
					_iVfxInRow = 0;
					l_pos[i].localPosition = new Vector3(l_pos[i].localPosition.x, posLocalY, l_pos[i].localPosition.z);
				}
				if (b_boardAsArm) {
					l_rewardView[i].parent.transform.localRotation = Quaternion.identity;
				}
				else {
					// When separate arms are used, the icon is kept upright in world space. In
					// board mode it is only reset relative to its parent.
					l_rewardView[i].parent.transform.rotation = Quaternion.identity;
				}
				l_fillSpr[i].fillAmount = 1 + _f_from + _portion[i];
				_f_portionCur -= _portion[i];
			}
		}
	}

	/// <summary>
	/// The portions and l_rewardView need at least as many entries as _rewards. Views with a share
	/// of 0.005 or less stay hidden.
	/// </summary>
	private void initWheelByGift(List<float> _portions, List<GC.GC_Power.Type> _rewards, float _scale = 1) {
		widget_wheel.alpha = 1;
		for (int i = 0; i < l_rewardView.Count; i ++) {
			l_rewardView[i].parent.gameObject.SetActive(false);
		}
		for (int i = 0; i < _rewards.Count; i ++) {
			if (_portions[i] <= 0.005f) {
				continue;
			}
			l_rewardView[i].parent.gameObject.SetActive(true);
			if (l_rewardView[i].spr.enabled)
				l_rewardView[i].current = l_rewardView[i].spr;
			else
				l_rewardView[i].current = l_rewardView[i].tex;
			l_rewardView[i].parent.transform.localScale = new Vector3(_scale, _scale, _scale);
			l_rewardView[i].lbl.enabled = false;
		}
		setWheelTransforms(_portions.ToArray());

		//	Arm Rotation
		m_wheelAngle = 0;
		m_velocity = 0;
		m_b_gainingVelocityDelay = false;
		m_b_dampingVelocity = false;
		m_b_gainingVelocity = false;

		// Each flag is reset, and the wheel is left ready to start.
		m_b_readyStart = true;
		m_b_readyStop = false;
		m_b_readyEnd = false;

		m_b_stopping = false;
	}

	private void startWheel() {
		for (int i = 0; i < l_arms.Count; i ++) {
			// Each arm draws its own start velocity, gain time and deceleration value, so multiple
			// arms spin differently.
			l_arms[i]._Start(curve_gainVelocity, range_startVelocity.Randomize(), range_gainVelocityTime.Randomize(), range_decelLoopAndTime.Randomize());
		}
	}

	private void updateTextureScale() {
	}

	//	=====

	public void init(List<GC.GC_Power.Type> _powers, List<float> _chances, int _index) {
		param = new Params();
		param.b_canFail = false;
		param.b_chosenAtStart = false;
		param.i_chosenIndex = _index;
		param.i_chosenIndice.Clear(); param.i_chosenIndice.Add(_index);
		for (int i = 0; i < _powers.Count; i ++) {
			param.l_rewards.Add(_powers[i]);
			param.l_rewardChances.Add(_chances[i]);
		}
	}

	//	=====

	public override void Awake() {
		base.Awake();

		m_l_orgArmVFXEmission.Clear();
		// Emission stays off, with the particle systems already playing, until a spin turns it on.
		for (int i = 0; i < l_vfx_arm.Count; i ++) {
			m_l_orgArmVFXEmission.Add(l_vfx_arm[i].emissionRate);
			l_vfx_arm[i].Play(true);
			l_vfx_arm[i].enableEmission = false;
		}
		trail_arm.enabled = false;
	}

	//	[Must put all code in]
	//	Unity
	public override void Update() {
		base.Update();

		//	Arm
		for (int i = 0; i < l_arms.Count; i ++) {
			// Arms that have already ended are skipped. The result is handled on the frame the
			// last arm ends.
			if (!l_arms[i].b_ended) {
				if (l_arms[i]._Update()) {
					//	End
					bool _b_JustEnd = true;
					for (int j = 0; j < l_arms.Count; j ++) {
						if (!l_arms[j].b_ended) {
							_b_JustEnd = false;
						}
					}
					if (_b_JustEnd) {
						// Set right away, so a click during the result animation finishes at once.
						m_b_readyEnd = true;

						//	Activate Reward Win|Lose
						bool _b_Infinite = false;
						bool _b_FirstTime = false;
						int _i_FirstTime = 0;
						for (int j = 0; j < param.i_chosenIndice.Count; j ++) {
							int _i = param.i_chosenIndice[j];
							if (!_b_FirstTime) {
								// The first chosen index that names a real reward, not the fail
								// sector, decides which icon is shown.
								if (param.i_chosenIndice[j] < param.l_rewards.Count) {
									_b_FirstTime = true;
									_i_FirstTime = param.i_chosenIndice[j];
								}
							}
							else {
								if (param.i_chosenIndice[j] < param.l_rewards.Count) {
									if (_i_FirstTime != param.i_chosenIndice[j]) {
										_b_Infinite = true;
									}
								}
							}
						}

						if (_b_FirstTime) {
							l_rewardView[_i_FirstTime].lbl.enabled = true;
							TweenData.SetTweenData(TweenAlpha.Begin(widget_wheel.gameObject, 0.2f, 0), twnData_alpha, false);
							l_rewardView[_i_FirstTime].parent.transform.parent = trans_scale;
							l_rewardView[_i_FirstTime].current.enabled = false;
							l_rewardView[_i_FirstTime].current.enabled = true;
							if (l_rewardView[_i_FirstTime].lbl.enabled) {
								l_rewardView[_i_FirstTime].lbl.enabled = false;
								l_rewardView[_i_FirstTime].lbl.enabled = true;
							}
							// The background colour uses param.i_chosenIndex as well, so col_bg
							// must have an entry for it.
							TweenData.SetTweenData(TweenTransform.Begin(l_rewardView[param.i_chosenIndex].parent.gameObject, 0.2f, trans_scale), l_rewardView[param.i_chosenIndex].parent.transform, trans_scale.transform, twnData_scale);
							for (int i2 = 0; i2 < l_vfx_wheel.Count; i2 ++) {
								l_vfx_wheel[i2].Play(true);
							}
							twn_result.Play(true);
							twn_boxFade.Play(true);

							twn_bg.to = col_bg[param.i_chosenIndex];
							twn_bg.Play(true);
							twn_bg.SetOnFinished(
								() => {
									m_b_readyEnd = true;
								}
							);
						}
						else {
							// When every chosen index is the fail sector, m_b_readyEnd is already
							// true, so this call invokes OnFinish straight away.
							OnClickNext();
						}
					}
				}
			}
		}

		//	Hint
		if (go_hint.activeSelf) {
			if (!m_b_readyStart) {
				go_hint.SetActive(false);
				f_hintShowTimer = 0;
			}
		}
		else {
			if (m_b_readyStart) {
				f_hintShowTimer += Time.deltaTime;
				// The hint appears once the wheel has waited two seconds for a start click. It is
				// hidden and the timer is reset when waiting stops.
				if (f_hintShowTimer >= 2) {
					go_hint.SetActive(true);
				}
			}
		}

		//	Auto Finish
		if (m_b_readyEnd) {
			f_autoFinishTimer += Time.deltaTime;
			// If no click arrives, the result finishes by itself five seconds after it becomes
			// ready.
			if (f_autoFinishTimer >= 5) {
				f_autoFinishTimer = 0;
				OnClickNext();
			}
		}

		//	Events
		if (isShowing) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				OnClickNext();
			}
		}
	}

	//	=====

	[ContextMenu("Debug")]
	private void d_debug() {
		// Lays out six equal sectors and spins them two seconds later, without going through the
		// show flow.
		setWheelTransforms(new float[] {1f/6, 1f/6, 1f/6, 1f/6, 1f/6, 1f/6});

		range_gainVelocityDelayTime.Randomize();
		range_gainVelocityTime.Randomize();
		range_startVelocity.Randomize();
		range_decelLoopAndTime.Randomize();
		DOTween.Sequence().AppendInterval(2).AppendCallback(
			() => {
				startWheel();
				m_b_stopping = true;
			}
		);
	}

	[ContextMenu("Debug2")]
	private void d_debug2() {
		OnBeginShow();
		OnFinishShow();
	}

	[ContextMenu("Debug3")]
	private void d_debug3() {
		setWheelTransforms(new float[] {1f/6, 1f/7, 1f/8, 1f/9, 1f/10, 1f/11, 1f/12});
	}

	[ContextMenu("Test Choose Dust")]
	private void d_3() {
		// Six equal sectors are tweened toward d_choseDustI after a two-second wait.
		m_l_allChances = new List<float> {1f/6, 1f/6, 1f/6, 1f/6, 1f/6, 1f/6};
		setWheelTransforms(m_l_allChances.ToArray());

		var _s = DOTween.Sequence();
		_s.AppendInterval(2);
		_s.Append(DOChosenDust(d_choseDustI));
	}
}
