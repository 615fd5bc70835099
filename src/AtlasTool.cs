using UnityEngine;
using System.Collections.Generic;
using System;
#if UNITY_EDITOR
    using UnityEditorInternal;
    using UnityEditor;
#endif

public class AtlasTool : MonoBehaviour {

    #region declaration

    [Space(50)]
    public UIAtlas _find_atlas;
    public string _find_name;

    [Space(50)]
    public UIAtlas transfer_from;
    public UIAtlas transfer_to;
    [Space(10)]
    public GameObject base_object;

	public List<AtlasEntries> l_entries = new List<AtlasEntries>();
    [Space(50)]
    public List<AtlasSpriteNameEntries> l_nameEntries = new List<AtlasSpriteNameEntries>();
    public List<UISprite> _find_result = new List<UISprite>();

    [System.Serializable]
    public class AtlasEntries
    {
        public UIAtlas atlas;
        public List<UISprite> l_sprites = new List<UISprite>();
        public List<string> l_spriteNames = new List<string>();
        [Space(20)]
        public List<UISprite> l_spritesWithMissingNames = new List<UISprite>();
    }

    [System.Serializable]
    public class AtlasSpriteNameEntries
    {
        public string s_atlasName;
        public List<string> l_spriteNames = new List<string>();
    }
    #endregion
	


    #region Initialization

        public void addListeners()
        {
           
        }
        public void removeListeners()
        {
            
        }
    #endregion


          
    #region UnityMonobehaviourMethods
        void Update()
        {
        
        }
    #endregion
        
    #region debug
        [ContextMenu("Debug")]
        void d_debug()
        {
        }
    #endregion


}
