using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// 多人网络游戏测试 
///	创建方式：按照官方的指导步骤创建
/// </summary>
public class mptest : NetworkBehaviour {

	public static mptest self;

	public static Dictionary<string,mptest> players = new Dictionary<string,mptest>();

	public override void OnStartLocalPlayer()
	{
		// isLocalPlayer is known from here on, not yet in Awake.
		self = this;
	}

	public void addListeners( ) {
	}
	
	public void removeListeners( ) {
	}
	
	void Awake() {
	}
	
	void Start () {
		// Keyed by netId as text, which the network identity assigns after Awake and before Start.
		players[netId.ToString()] = this;
		addListeners();
	}
	
	void OnDestroy( ) { removeListeners();}
	
	void Update () {
	}
	
	[ContextMenu("Debug")]
	void d_debug( ) {
	}
}
