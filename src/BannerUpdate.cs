using UnityEngine;

/// <summary>
/// Marks a UIAnchor pinned to a screen edge (set up by AddBannerAnchor); id names the side:
/// "T", "TL", "TR", "B", "BL", "BR".
/// </summary>
public class BannerUpdate : MonoBehaviour
{
	public string id;
}
