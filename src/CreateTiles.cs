/*
 * Fills UI sprite widgets with numbered sprites, driven by editor context-menu commands. DO
 * creates sixteen TileView copies under this object and gives each one the tile, building and
 * light sprites whose names end in its two-digit number. d_debug refills the existing tile and
 * building widgets the same way. Sprite names must therefore end in "01" through "16".
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CreateTiles : MonoBehaviour {

	public List<Sprite> l_spr_tiles;
	public List<Sprite> l_spr_buildings;
	public List<Sprite> l_spr_lights;

	public TileView prefab;

	/// <summary>
	/// d_debug indexes both lists with the same i, so l_spr_building needs at least as many entries
	/// as l_spr_tile.
	/// </summary>
	public List<UI2DSprite> l_spr_tile, l_spr_building;

	public CreateTiles(){
	}

	[ContextMenu("DO")]
	public void DO() {
		for (int i = 1; i <= 16; i++) {
			TileView item = Ixnonia.Utils.InstantiateTo (this.transform, prefab, true);
			// For i = 3 the suffix is "03". Find returns the first sprite whose name ends with it.
			item.l_wids [0].GetComponent<UI2DSprite> ().sprite2D = l_spr_tiles.Find ((__x) => __x.name.EndsWith (i.ToString ().PadLeft (2, '0')));
			item.l_wids [1].GetComponent<UI2DSprite> ().sprite2D = l_spr_buildings.Find ((__x) => __x.name.EndsWith (i.ToString ().PadLeft (2, '0')));
			item.l_wids [2].GetComponent<UI2DSprite> ().sprite2D = l_spr_lights.Find ((__x) => __x.name.EndsWith (i.ToString ().PadLeft (2, '0')));
			item.l_wids [0].MakePixelPerfect();
			item.l_wids [1].MakePixelPerfect();
			item.l_wids [2].MakePixelPerfect();

			// Naming each copy by its number lets the sixteen objects be told apart in the
			// hierarchy.
			item.name = i.ToString();
		}
	}

	#region Event

	public void addListeners () {
	}

	public void removeListeners () {
	}
	#endregion

	void Awake() {
	}

	void Start() {
		// Listeners are added here and removed in OnDestroy as a pair.
		addListeners ();
	}

	void OnDestroy() {
		removeListeners();
	}

	void Update() {
	}

	[ContextMenu("Debug")]
	void d_debug() {
		for (int i = 0; i < l_spr_tile.Count; i++) {
			if(l_spr_tile[i] != null) {
				// Element i takes sprite number i + 1, so element 0 gets the name ending in "01".
				l_spr_tile [i].sprite2D = l_spr_tiles.Find ((__x) => __x.name.EndsWith ((i + 1).ToString ().PadLeft (2, '0')));
				l_spr_tile [i].MakePixelPerfect();
			}
			if(l_spr_building[i] != null) {
				l_spr_building [i].sprite2D = l_spr_buildings.Find ((__x) => __x.name.EndsWith ((i + 1).ToString ().PadLeft (2, '0')));
				l_spr_building [i].MakePixelPerfect();
			}
		}
	}
}
