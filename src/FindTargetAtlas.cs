/*
 * Editor command that logs the name of every UISprite using the target atlas. It first activates
 * inactive objects under go_root so that FindObjectsOfType, which skips inactive objects, can see
 * them. It then makes those objects inactive again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class FindTargetAtlas : MonoBehaviour {
	public GameObject go_root;
	public UIAtlas targetUIAtlas;

	[ContextMenu("Find Target Atlas")]
	public void findTargetAtlas() {
			
			var t_allChidren = go_root.GetComponentsInChildren(typeof(Transform), true);
			List<GameObject> l_disabled = new List<GameObject> ();
			for (int j = 0 ; j < t_allChidren.Length ; j++ ) {
				if( !t_allChidren[j].gameObject.activeSelf ) {
					l_disabled.Add( t_allChidren[j].gameObject );
					t_allChidren[j].gameObject.SetActive( true );
				}
			}
			// The search covers the whole loaded scene, not just go_root, so matching sprites
			// elsewhere are logged too.
			UISprite[] p_sprites = (UISprite[])FindObjectsOfType(typeof(UISprite));;
			for ( int i = 0 ; i < p_sprites.Length ; i++ ) {
				if( p_sprites[i].atlas == targetUIAtlas ) {
					DebugLog.Log(p_sprites[i].gameObject.name);
				}
			}
			for ( int i = 0 ; i < l_disabled.Count ; i++ ) {
				l_disabled[i].SetActive( false );
			}

			DebugLog.Log("Finish");
	}
}
