/*
 * Groups the scene's pooled visual and sound effects as serializable sub-objects filled in from
 * the inspector. Most pools reuse entries round-robin: Play takes the entry at the current index,
 * then advances it modulo the pool size, so three entries give 0, 1, 2, 0. Coin also needs Init
 * before use and UpdateCleanup once per frame for its timers to run. Bloom.Update must be called
 * each frame to follow the sky colour.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class EffectsContainer : MonoBehaviour
{
	public Coin coin;
	public ScoreSFX scoreSFX;
	public Bloom bloom;
	public Bomb bomb;
	public StoneMinus stoneMinus;
	public StoneCombine stoneCombine;
	public StoneCombine2 stoneCombine2;
	public SkillEff skillEff;
	public Combine combine;

	public EffectsContainer () { }

#region Functions
	public void addListeners () { }

	public void removeListeners () { }

#endregion

	void Awake () {
		
	}

	void Start () {
		addListeners ();
	}

	void OnDestroy () {
		removeListeners ();
	}

	void Update () {
		
	}

	[ContextMenu ("Debug")]
	void d_debug(){
		
	}

	[System.Serializable]
	public class Coin{
		public int i_index;

		public List<UITweenerAnimation> l_vfx;

		/// <summary>
		/// Five cleanup slots; a slot is free while its timer is zero or below, which is why timers
		/// start at -1.
		/// </summary>
		List<Cleanup> l_cleanup = new List<Cleanup> () { new Cleanup (), new Cleanup (), new Cleanup (), new Cleanup (), new Cleanup () };

		/// <summary>
		/// Plays the next coin effect at _pos and schedules its position reset after the Play
		/// animation's duration.
		/// </summary>
		public void Play(Vector3 _pos){
			UITweenerAnimation _vfx = l_vfx [i_index];
			_vfx.transform.position = _pos;
			_vfx.gameObject.SetActive (true);
			_vfx.Play ("Play", true, true);
			ScheduleCleanup (_vfx.Duration ("Play"), i_index);
			i_index++;
			i_index = i_index % l_vfx.Count;
		}
		public void Init(){
			for (int i = 0; i < l_vfx.Count; i++) {
				for (int j = 0; j < l_vfx [i].l_animations.Count; j++) {
					l_vfx [i].init ();
				}
			}
		}
		/// <summary>
		/// Counts each pending timer down by the frame time; when one reaches zero, the effect it
		/// points to is moved back to its parent's origin.
		/// </summary>
		public void UpdateCleanup(){
			for (int i = 0; i < l_cleanup.Count; i++) {
				if (l_cleanup [i]._timer > 0.0f) {
					l_cleanup [i]._timer -= Time.deltaTime;
					if (l_cleanup [i]._timer <= 0.0f) {
						l_vfx [l_cleanup [i]._index].transform.localPosition = Vector3.zero;
					}
				}
			}
		}
		/// <summary>
		/// Takes the first free slot; if all five are pending, the request is not recorded and that
		/// effect is not reset.
		/// </summary>
		public void ScheduleCleanup(float _timer, int _index){
			for (int i = 0; i < l_cleanup.Count; i++) {
				if (l_cleanup [i]._timer <= 0.0f) {
					l_cleanup [i]._timer = _timer;
					l_cleanup [i]._index = _index;
					break;
				}
			}
		}
		public class Cleanup{
			public int _index;
			public float _timer = -1.0f;
		}

	}

	[System.Serializable]
	public class ScoreSFX{
		public AudioSource sfx;
		public float f_delay_interval = 0.15f;
		public float f_interval = 0.45f;
		public float f_delay_timer;
		public float f_timer;

		public void Play(){
		}

		public void Update(){
		}
	}

	[System.Serializable]
	public class Bloom{
		public UnityStandardAssets.ImageEffects.BloomOptimized bloom;
		public UIGradientAnimation sky;
		public float v;

		/// <summary>
		/// The bloom threshold tracks the brightness (HSV value) of the sky's blended colour,
		/// clamped between the debug threshold and 1. Bloom turns off when quality is off or the
		/// threshold is above 0.9, and on when quality is on and it is below 0.9; at exactly 0.9 it
		/// stays as it was.
		/// </summary>
		public void Update(){
			float h;
			float s;
			v = 0.0f;
			Color.RGBToHSV(sky.currentBlend, out h, out s, out v);
			bloom.threshold = Mathf.Clamp(v, DebugSettings.Instance.f_bloomThreshold, 1.0f);
			bloom.intensity = DebugSettings.Instance.f_bloomIntensity;
			bloom.blurSize = DebugSettings.Instance.f_bloomSize;
			bloom.blurIterations = DebugSettings.Instance.i_bloomIteration;
			if(PlayerData.Instance.b_quality==false||bloom.threshold>0.9f){
				if (bloom.enabled) {
					bloom.enabled = false;
				}
			}
			if(PlayerData.Instance.b_quality&&bloom.threshold<0.9f&&bloom.enabled==false){
				bloom.enabled = true;
			}
		}
	}

	[System.Serializable]
	public class Bomb{
		public List<ParticleSystem> ps_bombs;
		/// <summary>
		/// Unlike the other pools, the caller chooses the particle system by index.
		/// </summary>
		public void Play(int _relativeIndex, Vector3 _pos){
			ps_bombs [_relativeIndex].transform.position = _pos;
			ps_bombs [_relativeIndex].Play ();
		}

	}

	[System.Serializable]
	public class StoneMinus{
		public int i_index;
		public List<StoneMinusVFX> l_vfx;

		public void Play(int _i, Transform _trans){
			StoneMinusVFX _vfx = l_vfx [i_index];
			_vfx.transform.position = _trans.position;
			_vfx.gameObject.SetActive (true);
			_vfx.lbl.text = _i.ToString ();
			// The instance captured before the index advances is hidden and its Play animation
			// reset once the tween finishes.
			DOTween.Sequence ()
				.Append(_vfx.anim.DOPlayTweenAnimation("Play", true, true))
				.AppendCallback (() => {
					_vfx.gameObject.SetActive(false);
					_vfx.anim.Reset("Play", false);
				});
			i_index = (i_index + 1) % l_vfx.Count;
		}

	}

	[System.Serializable]
	public class StoneCombine{
		public int i_index;
		public List<StoneReduceVFX> l_vfx;

		public void Play(Transform _trans){
			// Points the effect at the target before starting its particle system.
			l_vfx [i_index].tran_target = _trans;
			l_vfx [i_index].ps.Play ();
			i_index = (i_index + 1) % l_vfx.Count;
		}
	}

	[System.Serializable]
	public class StoneCombine2{
		public int i_index;
		public List<StoneReduceVFX> l_vfx;

		public void Play(Transform _pos){
			l_vfx [i_index].tran_target = _pos;
			l_vfx [i_index].ps.Play ();
			i_index = (i_index + 1) % l_vfx.Count;
		}


	}

	[System.Serializable]
	public class SkillEff{
		public int i_index_big;
		public int i_index_small;

		public List<SkillVFX> l_vfx_big;
		public List<SkillVFX> l_vfx_small;

		public List<Material> l_materials;

		/// <summary>
		/// Small and big effects rotate through separate pools and indexes, and _mat_index picks
		/// the material from the shared list.
		/// </summary>
		public void Play_Small(int _mat_index, Transform _target){
			l_vfx_small [i_index_small].transform.position = _target.position;
			l_vfx_small [i_index_small].psr.material = l_materials [_mat_index];
			l_vfx_small [i_index_small].ps.Play ();
			i_index_small = (i_index_small + 1) % l_vfx_small.Count;
		}

		public void Play_Big(int _mat_index, Transform _target){
			l_vfx_big [i_index_big].transform.position = _target.position;
			l_vfx_big [i_index_big].psr.material = l_materials [_mat_index];
			l_vfx_big [i_index_big].ps.Play ();
			i_index_big = (i_index_big + 1) % l_vfx_big.Count;
		}

	}

	[System.Serializable]
	public class Combine{
		public int i_index;
		public List<UITweenerAnimation> l_vfx;

		public void Play(Transform _target){
			l_vfx [i_index].gameObject.SetActive (true);
			l_vfx [i_index].transform.position = _target.position;
			UITweenerAnimation _vfx = l_vfx [i_index];
			DOTween.Sequence ()
				.Append (l_vfx [i_index].DOPlayTweenAnimation ("Play", true, true))
				.AppendCallback (() => {
					// The instance is captured before i_index advances, so this hides the one
					// that played.
					_vfx.gameObject.SetActive(false);
				});
			i_index = (i_index + 1) % l_vfx.Count;
		}
	}
}
