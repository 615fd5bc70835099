/*
 * Regenerates per-character energy over time and spends it, keeping a per-character refresh
 * timestamp in player data. Update calls Refresh every frame while the game state is anything
 * other than Playing, and both Refresh and UseEnergy persist changes through
 * PlayerData.SaveAndWrite.
 */
using System.Collections.Generic;

using UnityEngine;

public class EnergyController : MonoBehaviour {

    public static EnergyController Instance { get; private set; }

    public void Refresh() {
        if (TimeController.Instance.b_isAvailable) {
            List<CharData> l_data = PlayerData.Instance.l_charData;
            bool write = false;
            for (int i = 0; i < l_data.Count; i++) {
                if (!l_data[i].b_locked && l_data[i].i_energyLeft < GameSettings.Instance.GetMaxCharEnergy()) {
                    // Catch-up loop that adds one energy for each elapsed refresh period, moving
                    // the stamp forward by one period each time. Example: period 600, stamp 1000
                    // and current time 2300 give three passes (1000, 1600, 2200) and a new stamp
                    // of 2800, unless the max is reached first.
                    while (TimeController.Instance.d_currentTime > l_data[i].d_energyRefresh && l_data[i].i_energyLeft < GameSettings.Instance.GetMaxCharEnergy()) {
                        write = true;
                        l_data[i].i_energyLeft++;
                        l_data[i].d_energyRefresh += GameSettings.Instance.GetCharEnergyRefreshTime();
                        if (l_data[i].i_energyLeft == GameSettings.Instance.GetMaxCharEnergy()) {
                            l_data[i].b_readyEnergyFullNotified = true;
                        }
                    }
                }
            }
            // Writes to storage only when at least one character gained energy.
            if (write) {
                PlayerData.SaveAndWrite();
            }
        }
    }

    public void UseEnergy(string _ID) {
        CharData data = PlayerData.Instance.GetCharData(_ID);
        if (data == null) {
            return;
        }
        if (data.i_energyLeft <= 0) {
            Debug.LogError("Not enough energy");
        }
        // A full character has no pending refresh, so the clock is set to now plus one period as
        // energy drops below max.
        if (data.i_energyLeft >= GameSettings.Instance.GetMaxCharEnergy()) {
            data.d_energyRefresh = Ixnonia.Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime.AddSeconds(GameSettings.Instance.GetCharEnergyRefreshTime()));
        }
        data.i_energyLeft--;
        PlayerData.SaveAndWrite();
    }

    public void addListeners() {
    }

    public void removeListeners () {
    }

    #region MonoBehaviour
    private void Awake() {
        Instance = this;
    }

    private void Start() {
        addListeners();
    }

    private void OnDestroy() {
        removeListeners();

        Instance = null;
    }

    private void Update() {
        if (GameController.Instance.m_state != GameState.Playing) {
            Refresh();
        }
    }
    #endregion

    #region Debug
    [ContextMenu("Debug")]
    void d_debug() {
    }
    #endregion
}
