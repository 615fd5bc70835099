/*
 * Each frame, in edit mode too, copies the first five color keys of a Gradient into the material
 * of a UITexture, along with a centre point in screen pixels and the nearest and farthest
 * distances from it to the screen. The centre is set as an offset from the middle of the screen,
 * in fractions of screen size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGradient : MonoBehaviour
{
	public UITexture tex;
	[Space(20)]
	public Gradient gradient;
	[Space(5)]
	public Vector2 center;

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
		d_apply2();
	}

	[ContextMenu("Debug3")]
	void d_apply2()
	{
		Material m_tool = null;
		// While playing, the material comes from the texture's draw call, which may not exist yet,
		// so the frame is skipped until it does.
		if(Application.isPlaying && tex.drawCall == null)
		{
			return;
		}
		m_tool = Application.isPlaying ? tex.drawCall.dynamicMaterial : tex.material;

		if(m_tool)
		{
			// This reads keys 0 to 4, so the gradient needs at least five color keys; any keys
			// after the fifth are ignored.
			m_tool.SetColor ("_grad_color_1", gradient.colorKeys[0].color);
			m_tool.SetColor ("_grad_color_2", gradient.colorKeys[1].color);
			m_tool.SetColor ("_grad_color_3", gradient.colorKeys[2].color);
			m_tool.SetColor ("_grad_color_4", gradient.colorKeys[3].color);
			m_tool.SetColor ("_grad_color_5", gradient.colorKeys[4].color);

			m_tool.SetFloat ("_grad_time_1", gradient.colorKeys[0].time);
			m_tool.SetFloat ("_grad_time_2", gradient.colorKeys[1].time);
			m_tool.SetFloat ("_grad_time_3", gradient.colorKeys[2].time);
			m_tool.SetFloat ("_grad_time_4", gradient.colorKeys[3].time);
			m_tool.SetFloat ("_grad_time_5", gradient.colorKeys[4].time);

			// center offset

			Vector2 m_pos = new Vector2 ((center.x + 0.5f) * Screen.width, (center.y + 0.5f) * Screen.height);

			// dist

			float m_minDist = -1;

			float m_d = -1;
			float m_d2 = -1;

			// An offset beyond ±0.5 puts the centre off screen. For example, center (1, 1) on a
			// 1000x500 screen gives m_pos (1500, 750) and edge gaps of 500 and 250, so the min
			// distance is about 559.
			if(center.x > 0.5f || center.x < -0.5f || center.y > 0.5f || center.y < -0.5f)
			{
				if(center.x > 0.5f)
				{
					if(m_d < 0)
					{
						m_d = m_pos.x - Screen.width;
					}else{
						m_d = Mathf.Min(m_d, m_pos.x - Screen.width);
					}
				}else if(center.x < -0.5f)
				{
					if(m_d < 0)
					{
						m_d = -m_pos.x;
					}else{
						m_d = Mathf.Min(m_d, -m_pos.x);
					}
				}

				if(center.y > 0.5f)
				{
					if(m_d2 < 0)
					{
						m_d2 = m_pos.y - Screen.height;
					}else{
						m_d2 = Mathf.Min(m_d2, m_pos.y - Screen.height);
					}
				}else if(center.y < -0.5f)
				{
					if(m_d2 < 0)
					{
						m_d2 = -m_pos.y;
					}else{
						m_d2 = Mathf.Min(m_d2, -m_pos.y);
					}
				}

				m_minDist = new Vector2 (m_d, m_d2).magnitude;
			}else{
				m_minDist = 0;
			}

			// max

			float m_maxDist = 0;

			// This is the largest distance to the four screen corners; a centred point on a
			// 1000x500 screen gets about 559.
			m_maxDist = Vector2.Distance(Vector2.zero, m_pos);
			m_maxDist = Mathf.Max(m_maxDist, Vector2.Distance(new Vector2 (Screen.width, 0), m_pos));
			m_maxDist = Mathf.Max(m_maxDist, Vector2.Distance(new Vector2(0, Screen.height), m_pos));
			m_maxDist = Mathf.Max(m_maxDist, Vector2.Distance(new Vector2(Screen.width, Screen.height), m_pos));

			// apply

			m_tool.SetVector ("_CentrePoint", new Vector4 (m_pos.x, m_pos.y, 0, 0));
			m_tool.SetFloat("_MinDist", m_minDist);
			m_tool.SetFloat("_MaxDist", m_maxDist);
			m_tool.SetVector("_Dimension", new Vector4(Screen.width, Screen.height, 0, 0));
		}
	}
}
