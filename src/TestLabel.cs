/*
 * Each frame it increments a counter and writes it into lbl, optionally right-padded with zeros to
 * ten characters. It can also fill lbl_else with the zeros that would bring lbl up to ten
 * characters. ToCharArray is a standalone helper that writes an int's digits into a char array
 * without building a string.
 */
using UnityEngine;
using DG.Tweening;
using System;

using System.Text;

public class TestLabel : MonoBehaviour 
{
    public UILabel lbl;
    public UILabel lbl_else;

    public bool b_pad;
    public bool b_else;

    public int _i;
    public int i_cache = -1;
    StringBuilder _sb = new StringBuilder();
    char[] buffer = new char[10]; 

	#region frequently used

	public void addListeners( )
	{

	}

	public void removeListeners( )
	{
		
	}

	#endregion

	// Use this for initialization
	void Awake( )
	{

	}
	
	// Use this for initialization
	void Start( )
	{
		addListeners( );
	}

	void OnDestroy()
	{
		removeListeners( );
	}
	
	// Update is called once per frame
	void Update( )
	{
        _i++;
        if(_i != i_cache)
        {
            i_cache = _i;

            // Padding adds zeros on the right, so 42 becomes "4200000000".
            if(!b_pad) lbl.text =  Convert.ToString(i_cache);
            else lbl.text = i_cache.ToString().PadRight(10, '0');
            
            // lbl_else is rebuilt only when its length differs from the missing count, reusing
            // _sb. With padding on, lbl is already ten long, so lbl_else ends up empty.
            if(b_else && lbl.text.Length <= 10 && lbl_else.text.Length != 10 - lbl.text.Length)
            {
                _sb.Length = 0;
                _sb.Append('0', 10 - lbl.text.Length);

                lbl_else.text = _sb.ToString();
            }
        }
	}

    /// <summary>
    /// Writes value's decimal digits into buffer from bufferIndex and returns how many were
    /// written, for non-negative values. The nested comparisons count the digits: 4567 is below
    /// 100000 and 10000 but not below 1000, giving 1 + 3 = 4. The loop fills positions from the
    /// last digit backwards, and up to 10 slots past bufferIndex may be written.
    /// </summary>
    public static int ToCharArray(int value, char[] buffer, int bufferIndex)
    {
        if (value == 0)
        {
            buffer[bufferIndex] = '0';
            return 1;
        }

        int digits = 1 + 
            ((value < 100000) ? ((value < 1000) ? ((value < 100) ? ((value < 10) ? 0 : 1) : 2) : ((value < 10000) ? 3 : 4))
                                            : ((value < 10000000) ? ((value < 1000000) ? 5 : 6) : ((value < 100000000) ? 7 : ((value < 1000000000) ? 8 : 9))));

        for (int i = digits - 1; i >= 0; --i)
        {
            buffer[bufferIndex + i] = (char)('0' + (value % 10));
            value /= 10;
        }

        return digits;
    }

	#region debug

	[ContextMenu("Debug")]
	void d_debug( )
	{
		
	}

	#endregion
}
