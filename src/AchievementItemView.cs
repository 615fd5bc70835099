/*
 * Fills one achievement row from an AchievementProfile: progress label and slider, reward amounts,
 * claim button state, name and icon. Refresh is the only entry point. Progress either jumps to the
 * stored count or tweens to it from the value shown last time, and the tween is identified by the
 * achievement key.
 */
using UnityEngine;
using DG.Tweening;

public class AchievementItemView : MonoBehaviour {
	public UISprite spr;
	public UILabel lbl_name;

	[Space(20)]
	public UILabel lbl_progress_current;
	public float f_progress_current;
	public UISlider sld_progress;

	[Space(20)]
	public UIGrid grid_reward;
	public GameObject go_reward_coin;
	public GameObject go_reward_mpCoin;
	public UILabel lbl_reward_coin;
	public UILabel lbl_reward_mpCoin;
	public UISprite spr_reward_coin;

	[Space(20)]
	public GenericMenuViewBtn btn_reward;

	[Space(50)]
	public string s_key;
	public AchievementProfile profile;
	public int i_current;

	public void Refresh(AchievementProfile _prof, bool _animate = false) {
		profile = _prof;
		s_key = _prof.s_key;
		i_current = AchievementController.Instance.GetCurrent(_prof.s_key);

		if(_animate) {
			// Killing any tween with the same id first stops an earlier Refresh of this row from
			// still writing the label and slider. Passing false stops it where it is, without
			// jumping to its end value.
			DOTween.Kill("ach_item_" + s_key, false);
			DOTween.Sequence()
				.SetId("ach_item_" + s_key)
				.Append(DOTween.To(
					()=>f_progress_current,
					__x=> {
						f_progress_current = __x;

						// The cast truncates, so the label shows whole numbers while the float
						// moves between them.
						lbl_progress_current.text = ((int)f_progress_current).ToString() + "/" + profile.i_req;

						// The slider takes a fraction, so 7 of 10 gives 0.7.
						sld_progress.value = f_progress_current/profile.i_req;
					},
					i_current,
					0.5f
					));
		} else {
			f_progress_current = i_current;
			lbl_progress_current.text = ((int)f_progress_current).ToString() + "/" + profile.i_req;
			sld_progress.value = f_progress_current/profile.i_req;
		}

		Ixnonia.Utils.SetActive(go_reward_coin, profile.i_coin > 0);
		lbl_reward_coin.text = profile.i_coin.ToString();

		Ixnonia.Utils.SetActive(go_reward_mpCoin, profile.i_mpCoin > 0);
		lbl_reward_mpCoin.text = profile.i_mpCoin.ToString();

		// Reward objects may have just been shown or hidden, so the grid is told to lay out its
		// visible children again.
		grid_reward.repositionNow = true;

		// The reward becomes claimable once the count reaches the requirement. The callback reads
		// the s_key field at click time.
		if(i_current >= profile.i_req) {
			btn_reward.SetCallback(()=> {
				UIController.Instance.Ach_Claim(s_key);
			});

			btn_reward.GetComponent<Collider>().enabled = true;
			btn_reward.GetComponent<UIButtonColors>().SetState(UIButtonColors.State.Normal, true);
		} else {
			// An empty callback replaces any claim action left from an earlier Refresh.
			btn_reward.SetCallback(()=> {
			});

			btn_reward.GetComponent<Collider>().enabled = false;
			btn_reward.GetComponent<UIButtonColors>().SetState(UIButtonColors.State.Disabled, true);
		}

		lbl_name.text = Localization.Get(_prof.s_key);

		spr.spriteName = GameUtils.AchSpriteName(_prof.s_key);

		// The coin icon name is built from the lowercased theme. MakePixelPerfect then resizes the
		// sprite to that icon's own size.
		spr_reward_coin.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
		spr_reward_coin.MakePixelPerfect();
	}

	public void addListeners() {

	}

	public void removeListeners() {

	}

	void Awake() {
		
	}

	// Use this for initialization
	void Start () {
		addListeners();
	}

	void OnDestroy() {
		removeListeners();
	}

	// Update is called once per frame
	void Update () {
		
	}

	[ContextMenu("Debug")]
	void d_debug() {
		
	}
}
