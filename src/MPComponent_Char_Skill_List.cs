/*
 * Builds a character's skill list and makes its entries act as a group. Opening one entry's
 * details hides the others, and closing it shows them again once its close animation ends. Init
 * must run before the other methods, since they read the character it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MPComponent_Char_Skill_List : MonoBehaviour {

    public UIGrid grid;

    public List<MPComponent_Char_Skill_Item>        l_items         = new List<MPComponent_Char_Skill_Item>();
    public List<string>                             l_demo_ytID     = new List<string>();

    CharData        m_char;

    public void Init(string _cID, Action<int> _clickedInfo, Action<int> _hideInfo, Action<int> _clickedDemo)  {
        m_char = PlayerData.Instance.GetCharData(_cID);

        // A character with no saved data is treated as level 1, so its entries still set up.
        if( m_char == null ) {
            m_char = new CharData() { i_lvl = 1, ID = _cID };
        }

        for( int i = 0; i < l_items.Count; i++ ) {
            // The loop index is copied so each lambda reports its own entry rather than the final
            // value of i.
            int index = i;

            l_items[index].gameObject.SetActive(true);

            l_items[index].Init(m_char.i_lvl, () => {
                _clickedInfo(index);
            }, () => {
                _hideInfo(index);
            }, () => {
                _clickedDemo(index);
            });
        }
    }

    public void ShowInfo(int _i) {
        l_items[_i].ShowDetails(m_char.i_lvl);

        for( int i = 0; i < l_items.Count; i++ ) {
            if( _i != i ) {
                l_items[i].Hide();
            }
        }
    }

    public void HideInfo(int _i) {
        l_items[_i].HideDetails(() => {
            for( int i = 0; i < l_items.Count; i++ ) {
                if( _i != i ) {
                    l_items[i].Show();
                }
            }
        });
    }

    public void ShowDemo(int _i) {
        // A demo opens only when a video ID exists for this character and skill index. The lookup
        // runs once here to test and again to open the preview.
        if( !string.IsNullOrEmpty(ResourceController.Instance.GetYTID(m_char.ID, _i)) ) {
            AnalyticsController.LogEvent(string.Format("mp_watch_demo_{0}_{1}", m_char.ID, _i));

            UIController_MP.Instance.Char_SkillPreview(ResourceController.Instance.GetYTID(m_char.ID, _i));
        }
    }

    #region UNITY
    public void addListeners() {
    }

    public void removeListeners() {
    }

    void Awake() {
    }

    void Start() {
        addListeners();
    }

    void OnDestroy() {
        removeListeners();
    }

    void Update() {
    }
    #endregion
    [ContextMenu("Debug")]
    void d_debug() {
    }
}
