// Stand-in for NGUI's UICamera: the event camera; headless, events come from the host through Notify.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// One touch (or the mouse) and the objects it is on.
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public GameObject last;
	}

	public delegate void OnScreenResize();

	/// Every UICamera in the loaded scenes, first come first.
	static List<UICamera> list = new List<UICamera>();

	/// The touch whose event is being delivered, else null.
	public static MouseOrTouch currentTouch;
	public static GameObject selectedObject;
	public static OnScreenResize onScreenResize = delegate { };

	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	/// The first enabled UICamera on an active object.
	public static UICamera eventHandler
	{
		get
		{
			foreach (UICamera cam in list)
				if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy) return cam;
			return null;
		}
	}

	public static Camera mainCamera
	{
		get { UICamera cam = eventHandler; return cam != null ? cam.cachedCamera : null; }
	}

	void Awake() { if (!list.Contains(this)) list.Add(this); }
	void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	void OnDestroy() { list.Remove(this); }

	/// Sends the event funcName (with obj as its argument, if any) to the scripts of an active go,
	/// as a touch on go: OnPress(true), OnPress(false) and OnClick make a tap.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		MouseOrTouch before = currentTouch;
		if (currentTouch == null) currentTouch = new MouseOrTouch { current = go, pressed = go, last = go };
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		currentTouch = before;
	}
}
