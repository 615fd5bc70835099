/*
 * When the asset is enabled, turns its serialized flags and style into ApplicationChrome status
 * and navigation bar states, applies them and switches to full screen. HideStatusBar takes
 * precedence over the style, and Default and Opaque both give a plainly visible bar.
 */
using UnityEngine;

public class StatusBarHidden : ScriptableObject
{
	[SerializeField] public bool HideStatusBar;
	[SerializeField] public bool HideNaviBar;
	
	/// <summary>
	/// Read only when HideStatusBar is false.
	/// </summary>
	[SerializeField] Style style;
	enum Style
	{
		Default,
		Translucent,
		Opaque
	}

	/*
	IOS 7 UI DETAILS
	https://developer.apple.com/library/ios/documentation/userexperience/conceptual/mobilehig/Bars.html
	https://developer.apple.com/library/ios/documentation/UserExperience/Conceptual/TransitionGuide/BarsAndViewBasedAppLayout.html#//apple_ref/doc/uid/TP40013174-CH6-SW1

	http://stackoverflow.com/questions/18136768/ios-7-status-bar-hidden-in-landscape
	http://stackoverflow.com/questions/19435680/how-to-unhide-the-status-bar-in-ios-7?lq=1
	http://stackoverflow.com/questions/19236527/transparent-status-bar-and-navigation-bar-at-ios-7?lq=1
	*/

	public void OnEnable()
	{
		if (!HideStatusBar)
		{
			switch(style)
			{
				case Style.Default:
				case Style.Opaque:
					ApplicationChrome.statusBarState = ApplicationChrome.States.Visible;
					break;
				
				case Style.Translucent:
					ApplicationChrome.statusBarState = ApplicationChrome.States.TranslucentOverContent;
					break;
			}
		} else 
		{
			ApplicationChrome.statusBarState = ApplicationChrome.States.Hidden;
		}
		
		// The navigation bar depends on HideNaviBar alone; style never affects it.
		if (HideNaviBar)
		{
			ApplicationChrome.navigationBarState = ApplicationChrome.States.Hidden;
		} else
		{
			ApplicationChrome.navigationBarState = ApplicationChrome.States.Visible;
		}

		ApplicationChrome.Apply();
		Screen.fullScreen = true;
	}
}
