/*
 * Shows a non-negative integer using pre-placed digit objects: each digit place has one object per
 * digit value. A number is displayed by moving every object out of the way, then bringing back to
 * y 0 the object that matches each digit. Init must run before DisableAll or Display, since it
 * builds the lookup by digit character and the flat list from the ten inspector lists.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class TestStatUINumField : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    /// <summary>
    /// l_N holds the objects that draw digit N, indexed by digit place counted from the leftmost
    /// digit.
    /// </summary>
    public List<GameObject> l_0;
    public List<GameObject> l_1;
    public List<GameObject> l_2;
    public List<GameObject> l_3;
    public List<GameObject> l_4;
    public List<GameObject> l_5;
    public List<GameObject> l_6;
    public List<GameObject> l_7;
    public List<GameObject> l_8;
    public List<GameObject> l_9;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    private List<GameObject> l_all = new List<GameObject>();
    private Dictionary<char, List<GameObject>> d_digits = new Dictionary<char, List<GameObject>>();

    /// <summary>
    /// Scratch buffer for Display; ten characters fit the longest non-negative int, 2147483647.
    /// </summary>
    private char[] _ca = new char[10];

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"

    public void Init()
    {
        d_digits.Clear();
        d_digits[char.Parse("0")] = this.l_0;
        d_digits[char.Parse("1")] = this.l_1;
        d_digits[char.Parse("2")] = this.l_2;
        d_digits[char.Parse("3")] = this.l_3;
        d_digits[char.Parse("4")] = this.l_4;
        d_digits[char.Parse("5")] = this.l_5;
        d_digits[char.Parse("6")] = this.l_6;
        d_digits[char.Parse("7")] = this.l_7;
        d_digits[char.Parse("8")] = this.l_8;
        d_digits[char.Parse("9")] = this.l_9;
        
        l_all.Clear();
        l_all.AddRange(l_0);
        l_all.AddRange(l_1);
        l_all.AddRange(l_2);
        l_all.AddRange(l_3);
        l_all.AddRange(l_4);
        l_all.AddRange(l_5);
        l_all.AddRange(l_6);
        l_all.AddRange(l_7);
        l_all.AddRange(l_8);
        l_all.AddRange(l_9);
    }

	[ContextMenu("Disable all")]
    public void d_d()
    {
        Init();
        DisableAll(true);
    }
    public void DisableAll(bool _enable = false)
    {
        for (int i = 0; i < l_all.Count; i++)
        {
            // Objects are hidden by moving them to local y 10000 rather than by deactivating them;
            // x and z are kept.
            l_all[i].transform.localPosition = new Vector3(l_all[i].transform.localPosition.x, 10000.0f, l_all[i].transform.localPosition.z);
            if (_enable)
                Ixnonia.Utils.SetActive(l_all[i], true);
        }
    }
    public void Display(int _f)
    {
        DisableAll();

        int len = ToCharArray(_f, _ca, 0);

        // i = digit place
        for (int i = 0; i < len; i++)
        {
            // Place i uses the i-th object in that digit's list, so each list needs at least as
            // many entries as the longest number shown. Showing 305, for example, raises l_3[0],
            // l_0[1] and l_5[2].
            d_digits[_ca[i]][i].transform.localPosition = new Vector3(d_digits[_ca[i]][i].transform.localPosition.x, 0.0f, d_digits[_ca[i]][i].transform.localPosition.z);
        }
    }
    public static int ToCharArray(int value, char[] buffer, int bufferIndex)
    {
        if (value == 0)
        {
            buffer[bufferIndex] = '0';
            return 1;
        }

        int size = 1;
        // Counts digits by repeated division: for 305 the loop sees 30, then 3, then stops at 0,
        // so size is 3.
        for (int i = value / 10; i > 0; i /= 10)
            size++;

        // Fills from the rightmost slot backwards, taking the last digit each time, so callers get
        // the digits most significant first, starting at bufferIndex.
        for (int i = size - 1; i >= 0; i--)
        {
            int digit = value % 10;
            buffer[bufferIndex + i] = (char)('0' + digit);
            value /= 10;
        }

        return size;
    }

    #endregion

    #region "Protected: Functions"

    #endregion

    #region "Private: Functions"

    private void Awake()
    {

    }

    private void Start()
    {
        this.addListeners();
    }

    void OnDestroy()
    {
        this.removeListeners();
    }

    void Update()
    {

    }

    public void addListeners()
    {
    }
    public void removeListeners()
    {
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {

    }

    #endregion

    #region "Getter or Setter: Functions"

    #endregion
}
