using UnityEngine;

/// <summary>
/// Draws the object's Unity renderer (a particle system) among NGUI widgets. It owns the
/// renderer's material, so that colour changes made through it stay on this object.
/// </summary>
public class UIUnityRenderer : MonoBehaviour
{
	Material m_material;

	public Material material
	{
		get
		{
			if (m_material == null)
			{
				Renderer _r = GetComponent<Renderer>();
				m_material = _r != null ? _r.material : new Material(Shader.Find("Unlit/Transparent Colored"));
			}
			return m_material;
		}
	}
}
