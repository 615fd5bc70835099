/*
 * Serializable pair of a key string and an integer that defaults to two.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ThemeData {
    public string s_key;
    public int i_hLevel = 2;
}
