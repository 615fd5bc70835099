/*
 * Logs each client connection to the UNet network manager at error level after the base class
 * handles it; the listener hooks run from Start and OnDestroy and are empty.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 多人网络游戏，测试网络层的网路连接及一些使用 
/// 需要装上UNet
/// </summary>
public class NetworkManagerLogger : NetworkManager {

	public void addListeners( ) {
	}
	
	public void removeListeners( ) {
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		//创建角色的开关在这里呀！！！
		base.OnClientConnect(conn);

		Debug.LogError("OnClientConnect: " + conn.address + ", " + conn.connectionId);
	}

	void Awake() {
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
