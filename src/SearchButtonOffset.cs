/*
 * Editor commands for UIButtonOffset components. Search collects every one in the scene into
 * list_uibo, and Update UI Offset sets pressed and duration to zero on each collected one. Both
 * commands activate inactive objects under go_root first and deactivate them again at the end.
 * Search must run before Update UI Offset, which only works through the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SearchButtonOffset : MonoBehaviour {
	public GameObject go_root;
	public List<UIButtonOffset> list_uibo;

	[ContextMenu("Search UI Button Offset")]
	void searchUIButtonOffset() {

		// Objects are activated first so FindObjectsOfType, which skips inactive objects, finds
		// buttons under inactive parents.
		var t_allChidren = go_root.GetComponentsInChildren(typeof(Transform), true);
		List<GameObject> l_disabled = new List<GameObject> ();
		for (int j = 0 ; j < t_allChidren.Length ; j++ ) {
			if( !t_allChidren[j].gameObject.activeSelf ) {
				l_disabled.Add( t_allChidren[j].gameObject );
				t_allChidren[j].gameObject.SetActive( true );
			}
		}

		// The list is replaced on each search, so entries from earlier runs are dropped.
		list_uibo = new List<UIButtonOffset>();

		UIButtonOffset[] p_uibo = (UIButtonOffset[])FindObjectsOfType(typeof(UIButtonOffset));;
		for ( int i = 0 ; i < p_uibo.Length ; i++ ) {
			
			list_uibo.Add( p_uibo[i] );
			
		}

		for ( int i = 0 ; i < l_disabled.Count ; i++ ) {
			l_disabled[i].SetActive( false );
		}
	}

	[ContextMenu("Update UI Offset")]
	void updateUIOffset() {

		// Activates the same hidden objects as the search before editing, then turns them off
		// again.
		var t_allChidren = go_root.GetComponentsInChildren(typeof(Transform), true);
		List<GameObject> l_disabled = new List<GameObject> ();
		for (int j = 0 ; j < t_allChidren.Length ; j++ ) {
			if( !t_allChidren[j].gameObject.activeSelf ) {
				l_disabled.Add( t_allChidren[j].gameObject );
				t_allChidren[j].gameObject.SetActive( true );
			}
		}

		for ( int i = 0 ; i < list_uibo.Count ; i++ ) {
			
			// Zero offset and zero duration leave the button where it is when pressed.
			list_uibo[i].pressed = new Vector3(0f, 0f, 0f);
			list_uibo[i].duration = 0f;
		}
		
		for ( int i = 0 ; i < l_disabled.Count ; i++ ) {
			l_disabled[i].SetActive( false );
		}
	}
}
