using UnityEngine;
using System.Collections.Generic;

public class TestAnimObj : MonoBehaviour 
{
	public List<Transform> l_trans;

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
	void Update()
	{
		// Ping-pong index over the list: with 4 transforms the cycle is 6 frames, visiting
		// 0,1,2,3,2,1. Needs at least 2 entries.
		var _idx = Time.frameCount % (l_trans.Count + l_trans.Count - 2);
		if(_idx >= l_trans.Count) _idx = (l_trans.Count - 2) + (l_trans.Count - _idx);
		transform.position = l_trans[_idx].position;
	}

	#region debug

	[ContextMenu("Debug")]
	void d_debug( )
	{
		
	}

	#endregion
}
