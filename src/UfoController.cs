/*
 * Counts play time in single-player Normal mode and, once it passes the current interval, shows
 * the saucer with a reward that was either preset by SetRewardAsGem or SetRewardAsAD or drawn by
 * RandomizeReward. Each show sets the counter to minus the fly-by length and stops the sound after
 * that same length. Leaving Playing hides the saucer and stops its sound. Until
 * PlayerData.b_ufoOnce is set, the interval and the reward come from fixed first-time settings.
 */
using UnityEngine;
using System;
using Ixnonia;

using DG.Tweening;

/// <summary>
/// Spawns the bonus saucer in single-player play after a countdown, picks its reward and plays its sound
/// for the length of the fly-by.
/// </summary>
public class UfoController:MonoBehaviour
{
	/// <summary>
	/// Seconds of counted play since the last show; this is negative right after a show, see
	/// Update.
	/// </summary>
	public float f_elasped;
	public float f_currentInterval;

	public UITweenerAnimation anim;

	public UITweener twn;

	public UITweener twn_finger;
	public GameObject go_finger;

	#region Reward
	public Reward currentReward;
	[System.Serializable]
	public class Reward
	{
		public int i_gem;
		public bool b_ad;
		public int i_ad;
		public bool b_iap;
		public string s_iap;
		public string s_iap_original;

		public bool b_skip;
	}
	/// <summary>
	/// Set by the SetReward methods so the next show keeps their reward instead of drawing one.
	/// Update clears it on each elapsed interval, whether or not the saucer shows.
	/// </summary>
	private bool _setNextReward = false;
	
	public void Restart()
	{
		anim.Reset("Play");
		f_elasped = 0f;
		if( PlayerData.Instance.b_ufoOnce )
		{
			f_currentInterval = GameSettings.Instance.range_ufoInterval.Randomize();
		}
		else
		{
			f_currentInterval = GameSettings.Instance.f_ufoInterval_first;
		}

		sfx.Stop();

		Utils.SetActive( go_ufo.transform.parent.gameObject, false );
	}

	public void RandomizeReward()
	{
		currentReward = new Reward();

		float rewardChance = UnityEngine.Random.value;
		if( GameSettings.Instance.FreeUFO() )
		{
			rewardChance = UnityEngine.Random.Range( GameSettings.Instance.f_ufoIAPChance, 1.0f );
		}
        rewardChance = UnityEngine.Random.Range(GameSettings.Instance.f_ufoIAPChance, 1.0f);

		// Before a saucer has been seen, the fixed first gem reward is used whatever was drawn.
		// After that the thresholds are cumulative: with an IAP chance of 0.1 and an ad chance of
		// 0.3, values below 0.1 pick the IAP, values from 0.1 to 0.4 pick the ad, and the rest
		// give plain gems.
		if( !PlayerData.Instance.b_ufoOnce )
		{
			currentReward.i_gem = GameSettings.Instance.i_ufoGemReward_first;
		}
		else
		{
			//IAP
			if( rewardChance < GameSettings.Instance.f_ufoIAPChance )
			{
				currentReward.b_iap = true;
				// The same index is read from l_ufoIAPID and l_ufoIAPID_original, so the second
				// list must be at least as long as the first.
				int indexOfIAP = UnityEngine.Random.Range( 0, GameSettings.Instance.l_ufoIAPID.Count );
				currentReward.s_iap = GameSettings.Instance.l_ufoIAPID[ indexOfIAP ];
				currentReward.s_iap_original = GameSettings.Instance.l_ufoIAPID_original[ indexOfIAP ];

				var info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID( currentReward.s_iap );

				var info_original = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID( currentReward.s_iap_original );
				var product1 = IAPController.GetInstance().getStoreKitProduct( info.productIdentifier );
				var product2 = IAPController.GetInstance().getStoreKitProduct( info_original.productIdentifier );

				float discount = IAPController.GetInstance().getExtraInfo(GameSettings.Instance.l_ufoIAPID[indexOfIAP]).f_discount;
			}
			//AD
			else if( rewardChance < GameSettings.Instance.f_ufoIAPChance + GameSettings.Instance.f_ufoGemADChance )
			{
				currentReward.b_ad = true;
				
				currentReward.i_gem = GameSettings.Instance.i_ufoADsReward[ UnityEngine.Random.Range( 0, GameSettings.Instance.i_ufoADsReward.Length ) ];
			}
			else
			{
				currentReward.i_gem = GameSettings.Instance.i_ufoGemReward_noAds;
			}
		}
	}

	public void SetRewardAsGem()
	{
		_setNextReward = true;
		currentReward = new Reward();
		currentReward.i_gem = GameSettings.Instance.i_ufoGemReward_noAds;
	}
	
