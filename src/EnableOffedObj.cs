/*
 * Editor context-menu commands that switch on every inactive object under the roots and record
 * them. They can later switch the recorded objects off again. The record list only grows until
 * Clear Up replaces it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class EnableOffedObj : MonoBehaviour {
	public List<GameObject> go_root;
	public List<GameObject> go_disabledObject;

	[ContextMenu("Enable Disabled Object")]
	void enableDisabledObj() {

			for ( int i = 0 ; i < go_root.Count ; i++ ) {
					
					// includeInactive is true, so children under inactive parents are found as
					// well.
					var t_allChidren = go_root[i].GetComponentsInChildren(typeof(Transform), true);

					for (int j = 0 ; j < t_allChidren.Length ; j++ ) {

						if( !t_allChidren[j].gameObject.activeSelf ) {

							go_disabledObject.Add( t_allChidren[j].gameObject );
							t_allChidren[j].gameObject.SetActive( true );

						}
				
					}

			}

	}

	[ContextMenu("Disable Back Object")]
	void DisableBackObj() {

		// Deactivates every recorded object but keeps the list, so run Clear Up before the next
		// enable round.
		for ( int i = 0 ; i < go_disabledObject.Count ; i++ ) {
						
						go_disabledObject[i].SetActive( false );

		}

	}

	[ContextMenu("Clear Up")]
	void clearUp() {

		go_disabledObject = new List<GameObject>();

	}
}
