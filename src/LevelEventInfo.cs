using UnityEngine;

/// <summary>
/// Serializable so Unity can save these fields and edit them in the inspector.
/// </summary>
[System.Serializable]
public class LevelEventInfo
{
    /// <summary>
    /// 事件ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 所在等级
    /// </summary>
    public int level;
    /// <summary>
    /// 指定目标等级
    /// </summary>
    public int toLevel;
    public LevelEventInfo() { }
    /// <summary>
    /// Returns this so a new instance can be created and filled in one chained expression.
    /// </summary>
    public LevelEventInfo Init(string _ID, int _level, int _toLevel)
    {
        ID = _ID;
        level = _level;
        toLevel = _toLevel;
        return this;
    }
}
