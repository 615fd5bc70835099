/*
 * Serializable record pairing an ad ID with a stored count.
 */
using System;

[System.Serializable]
public class AdData {
	public int i_count;
	public string s_ID;
}
