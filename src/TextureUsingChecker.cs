/*
 * Editor command that stores each distinct mainTexture used by a UITexture in the scene in list_t.
 * It activates inactive objects under go_root before the scan and deactivates them again
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;

public class TextureUsingChecker : MonoBehaviour {
	public GameObject go_root;
	public List<Texture> list_t;
	
	[ContextMenu("Search UI Button Offset")]
	void searchUIButtonOffset() {
		
		// Inactive objects are activated first so FindObjectsOfType, which skips them, can include
		// their textures.
		var t_allChidren = go_root.GetComponentsInChildren(typeof(Transform), true);
		List<GameObject> l_disabled = new List<GameObject> ();
		for (int j = 0 ; j < t_allChidren.Length ; j++ ) {
			if( !t_allChidren[j].gameObject.activeSelf ) {
				l_disabled.Add( t_allChidren[j].gameObject );
				t_allChidren[j].gameObject.SetActive( true );
			}
		}
		
		list_t = new List<Texture>();
		
		UITexture[] p_tex = (UITexture[])FindObjectsOfType(typeof(UITexture));;
		for ( int i = 0 ; i < p_tex.Length ; i++ ) {
			// Contains keeps each texture only once, so several UITextures sharing one texture
			// produce a single entry.
			if(!list_t.Contains(p_tex[i].mainTexture)) {
				list_t.Add(p_tex[i].mainTexture);
			}
		}

		for ( int i = 0 ; i < l_disabled.Count ; i++ ) {
			l_disabled[i].SetActive( false );
		}
	}
}
