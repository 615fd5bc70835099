using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Serializable pairing of a font and its label objects, so the groups can show in the Inspector,
/// which does not display dictionaries.
/// </summary>
[Serializable]
public class LabelUsingSet {
	public Font font;
	public List<GameObject> list_go;
}

/// <summary>
/// Editor command that groups every UILabel in the scene by its trueTypeFont and stores the groups
/// in list_font. For each root it activates inactive descendants, scans all active labels, and then
/// restores them. The scan is scene-wide on every pass, so each label is recorded once per root;
/// with two roots, each label appears twice.
/// </summary>
public class LabelChecker : MonoBehaviour {
	public List<GameObject> go_root;
	public List<LabelUsingSet> list_font;

	[ContextMenu("Search UI Button Offset")]
	void searchUIButtonOffset() {

		// Results are reset on each run so earlier scans don't carry over.
		list_font = new List<LabelUsingSet>();

		Dictionary<Font, List<GameObject>> d_font = new Dictionary<Font, List<GameObject>>();

		for ( int k = 0 ; k < go_root.Count ; k++ ) {

			var t_allChidren = go_root[k].GetComponentsInChildren(typeof(Transform), true);
			List<GameObject> l_disabled = new List<GameObject> ();
			for (int j = 0 ; j < t_allChidren.Length ; j++ ) {
				if( !t_allChidren[j].gameObject.activeSelf ) {
					l_disabled.Add( t_allChidren[j].gameObject );
					t_allChidren[j].gameObject.SetActive( true );
				}
			}
			UILabel[] p_labels = (UILabel[])FindObjectsOfType(typeof(UILabel));;
			for ( int i = 0 ; i < p_labels.Length ; i++ ) {
				if( !d_font.ContainsKey( p_labels[i].trueTypeFont ) ) {
					d_font.Add( p_labels[i].trueTypeFont, new List<GameObject>() );
				}
				d_font[ p_labels[i].trueTypeFont ].Add( p_labels[i].gameObject );
			}
			for ( int i = 0 ; i < l_disabled.Count ; i++ ) {
				l_disabled[i].SetActive( false );
			}

		}

		// Copies the dictionary into list_font; the order follows dictionary enumeration, not any
		// font order.
		foreach( KeyValuePair<Font, List<GameObject>> pair in d_font ) {

			LabelUsingSet temp = new LabelUsingSet();
			temp.font = pair.Key;
			temp.list_go = pair.Value;
			list_font.Add( temp );

		}
	}

	[ContextMenu("Clear Up")]
	void clearUp() {

		list_font = new List<LabelUsingSet>();

	}
}
