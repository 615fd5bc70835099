/*
 * Drives sky colors by blending between neighbouring entries of a list of gradients. A fractional
 * position comes from three places: the tween (UpdateValue), a direct value (SetIndex), or
 * DebugSettings on every frame while debug sky mode is on (Update). _Update splits that position
 * into two indices and a weight, then blends color keys, center, tints and cloud tints with them.
 * Gradient keys go to the linked UIGradientTexture at a throttled rate, while tint values update
 * on every call. Key arrays are cached in Awake, so the gradients must be set up before it runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGradientAnimation : MonoBehaviour
{
	public List<Gradient> gradients;
	public List<Vector2> centers;

	[Space(5f)]
	public List<Color> tints;
	public List<Color> tints_tile;
	public List<Color> tints_tile_android;

	[Space(20f)]
	public UIGradientTexture gradient_texture;
	public TweenValue twn;

	[Space(20f)]
	public float f_interval_apply = 0.041667f; //update at 24hz
	/// <summary>
	/// Seconds gathered since the last key push; _Update subtracts one interval per push, so
	/// leftover time carries over instead of being dropped.
	/// </summary>
	float f_timer_apply;

	[Space(5f)]
	public List<UIPanel> panels_tint;
	public UIPanel panel_tint_UI;

	public float current_linear { get { return twn.tweenFactor; } }
	[Space(20f)]
	public float current;
	public Color currentBlend;
	public Color currentTint;

	[Space(20f)]
	public List<Color> cloudTints;
	public List<Color> cloudTints_front;
	public Color currentCloudTint;
	public Color currentCloudTint_front;

	public void UpdateValue()
	{
		if(!Application.isPlaying)
			return;

		// In debug sky mode Update drives current instead, so the tween value is ignored here.
		if(DebugSettings.Instance.b_sky)
			return;

		// Maps the tween value onto the gradient range; with 5 gradients a value of 0.6 gives 2.4,
		// which blends gradient 2 into 3 at 0.4.
		current = twn.value * (gradients.Count-1);
		_Update();
	}

	public void SetIndex(float _i)
	{
		// The argument is a position in gradient units, not a 0..1 factor; with no gradients
		// nothing is stored.
		if(gradients.Count == 0)
			return;
		
		current = _i;
		
		_Update();
	}

	/// <summary>
	/// Key arrays per gradient index, filled in Awake and read by _Update during play so the
	/// Gradient objects are not queried on every push.
	/// </summary>
	Dictionary<int, GradientColorKey[]> _d_cachedColorKeys = new Dictionary<int, GradientColorKey[]>();
	Dictionary<int, GradientAlphaKey[]> _d_cachedAlphaKeys = new Dictionary<int, GradientAlphaKey[]>();
	GradientColorKey[] _colorKeys;

	void Awake()
	{
		twn.duration = DebugSettings.Instance.f_dayNightCycle;

		// Starting the timer at the full interval makes the first _Update push keys straight away.
		f_timer_apply = f_interval_apply;

		for(int i=0; i<gradients.Count; i++)
		{
			_d_cachedColorKeys[i] = gradients[i].colorKeys;
			_d_cachedAlphaKeys[i] = gradients[i].alphaKeys;
		}

		// Needs at least one gradient; the scratch array is sized by gradient 0's key count.
		_colorKeys = new GradientColorKey[gradients[0].colorKeys.Length];
	}

	void Start()
	{
		addListeners();
	}

	void OnDestroy()
	{
		removeListeners();
	}

	public void addListeners()
	{
	}

	public void removeListeners()
	{
	}

	/// <summary>
	/// In play mode returns the cached array, filling it and logging an error for any index Awake
	/// missed; in edit mode reads the gradient directly so inspector changes show at once.
	/// </summary>
	GradientColorKey[] GetCachedColorKeys(int _i)
	{
		if(Application.isPlaying)
		{
			if(_d_cachedColorKeys.ContainsKey(_i) == false)
			{
				_d_cachedColorKeys[_i] = gradients[_i].colorKeys;
				Debug.LogError("Uncached color key: " + _i);
			}

			return _d_cachedColorKeys[_i];
		}
		else
			return gradients[_i].colorKeys;
	}

	GradientAlphaKey[] GetCachedAlphaKeys(int _i)
	{
		if(Application.isPlaying)
		{
			if(_d_cachedAlphaKeys.ContainsKey(_i) == false)
			{
				_d_cachedAlphaKeys[_i] = gradients[_i].alphaKeys;
				Debug.LogError("Uncached alpha key: " + _i);
			}

			return _d_cachedAlphaKeys[_i];
		}
		else
			return gradients[_i].alphaKeys;
	}

	void _Update()
	{
		// Blending needs two gradients; with fewer, nothing is updated, tints included.
		if(gradients.Count < 2)
			return;

		float f = current;
		// When current is a whole number, i equals j and f2 is 0, so gradient i is used unchanged.
		int i = Mathf.FloorToInt(f);
		int j = Mathf.CeilToInt(f);
		float f2 = f - i;

		f_timer_apply += Time.deltaTime;
		// Outside play mode every call pushes, whatever the timer holds.
		if(f_timer_apply >= f_interval_apply || !Application.isPlaying)
		{
			f_timer_apply -= f_interval_apply;

			// Rebuilds the scratch array when gradient 0's key count differs from it.
			if(_colorKeys == null || _colorKeys.Length != GetCachedColorKeys(0).Length)
				_colorKeys = new GradientColorKey[GetCachedColorKeys(0).Length];

			GradientColorKey[] aColorKey = GetCachedColorKeys(i);
			GradientColorKey[] bColorKey = GetCachedColorKeys(j);
			GradientAlphaKey[] aAlphaKey = GetCachedAlphaKeys(i);

			// Keys are paired by position, so every gradient reached by i or j needs at least as
			// many color keys as gradient 0; both color and key time are blended.
			for(int k=0; k<_colorKeys.Length; k++)
			{
				GradientColorKey _key = _colorKeys[k];
				GradientColorKey _aKey = aColorKey[k];
				GradientColorKey _bKey = bColorKey[k];

				_key.color = Color.Lerp(_aKey.color, _bKey.color, f2);
				_key.time = Mathf.Lerp(_aKey.time, _bKey.time, f2);

				_colorKeys[k] = _key;
			}

			// Alpha keys come from gradient i alone and are not blended.
			gradient_texture.gradient.SetKeys(_colorKeys, aAlphaKey);

			if(centers.Count > 0)
			{
				Vector2 _v2 = Vector2.Lerp(centers[i], centers[j], f2);
				gradient_texture.SetCenter(_v2);
			}

			gradient_texture.Apply();
		}

		List<Color> tt = null;
		// The tile tint comes from tints_tile_android, or from the DebugSettings tints in debug
		// sky mode; like the other tint lists, it is indexed with i and j and so needs an entry
		// per gradient when not empty.
		tt = tints_tile_android;

		if(DebugSettings.Instance.b_sky)
			tt = DebugSettings.Instance.tints.ConvertAll(__x => __x.ToColor());

		if(tt.Count > 0)
			currentTint = Color.Lerp(tt[i], tt[j], f2);

		if(tints.Count > 0)
		{
			currentBlend = Color.Lerp(tints[i], tints[j], f2);

			for(int ti = 0; ti < panels_tint.Count; ti++)
				panels_tint[ti].color = new Color(currentBlend.r, currentBlend.g, currentBlend.b, currentBlend.a);

			// The UI panel gets the same blend with its alpha scaled by the DebugSettings factor.
			panel_tint_UI.color = new Color(currentBlend.r, currentBlend.g, currentBlend.b, currentBlend.a * DebugSettings.Instance.f_dayNightUI);
		}

		if(cloudTints.Count > 0)
			currentCloudTint = Color.Lerp(cloudTints[i], cloudTints[j], f2);

		if(cloudTints_front.Count > 0)
			currentCloudTint_front = Color.Lerp(cloudTints_front[i], cloudTints_front[j], f2);
	}

	void Update()
	{
		if(DebugSettings.Instance.b_sky)
		{
			current = DebugSettings.Instance.f_sky;

			_Update();
		}
	}

	[ContextMenu("Debug")]
	void d_debug()
	{
		// Copies tints_tile into a new list for tints_tile_android.
		tints_tile_android = tints_tile.ConvertAll(__x =>
		{
			return __x;
		});
	}

	[ContextMenu("Create Texture")]
	void d_create()
	{
		int i_size = 128;

		// Each gradient becomes a band 10 rows tall, stacked upward from row 0, across 128
		// columns.
		var texture = new Texture2D(i_size, gradients.Count * 10, TextureFormat.ARGB32, false);
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Bilinear;

		for(int i=0; i<i_size; i++)
		{
			float f = (float)i / (float)i_size;

			for(int j=0; j<gradients.Count; j++)
			{
				// Samples at the square root of the column's position, so column 32 (0.25) reads
				// the gradient at 0.5.
				var col = gradients[j].Evaluate(Mathf.Sqrt(f));

				for(int k=0; k<10; k++)
					texture.SetPixel(i, k + 10 * j, col);
			}
		}

		texture.Apply();

		gradient_texture.tex_gradient = texture;
		gradient_texture.Init();
	}

	[ContextMenu("Square all keys")]
	void d_sqr()
	{
		for(int i=0; i<gradients.Count; i++)
		{
			GradientColorKey[] aColorKey = gradients[i].colorKeys;
			GradientAlphaKey[] aAlphaKey = gradients[i].alphaKeys;
			
			for(int ti=0; ti<aColorKey.Length; ti++)
				aColorKey[ti].time *= aColorKey[ti].time;

			for(int ti=0; ti<aAlphaKey.Length; ti++)
			{
				aAlphaKey[ti].time *= aAlphaKey[ti].time;
				aAlphaKey[ti].alpha = 1f;
			}

			gradients[i].SetKeys(aColorKey, aAlphaKey);
		}
	}

	[ContextMenu("Remove Alphas")]
	void d_ra()
	{
		// Makes every gradient fully opaque, leaving colors and key times as they are.
		for(int i=0; i<gradients.Count; i++)
		{
			GradientColorKey[] aColorKey = gradients[i].colorKeys;
			GradientAlphaKey[] aAlphaKey = gradients[i].alphaKeys;
			
			for(int ti=0; ti<aAlphaKey.Length; ti++)
				aAlphaKey[ti].alpha = 1f;

			gradients[i].SetKeys(aColorKey, aAlphaKey);
		}
	}
}
