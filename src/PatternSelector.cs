/*
 * Shows an elimination pattern as a grid of sprites, tinting the ones the pattern lists, and
 * forwards a click action to its button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PatternSelector : MonoBehaviour
{
	public List<UI2DSprite> sprs;
	public GenericMenuViewBtn btn;

	public void SetPattern(EliminationPattern _pattern)
	{
		// Every sprite is reset to white first, so tiles from a previously shown pattern do not
		// stay highlighted.
		for (int i = 0; i < sprs.Count; i++)
		{
			sprs[i].color = Color.white;
		}

		for (int i = 0; i < _pattern.tiles.Count; i++)
		{
			// Each entry in tiles is used as an index into sprs, so it must lie below sprs.Count.
			sprs[_pattern.tiles[i]].color = new Color(0f, 0.95686275f, 1f);
		}
	}

	public void SetCallback(Action _a)
	{
		btn.SetCallback(_a);
	}

    #region MonoBehavior Callbacks
    public void addListeners()
    {
    }

    public void removeListeners()
    {
    }

    void Awake()
    {
        
    }

    // Use this for initialization
    void Start()
    {
        addListeners();
    }

    void OnDestroy()
    {
        removeListeners();
    }

    // Update is called once per frame
    void Update()
    {
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
