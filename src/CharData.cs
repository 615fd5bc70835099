/*
 * Per-character save entry holding lock state, level, experience, owned skin IDs and energy
 * refresh state.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class CharData {
	public string ID;
	public bool b_locked;
	public int i_lvl;
	public float f_exp;
	public List<string> l_csIDs = new List<string>();

	public int i_energyLeft;
	public double d_energyRefresh;
	public bool b_readyEnergyFullNotified = true;
}
