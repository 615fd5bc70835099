/*
 * Draws a Gradient as a radial fill on a UI texture widget by baking it into a one-row texture and
 * passing a shader the center and scaling terms. Init creates and binds the texture. Apply is
 * called after SetCenter or gradient edits; it resamples the gradient, rebinds the texture when
 * needed and recomputes the shader values from the current screen size. In play mode both methods
 * use the draw call's dynamic material and do nothing until that draw call exists; in edit mode
 * they use the widget's material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGradientTexture : MonoBehaviour
{
	public UITexture tex;

	[Space(20f)]
	public Texture2D tex_gradient;
	public Gradient gradient;
	public Vector2 center;

	/// <summary>
	/// Width in pixels of the baked gradient row, which is also the number of samples Apply takes.
	/// </summary>
	public int i_size = 32;

	Color32[] _colors;
	int id_tex_gradient;
	int id_center;
	int id_asp2;
	int id_minus;
	int id_multiply;

	/// <summary>
	/// Set once Apply has bound the texture; in play mode, later calls skip the rebind unless the
	/// material has lost it.
	/// </summary>
	bool b_inited = false;

	void Awake()
	{
		id_tex_gradient = Shader.PropertyToID("_tex_gradient");
		id_center = Shader.PropertyToID("_center");
		id_asp2 = Shader.PropertyToID("_asp2");
		id_minus = Shader.PropertyToID("_minus");
		id_multiply = Shader.PropertyToID("_multiply");

		Init();
	}

	[ContextMenu("Init")]
	public void Init()
	{
		Material m = null;
		
		if(Application.isPlaying)
		{
			if(tex.drawCall == null)
				return;

			m = tex.drawCall.dynamicMaterial;
		}
		else
		{
			m = tex.material;
		}

		// Each Init makes a new texture and replaces any assigned one; its pixels start zeroed, as
		// transparent black, until Apply fills them.
		tex_gradient = new Texture2D(i_size, 1, TextureFormat.ARGB32, false);
		tex_gradient.filterMode = FilterMode.Bilinear;
		tex_gradient.wrapMode = TextureWrapMode.Clamp;

		_colors = new Color32[i_size];
		tex_gradient.SetPixels32(_colors);
		tex_gradient.Apply(false);

		m.SetTexture(id_tex_gradient, tex_gradient);
	}

	[ContextMenu("Apply")]
	public void Apply()
	{
		Material m = null;
		
		if(Application.isPlaying)
		{
			if(tex.drawCall == null)
				return;

			m = tex.drawCall.dynamicMaterial;
		}
		else
		{
			m = tex.material;
		}

		if(tex_gradient == null)
			Init();

		// center is an offset from the screen middle in screen fractions, within -0.5..0.5 while
		// on screen; v2 is that point in pixels and center_ the same point in 0..1 coordinates for
		// the shader.
		Vector2 v2 = new Vector2((center.x + 0.5f) * Screen.width, (center.y + 0.5f) * Screen.height);
		Vector2 center_ = new Vector2(center.x + 0.5f, center.y + 0.5f);
		float f_diff_x = 0f;
		float f_diff_y = 0f;
		
		// For a center off screen, f_diff_x and f_diff_y hold how far past each edge it lies, so
		// on a 1000 pixel wide screen center.x 0.7 gives v2.x 1200 and f_diff_x 200; inside the
		// screen both stay 0.
		if(center.x > 0.5 || center.x < -0.5 || center.y > 0.5 || center.y < -0.5)
		{
			if(center.x > 0.5)
			{
				f_diff_x = v2.x - Screen.width;
			}
			else if(center.x < -0.5)
			{
				f_diff_x = 0f - v2.x;
			}
			
			if(center.y > 0.5)
			{
				f_diff_y = v2.y - Screen.height;
			}
			else if(center.y < -0.5)
			{
				f_diff_y = 0f - v2.y;
			}
		}
		
		float f_diff_sqr = f_diff_x * f_diff_x + f_diff_y * f_diff_y;

		//get furthest corner
		float f_dist = 0f;
		float f_x = 0f;
		float f_y = 0f;
		float f_dist_new = 0f;
		// Starting from the bottom-left origin, each larger corner distance replaces f_dist, so it
		// ends as the distance to the furthest corner.
		f_dist = Vector2.Distance(Vector2.zero, v2);
		
		if((f_dist_new = Vector2.Distance(new Vector2(Screen.width, 0f), v2)) > f_dist)
		{
			f_dist = f_dist_new;
			f_x = Screen.width;
			f_y = 0f;
		}
		
		if((f_dist_new = Vector2.Distance(new Vector2(0f, Screen.height), v2)) > f_dist)
		{
			f_dist = f_dist_new;
			f_x = 0f;
			f_y = Screen.height;
		}
		
		if((f_dist_new = Vector2.Distance(new Vector2(Screen.width, Screen.height), v2)) > f_dist)
		{
			f_dist = f_dist_new;
			f_x = Screen.width;
			f_y = Screen.height;
		}
		
		f_x -= v2.x;
		f_y -= v2.y;
		float f_dist_real_sqr = f_dist * f_dist;

		if(_colors == null)
			_colors = new Color32[i_size];

		for(int i=0; i<_colors.Length; i++)
			_colors[i] = gradient.Evaluate((float)i / (float)_colors.Length);

		tex_gradient.SetPixels32(_colors);
		tex_gradient.Apply(false);

		// In play mode the texture is bound once and again only if the material has lost it; in
		// edit mode it is rebound on every call.
		if(!b_inited || m.GetTexture(id_tex_gradient) == null || !Application.isPlaying)
		{
			m.SetTexture(id_tex_gradient, tex_gradient);
			b_inited = true;
		}

		m.SetVector(id_center, center_);
		// _asp2 is the aspect ratio squared; _minus and _multiply are squared pixel distances
		// divided by height squared. On a 1000x500 screen with center 0, the furthest corner is
		// squared 312500 away, giving _multiply 250000/312500 = 0.8, _minus 0 and _asp2 4.
		m.SetFloat(id_asp2, (float)Screen.width / (float)Screen.height * ((float)Screen.width / (float)Screen.height));
		m.SetFloat(id_minus, f_diff_sqr / (Screen.height * Screen.height));
		m.SetFloat(id_multiply, (Screen.height * Screen.height / (f_dist_real_sqr - f_diff_sqr)));
	}

	public void SetCenter(Vector2 _v2)
	{
		center = _v2;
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

	void Update()
	{
	}

	[ContextMenu("Create")]
	public void d_create()
	{
		// Encodes a fresh i_size by 1 texture and writes it as gradient.png in the folder above
		// the project's data path.
		tex_gradient = new Texture2D(i_size, 1, TextureFormat.ARGB32, false);
		tex_gradient.filterMode = FilterMode.Bilinear;
		tex_gradient.wrapMode = TextureWrapMode.Clamp;
		tex_gradient.Apply();

		byte[] bytes = tex_gradient.EncodeToPNG();
		System.IO.File.WriteAllBytes(Application.dataPath + "/../gradient.png", bytes);
	}
}
