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
	}

	public void addListeners( ) {
	}
	
	public void removeListeners( ) {
	}
	
	void Awake() {
		// Keyed by netId as text. Registering under an id that is already present replaces the
		// earlier entry.
		players[netId.ToString()] = this;
		// self holds the local player's instance, if it is known at this point.
		if(isLocalPlayer)
			self = this;
	}
	
	void Start () {
		addListeners();
	}
	
	void OnDestroy( ) { removeListeners();}
	
	void Update () {
	}
	
	[ContextMenu("Debug")]
	void d_debug( ) {
	}
}
