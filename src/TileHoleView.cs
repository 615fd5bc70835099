/*
 * Shows a hole's charge as a row of indicators. SetCharge and SetFullFor only store values; Update
 * counts the full timer down and recomputes every indicator each frame.
 */
using System.Collections.Generic;

using GC;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


using Ixnonia;

public class TileHoleView : MonoBehaviour
{
    public UITweenerAnimation anim;
    public Transform trans_center;
    public List<GameObject> l_charge;
    float f_full;
    int i_charge = -1;
    int i_full = 1;

    public void Play()
    {
        anim.Play("Play", true, true);
    }

    public void SetCharge(int _i, int _full)
    {
        i_charge = _i;
        i_full = _full;
    }

    public void SetFullFor(float _s)
    {
        f_full = _s;
    }

    public void addListeners()
    {
    }

    public void removeListeners()
    {
    }

    private void Awake()
    {
    }

    private void Start()
    {
        addListeners();
        SetCharge(0, 10);
    }

    private void OnDestroy()
    {
        removeListeners();
    }

    private void Update()
    {
        if (f_full > 0)
        {
            f_full -= Time.deltaTime;
        }

        for (int i = 0; i < l_charge.Count; i++)
        {
            // Indicators are read from the list's end. With 10 indicators, full 10 and charge 3, i
            // from 7 to 9 qualifies, which lights list entries 2, 1 and 0. A positive full timer
            // lights them all.
            Ixnonia.Utils.SetActive(l_charge[l_charge.Count - i - 1], f_full > 0 || i_full - i_charge <= i);
        }
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
    }
}
