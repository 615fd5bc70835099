/*
 * A test component whose Start calls addListeners and OnDestroy calls removeListeners; both of
 * these methods, and Awake, Update and the Debug menu entry, are empty.
 */
using UnityEngine;

/// <summary>
/// 多人网络游戏-测试 
/// 需要装上UNet，主要是用来测试使用预制
/// </summary>
public class NetworkPlayerLogger : MonoBehaviour {
	
	public void addListeners( ) {
	}
	
	public void removeListeners( ) {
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
