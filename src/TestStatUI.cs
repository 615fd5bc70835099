/*
 * Shows runtime statistics through five number fields. Awake initialises each field once, and
 * every frame Update passes each one an integer: game time, frame count, frame delta, real time
 * and managed heap size.
 */
using UnityEngine;
using DG.Tweening;
using System;


public class TestStatUI : MonoBehaviour 
{
	public TestStatUINumField nf_time;
	public TestStatUINumField nf_frame;
	public TestStatUINumField nf_dt;
	public TestStatUINumField nf_rt;
	public TestStatUINumField nf_gc;

	public UnityEngine.UI.Text text;

	#region frequently used

	public void addListeners( )
	{

	}

	public void removeListeners( )
	{
		
	}

	#endregion

	// Use this for initialization
	void Awake( )
	{
		nf_time.Init();
		nf_frame.Init();
		nf_dt.Init();
		nf_rt.Init();
		nf_gc.Init();
	}
	
	// Use this for initialization
	void Start( )
	{
		addListeners( );
	}

	void OnDestroy()
	{
		removeListeners( );
	}
	
	// Update is called once per frame
	void Update( )
	{
		// Seconds become whole milliseconds by truncation, so 1.2345 s shows 1234.
		nf_time.Display((int)(Time.time * 1000));
		nf_frame.Display(Time.frameCount);
		nf_dt.Display((int)(Time.deltaTime * 1000));
		nf_rt.Display((int)(Time.realtimeSinceStartup * 1000));
		// false reads the current total without forcing a collection. The long byte count is cast
		// to int and wraps once it exceeds int.MaxValue.
		nf_gc.Display((int)(System.GC.GetTotalMemory(false)));
	}

	#region debug

	[ContextMenu("Debug")]
	void d_debug( )
	{
		nf_time.d_d();
		nf_frame.d_d();
		nf_dt.d_d();
		nf_rt.d_d();
		nf_gc.d_d();
	}

	#endregion
}