	public void SetRewardAsAD()
	{
		_setNextReward = true;
		currentReward = new Reward();
		currentReward.b_ad = true;		
		currentReward.i_gem = GameSettings.Instance.i_ufoADsReward[ UnityEngine.Random.Range( 0, GameSettings.Instance.i_ufoADsReward.Length ) ];
	}
	
	public bool CanShowReward()
	{
		// Only b_skip decides. A skipped reward restarts the countdown in Update without showing
		// the saucer.
		return ( !currentReward.b_skip );
	}
	
	#endregion
	
	
	/// <summary>
	/// Static switch that makes Update return at once, freezing both the countdown and the sound
	/// timer.
	/// </summary>
	static public bool d_disable = false;
	
	#region Sfx
	
	/// <summary>
	/// Remaining seconds of saucer sound. It is set to the fly-by length on each show and counted
	/// down only while sfx plays.
	/// </summary>
	public float f_countdown_sfx;
	public AudioSource sfx;

	#endregion

	#region UFO

	public GameObject go_ufo;

	#endregion
	
	public void addListeners()
	{
		GameController.OnStateChange += _OnStateChange;
	}
	public void removeListeners()
	{
		GameController.OnStateChange -= _OnStateChange;
	}

	void _OnStateChange( GameState _from, GameState _to )
	{
		// Any state other than Playing hides and rewinds the saucer, but f_elasped is kept, so the
		// countdown resumes where it stopped.
		if( _to != GameState.Playing )
		{
			anim.Reset( "Play" );
			sfx.Stop();
			Utils.SetActive( go_ufo.transform.parent.gameObject, false );
		}
	}
	
	void Awake()
	{
		if( PlayerData.Instance.b_ufoOnce )
		{
			f_currentInterval = GameSettings.Instance.range_ufoInterval.Randomize();
		}
		else
		{
			f_currentInterval = GameSettings.Instance.f_ufoInterval_first;
		}

		Utils.SetActive( go_ufo.transform.parent.gameObject, false );
	}
	void Start()
	{
	}
	static public UfoController Instance{ get; private set; }
	void OnEnable()
	{
		Instance = this;
		addListeners();
	}
	void OnDisable()
	{
		removeListeners();
	}
	void OnDestroy()
	{
	}
	void Update()
	{
		if( d_disable )
		{
			return;
		}
		if( GameController.Instance.m_state == GameState.Playing && GameController.Instance.m_mode == GameMode.Normal )
		{
			f_elasped += Time.deltaTime;
			
			// Time accumulates only while playing single-player, so pauses and menus do not advance
			// the countdown.
			if( f_elasped > f_currentInterval )
			{
				if(!_setNextReward)
				{
					RandomizeReward();
				}
				_setNextReward = false;
				if( CanShowReward() )
				{
					// The saucer is toggled off and on so its own OnDisable and OnEnable run again
					// for a fresh fly-by, even if it was still active.
					go_ufo.SetActive( false );
					go_ufo.SetActive( true );

					Utils.SetActive( go_ufo.transform.parent.gameObject, true );
					
					f_elasped = 0f;

					float dur = anim.Duration( "Play" );
					// Starting the counter at minus the fly-by length delays the next countdown:
					// with a 5 second animation and a 30 second interval, the next show comes 35
					// seconds of play later.
					f_elasped -= dur;

					anim.Play( "Play", true, true );
					sfx.Play();
					f_countdown_sfx = dur;

					// The finger hint shows in the FreeUFO tutorial and for the first saucer. It
					// is hidden once a saucer has been seen.
					if( GameSettings.Instance.FreeUFO() )
					{
						AnalyticsController.LogEvent( "sp_ufo_show_tutorial" );
						go_finger.SetActive( true );
						Utils.ResetTween( twn_finger, 1.0f );
					}
					else
					{
						AnalyticsController.LogEvent( "sp_ufo_show" );
						if( PlayerData.Instance.b_ufoOnce )
						{
							go_finger.SetActive( false );
						}
						else
						{
							go_finger.SetActive( true );
							Utils.ResetAndPlay( twn_finger, true );
						}
					}
				}
				else
				{
					f_elasped = 0f;
				}

				// The next interval is drawn here, so each show or skip gets a fresh random wait
				// once the first saucer is past.
				if( PlayerData.Instance.b_ufoOnce )
				{
					f_currentInterval = GameSettings.Instance.range_ufoInterval.Randomize();
				}
				else
				{
					f_currentInterval = GameSettings.Instance.f_ufoInterval_first;
				}
			}
		}

		if( sfx.isPlaying )
		{
			sfx.mute = !AudioController.IsSoundOn;

			f_countdown_sfx -= Time.deltaTime;
			if( f_countdown_sfx <= 0 )
			{
				sfx.Stop();
			}
		}
	}
	
	[ContextMenu("Debug")]
	void d_debug()
		{
			
		}
}
