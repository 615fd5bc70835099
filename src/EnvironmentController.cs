/*
 * Drives the ambient scene from the position of a sky gradient animation: seasonal particles,
 * rain, stars and a night ambience sound. Update maps sky.current to a time of day through
 * TimeZoneRange. When that changes, it rerolls the weather, advances the season on each new
 * morning, rolls whether seasonal effects show, and calls UpdateEffects. In UpdateEffects, each
 * nested effect class compares the controller's shared state (season, b_season, time of day,
 * weather, rain's active flag) with its own b_active and starts or stops its particle systems.
 * Every frame, UpdateColors tints active particles with the sky's blend colour through the shader
 * id cached in Awake. Game init events reset the season at random, and entering the Start state
 * stops everything.
 */
using Ixnonia;
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
    public UIGradientAnimation sky;

    [Space(20)]
    public Weather currentWeather;


    [Space(20)]
    public TimeOfDay currentTimeOfDay;
    [Space(20)]
    public TimeZoneRange timeZone;


    [Space(30)]
    public Season currentSeason;
    /// <summary>
    /// Probability, rolled once per morning, that the current season's particle effect is shown;
    /// 0.25 means about one morning in four.
    /// </summary>
    public float f_seasonChance = 0.25f;
    /// <summary>
    /// Result of that roll. Spring, autumn and winter particles, and the summer start checks, need
    /// this to be true.
    /// </summary>
    public bool b_season;


    [Space(20)]
    public Spring spring;
    [Space(20)]
    public Summer summer;
    [Space(20)]
    public SummerDay summerDay;
    [Space(20)]
    public Autumn autumn;
    [Space(20)]
    public Winter winter;
    [Space(20)]
    public Rain rain;
    [Space(20)]
    public Star star;


    [Space(20)]
    public Day day;
    [Space(20)]
    public Night night;

    #region ========== Effect Control Functions ==========
    /// <summary>
    /// Order matters here. Summer and summerDay read rain.b_active before rain.Update runs in the
    /// same pass, so they see the previous rain state. Star runs after rain and sees the new one.
    /// </summary>
    public void UpdateEffects()
    {
        spring.Update(this);
        summerDay.Update(this);
        summer.Update(this);
        autumn.Update(this);
        winter.Update(this);
        rain.Update(this);
        star.Update(this);
    }
    /// <summary>
    /// Only effects with a renderer to tint are listed; summer and star are not recoloured.
    /// </summary>
    public void UpdateColors()
    {
        spring.UpdateColor(this);
        summerDay.UpdateColor(this);
        autumn.UpdateColor(this);
        winter.UpdateColor(this);
        rain.UpdateColor(this);
    }
    public void StopAllEffects()
    {
        spring.Stop();
        summer.Stop();
        summerDay.Stop();
        autumn.Stop();
        winter.Stop();
        rain.Stop();
        star.Stop();
        day.Stop();
        night.Stop();
    }
    /// <summary>
    /// Read by FrameRateController each frame to keep the active frame rate while any seasonal
    /// particle is alive. Rain and star particles do not count. Summer and summerDay are
    /// null-checked because their systems may be unassigned.
    /// </summary>
    public bool HasAnyFrameNonCappingActiveParticles()
    {
        return autumn.ps.particleCount > 0 ||
            (summer.ps != null && summer.ps.particleCount > 0) ||
            winter.ps.particleCount > 0 ||
            spring.ps.particleCount > 0 ||
            (summerDay.ps != null && summerDay.ps.particleCount > 0);
    }
    #endregion



    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened
    /// controller.
    /// </summary>
    public static EnvironmentController Instance { get; private set; }

    public void addListeners()
    {
        GameController.OnInitAsNew += _onInit;
        GameController.OnInitFromProgress += _onInitFromProgress;
        GameController.OnStateChange += _onState;
    }
    public void removeListeners()
    {
        GameController.OnInitAsNew -= _onInit;
        GameController.OnInitFromProgress -= _onInitFromProgress;
        GameController.OnStateChange -= _onState;
    }
    void _onInit()
    {
        // Random.Range(0, 4) yields 0 to 3, covering all four seasons. GetTime never returns Init,
        // so the next Update always detects a change, rerolls the weather and reruns
        // UpdateEffects.
        currentSeason = (Season)Random.Range(0, 4);
        currentTimeOfDay = TimeOfDay.Init;
        StopAllEffects();
        UpdateEffects();
    }
    /// <summary>
    /// Resumed games get the same random reset as new ones.
    /// </summary>
    void _onInitFromProgress(Progress _progress)
    {
        currentSeason = (Season)Random.Range(0, 4);
        currentTimeOfDay = TimeOfDay.Init;
        StopAllEffects();
        UpdateEffects();
    }
    void _onState(GameState _from, GameState _to)
    {
        // Only a transition into Start stops effects. Update also skips time tracking while in
        // that state, so nothing restarts until play resumes.
        if (_to == GameState.Start)
        {
            StopAllEffects();
        }
    }

    /// <summary>
    /// Integer id of the shader's "_Panel" colour, filled in Awake and used by every UpdateColor.
    /// </summary>
    public int _id_Panel;

    #region ========== MonoBehaviour Functions ==========
    void Awake()
    {
        Instance = this;

        _id_Panel = Shader.PropertyToID("_Panel");
    }
    void Start()
    {
        // Listeners are added in Start and removed in OnDestroy, not on enable or disable, so they
        // stay attached while the component is disabled.
        addListeners();
    }
    void OnDestroy()
    {
        removeListeners();
        Instance = null;
    }
    void Update()
    {
        if (GameController.Instance.m_state != GameState.Start)
        {
            // sky.current is the animation's position. The rest of this block runs only on frames
            // where it maps to a different time of day.
            TimeOfDay d = timeZone.GetTime(sky.current);

            if (currentTimeOfDay != d)
            {
                currentTimeOfDay = d;
                // Random.value lies in [0, 1]. With rain.f_chance at 0.1, roughly one change in
                // ten brings rain.
                currentWeather = Random.value < rain.f_chance ? Weather.Raining : Weather.Normal;
                if (currentTimeOfDay == TimeOfDay.Morning)
                {
                    // The modulo wraps the season, so Winter (3) becomes Spring (0).
                    currentSeason = (Season)(((int)currentSeason + 1) % 4);
                    b_season = Random.value < f_seasonChance;
                }
                UpdateEffects();
            }
        }
        // Colours and the day and night sounds update every frame, including during the Start
        // state.
        UpdateColors();
        day.Update(this);
        night.Update(this);
    }
    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion

    #region ========== Enum ==========
    /// <summary>
    /// Init is a sentinel that GetTime never produces. It forces the first real time of day to
    /// count as a change.
    /// </summary>
    public enum TimeOfDay
    {
        Morning, Dusk, Night, Init
    }
    public enum Weather
    {
        Normal, Raining
    }
    public enum Season
    {
        Spring, Summer, Autumn, Winter
    }
    #endregion

    #region ========== Classes ==========
    [System.Serializable]
    public class TimeZoneRange
    {
        public Range_Float range_morning, range_dusk, range_night, range_morning_after_night;

        /// <summary>
        /// Ranges are tested in order and the first match wins. Two ranges map to Morning, and a
        /// value outside every range also falls back to Morning.
        /// </summary>
        public TimeOfDay GetTime(float _f)
        {
            if (range_morning.IsBetween(_f))
            {
                return TimeOfDay.Morning;
            }
            else if (range_dusk.IsBetween(_f))
            {
                return TimeOfDay.Dusk;
            }
            else if (range_night.IsBetween(_f))
            {
                return TimeOfDay.Night;
            }
            else if (range_morning_after_night.IsBetween(_f))
            {
                return TimeOfDay.Morning;
            }
            return TimeOfDay.Morning;
        }
    }

    /// <summary>
    /// Spring particles use a main system and two background systems, each with a full and a
    /// reduced emission range chosen by time of day.
    /// </summary>
    [System.Serializable]
    public class Spring
    {
        public ParticleSystem ps;
        public ParticleSystem ps_back_1;
        public ParticleSystem ps_back_2;
        public Range_Int range_rate;
        public Range_Int range_rate_smaller;
        public Range_Int range_rate_back;
        public Range_Int range_rate_back_smaller;
        [Space(20)]
        public bool b_smaller = false;
        public bool b_active;

        /// <summary>
        /// Full rates are restored before stopping, and b_smaller is reset to match.
        /// </summary>
        public void Stop()
        {
            SetSmaller(false);
            ps.Stop(true);
            ps_back_1.Stop(true);
            ps_back_2.Stop(true);
            b_active = false;
            b_smaller = false;
        }
        public void Play(bool _b_smaller)
        {
            SetSmaller(_b_smaller);
            ps.Play(true);
            ps_back_1.Play(true);
            ps_back_2.Play(true);
            b_active = true;
            b_smaller = _b_smaller;
        }
        /// <summary>
        /// MinMaxCurve and EmissionModule are structs. Each curve is copied, edited, then assigned
        /// through an EmissionModule copy, which writes back to the particle system. Both
        /// background systems share the same back ranges.
        /// </summary>
        public void SetSmaller(bool _b)
        {
            if (!_b)
            {
                ParticleSystem.MinMaxCurve dd1 = ps.emission.rate;
                dd1.constantMin = range_rate.from;
                dd1.constantMax = range_rate.to;
                ParticleSystem.EmissionModule em1 = ps.emission;
                em1.rate = dd1;
                ParticleSystem.MinMaxCurve dd2 = ps_back_1.emission.rate;
                dd2.constantMin = range_rate_back.from;
                dd2.constantMax = range_rate_back.to;
                ParticleSystem.EmissionModule em2 = ps_back_1.emission;
                em2.rate = dd2;
                ParticleSystem.MinMaxCurve dd3 = ps_back_2.emission.rate;
                dd3.constantMin = range_rate_back.from;
                dd3.constantMax = range_rate_back.to;
                ParticleSystem.EmissionModule em3 = ps_back_2.emission;
                em3.rate = dd3;
            }
            else
            {
                ParticleSystem.MinMaxCurve dd1 = ps.emission.rate;
                dd1.constantMin = range_rate_smaller.from;
                dd1.constantMax = range_rate_smaller.to;
                ParticleSystem.EmissionModule em1 = ps.emission;
                em1.rate = dd1;
                ParticleSystem.MinMaxCurve dd2 = ps_back_1.emission.rate;
                dd2.constantMin = range_rate_back_smaller.from;
                dd2.constantMax = range_rate_back_smaller.to;
                ParticleSystem.EmissionModule em2 = ps_back_1.emission;
                em2.rate = dd2;
                ParticleSystem.MinMaxCurve dd3 = ps_back_2.emission.rate;
                dd3.constantMin = range_rate_back_smaller.from;
                dd3.constantMax = range_rate_back_smaller.to;
                ParticleSystem.EmissionModule em3 = ps_back_2.emission;
                em3.rate = dd3;
            }
        }

        UIUnityRenderer rend, rend2, rend3;
        /// <summary>
        /// While active, it stops when the season changes, when b_season is off, or at night.
        /// Morning switches to full rates and dusk to reduced ones. When inactive, it starts only
        /// in Spring with b_season on: at full rates in the morning, reduced at dusk.
        /// </summary>
        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentSeason != Season.Spring || !_env.b_season)
                {
                    Stop();
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Morning && b_smaller)
                {
                    SetSmaller(false);
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Dusk && !b_smaller)
                {
                    SetSmaller(true);
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Night)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentSeason == Season.Spring && _env.b_season)
                {
                    if (_env.currentTimeOfDay == TimeOfDay.Morning)
                    {
                        Play(false);
                    }
                    else if (_env.currentTimeOfDay == TimeOfDay.Dusk)
                    {
                        Play(true);
                    }
                }
            }
        }
        /// <summary>
        /// Each renderer is found once through GetComponent and kept in a field. Each material is
        /// then tinted with the sky's current blend colour every frame while active.
        /// </summary>
        public void UpdateColor(EnvironmentController _env)
        {
            if (!b_active) return;

            if (rend == null)
            {
                rend = ps.GetComponent<UIUnityRenderer>();
            }
            rend.material.SetColor(_env._id_Panel, _env.sky.currentBlend);

            if (rend2 == null)
            {
                rend2 = ps_back_1.GetComponent<UIUnityRenderer>();
            }
            rend2.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
            if (rend3 == null)
            {
                rend3 = ps_back_2.GetComponent<UIUnityRenderer>();
            }
            rend3.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
        }
    }

    /// <summary>
    /// Night-time summer particles. Stop and Play do nothing when the system is unassigned.
    /// </summary>
    [System.Serializable]
    public class Summer
    {
        public ParticleSystem ps;
        [Space(20)]
        public bool b_active;
        public void Stop()
        {
            if (ps == null) return;

            ps.Stop(true);
            b_active = false;
        }
        public void Play()
        {
            if (ps == null) return;

            ps.Play(true);
            b_active = true;
        }
        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentSeason != Season.Summer || _env.b_season || _env.rain.b_active)
                {
                    Stop();
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Morning || _env.currentTimeOfDay == TimeOfDay.Dusk)
                {
                    Stop();
                }
            }
            else
            {
                // Starts only at night in Summer, with b_season on and rain not active.
                if (_env.currentSeason == Season.Summer && _env.b_season && !_env.rain.b_active && _env.currentTimeOfDay == TimeOfDay.Night)
                {
                    Play();
                }
            }
        }
    }
    /// <summary>
    /// Daytime summer particles: a main system and two background systems, started only in the
    /// morning.
    /// </summary>
    [System.Serializable]
    public class SummerDay
    {
        public ParticleSystem ps;
        public ParticleSystem ps_back_1;
        public ParticleSystem ps_back_2;
        [Space(20)]
        public bool b_active;
        public void Stop()
        {
            if (ps == null) return;

            ps.Stop(true);
            ps_back_1.Stop(true);
            ps_back_2.Stop(true);
            b_active = false;
        }
        public void Play()
        {
            if (ps == null) return;

            ps.Play(true);
            ps_back_1.Play(true);
            ps_back_2.Play(true);
            b_active = true;
        }
        public void Update(EnvironmentController _env)
        {
            // An unassigned main system disables this effect entirely, including its colour
            // updates.
            if (ps == null) return;

            if (b_active)
            {
                if (_env.currentSeason != Season.Summer || _env.b_season || _env.rain.b_active)
                {
                    Stop();
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Night || _env.currentTimeOfDay == TimeOfDay.Dusk)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentSeason == Season.Summer && _env.b_season && !_env.rain.b_active && _env.currentTimeOfDay == TimeOfDay.Morning)
                {
                    Play();
                }
            }
        }

        UIUnityRenderer rend, rend2, rend3;
        public void UpdateColor(EnvironmentController _env)
        {
            if (ps == null) return;

            if (!b_active) return;

            if (rend == null)
            {
                rend = ps.GetComponent<UIUnityRenderer>();
            }
            rend.material.SetColor(_env._id_Panel, _env.sky.currentBlend);

            if (rend2 == null)
            {
                rend2 = ps_back_1.GetComponent<UIUnityRenderer>();
            }
            rend2.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
            if (rend3 == null)
            {
                rend3 = ps_back_2.GetComponent<UIUnityRenderer>();
            }
            rend3.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
        }
    }
    /// <summary>
    /// Autumn particles: one system with full and reduced emission ranges, switched by time of day
    /// like spring.
    /// </summary>
    [System.Serializable]
    public class Autumn
    {
        public ParticleSystem ps;
        public Range_Int range_rate;
        public Range_Int range_rate_smaller;
        [Space(20)]
        public bool b_smaller = false;
        public bool b_active;

        public void Stop()
        {
            SetSmaller(false);
            ps.Stop(true);
            b_active = false;
            b_smaller = false;
        }
        public void Play(bool _b_smaller)
        {
            SetSmaller(_b_smaller);
            ps.Play(true);
            b_active = true;
            b_smaller = _b_smaller;
        }
        public void SetSmaller(bool _b)
        {
            if (!_b)
            {
                ParticleSystem.MinMaxCurve dd1 = ps.emission.rate;
                dd1.constantMin = range_rate.from;
                dd1.constantMax = range_rate.to;
                ParticleSystem.EmissionModule em1 = ps.emission;
                em1.rate = dd1;
            }
            else
            {
                ParticleSystem.MinMaxCurve dd1 = ps.emission.rate;
                dd1.constantMin = range_rate_smaller.from;
                dd1.constantMax = range_rate_smaller.to;
                ParticleSystem.EmissionModule em1 = ps.emission;
                em1.rate = dd1;
            }
        }
        UIUnityRenderer rend;
        /// <summary>
        /// Follows the same rules as Spring.Update: morning at full rates, dusk reduced, stopped at
        /// night or when autumn's seasonal roll is off.
        /// </summary>
        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentSeason != Season.Autumn || !_env.b_season)
                {
                    Stop();
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Morning && b_smaller)
                {
                    SetSmaller(false);
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Dusk && !b_smaller)
                {
                    SetSmaller(true);
                }
                else if (_env.currentTimeOfDay == TimeOfDay.Night)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentSeason == Season.Autumn && _env.b_season)
                {
                    if (_env.currentTimeOfDay == TimeOfDay.Morning)
                    {
                        Play(false);
                    }
                    else if (_env.currentTimeOfDay == TimeOfDay.Dusk)
                    {
                        Play(true);
                    }
                }
            }
        }

        public void UpdateColor(EnvironmentController _env)
        {
            if (!b_active) return;

            if (rend == null)
            {
                rend = ps.GetComponent<UIUnityRenderer>();
            }
            rend.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
        }
    }
    /// <summary>
    /// Winter particles ignore time of day. They run whenever the season is Winter and b_season is
    /// on.
    /// </summary>
    [System.Serializable]
    public class Winter
    {
        public ParticleSystem ps;
        [Space(20)]
        public bool b_active;
        public void Stop()
        {
            ps.Stop(true);
            b_active = false;
        }
        public void Play()
        {
            ps.Play(true);
            b_active = true;
        }

        UIUnityRenderer rend;
        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentSeason != Season.Winter || !_env.b_season)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentSeason == Season.Winter && _env.b_season)
                {
                    Play();
                }
            }
        }
        public void UpdateColor(EnvironmentController _env)
        {
            if (!b_active) return;

            if (rend == null)
            {
                rend = ps.GetComponent<UIUnityRenderer>();
            }
            rend.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
        }
    }

    /// <summary>
    /// Rain follows the weather rolled in the controller's Update, but never plays in Winter.
    /// </summary>
    [System.Serializable]
    public class Rain
    {
        public ParticleSystem ps;
        [Space(20)]
        public bool b_active;
        public void Stop()
        {
            ps.Stop(true);
            b_active = false;
        }
        public void Play()
        {
            ps.Play(true);
            b_active = true;
        }
        /// <summary>
        /// Probability of rain, read by the controller each time the time of day changes.
        /// </summary>
        public float f_chance = 0.1f;

        UIUnityRenderer rend;
        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentWeather != Weather.Raining || _env.currentSeason == Season.Winter)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentWeather == Weather.Raining && _env.currentSeason != Season.Winter)
                {
                    Play();
                }
            }
        }
        public void UpdateColor(EnvironmentController _env)
        {
            if (!b_active) return;

            if (rend == null)
            {
                rend = ps.GetComponent<UIUnityRenderer>();
            }
            rend.material.SetColor(_env._id_Panel, _env.sky.currentBlend);
        }
    }

    /// <summary>
    /// Stars play only at night. They are held off while it rains or while winter's seasonal effect
    /// is on.
    /// </summary>
    [System.Serializable]
    public class Star
    {
        public ParticleSystem ps;
        [Space(20)]
        public bool b_active;
        public void Stop()
        {
            ps.Stop(true);
            b_active = false;
        }
        public void Play()
        {
            ps.Play(true);
            b_active = true;
        }

        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentTimeOfDay != TimeOfDay.Night || (_env.currentSeason == Season.Winter && _env.b_season) || _env.rain.b_active)
                {
                    Stop();
                }
            }
            else
            {
                if (_env.currentTimeOfDay == TimeOfDay.Night && (!(_env.currentSeason == Season.Winter && _env.b_season) && !_env.rain.b_active))
                {
                    Play();
                }
            }
        }
    }

    /// <summary>
    /// Stop only clears the flag.
    /// </summary>
    [System.Serializable]
    public class Day
    {
        public AudioSource sfx;
        [Space(20)]
        public bool b_active;
        public float f_inSpeed = 5f;
        public float f_outSpeed = 2f;

        public void Update(EnvironmentController _env)
        {
            
        }
        public void Stop()
        {
            b_active = false;
        }
    }

    /// <summary>
    /// Ambience sound that fades in during spring nights and fades out otherwise. Unlike the
    /// particles, it does not check b_season.
    /// </summary>
    [System.Serializable]
    public class Night
    {
        public AudioSource sfx;
        [Space(20)]
        public bool b_active;
        public float f_inSpeed = 5f;
        public float f_outSpeed = 2f;

        public void Update(EnvironmentController _env)
        {
            if (b_active)
            {
                if (_env.currentTimeOfDay != TimeOfDay.Night || _env.currentSeason != Season.Spring)
                {
                    b_active = false;
                }
            }
            else
            {
                if (_env.currentTimeOfDay == TimeOfDay.Night && _env.currentSeason == Season.Spring)
                {
                    b_active = true;
                }
            }

            // Mute follows the global sound setting every frame, while the volume fade continues
            // underneath.
            sfx.mute = !AudioController.IsSoundOn;

            if (b_active)
            {
                // The volume climbs by deltaTime / f_inSpeed per second. With f_inSpeed 5, it
                // rises 0.2 per second, so going from 0 to 1 takes about 5 s. The target is
                // checked before each step is added.
                if (sfx.volume < AudioSet.volume_SFX)
                {
                    sfx.volume += Time.deltaTime / f_inSpeed;
                }
            }
            else
            {
                if (sfx.volume > 0)
                {
                    // It falls by deltaTime / f_outSpeed per second; with 2, a full fade-out takes
                    // about 2 s.
                    sfx.volume -= Time.deltaTime / f_outSpeed;
                }
            }
        }
        public void Stop()
        {
            b_active = false;
        }
    }
    #endregion
}
