/*
 * Captures the game's progress from the other controllers, serializes it to JSON, encrypts it and
 * stores it in PlayerPrefs, then reads it back and pushes it into those controllers.
 * UpdateProgress fills the shared Progress object and marks it not yet valid. Save marks it valid
 * and writes it, sending single-player runs to a main key and an unsafe key and multiplayer runs
 * to a separate key. Load prefers the unsafe copy and falls back to the main one. Apply then
 * restores the tile map, history, score, time, power-up counters, continue flag and recording
 * state, and tutorial play or the static d_disable flag turns UpdateProgress and Save into no-ops.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace GC
{
    [Serializable]
    public class GC_Save : _Abs
    {
        public bool b_pendingSave;

        public string _key_playing_sp = "Playing_SP";
        public string _key = "Save";
        /// <summary>
        /// Written on every single-player save, including unsafe ones, so it holds the latest
        /// state; _key is written only on safe saves.
        /// </summary>
        public string _key_unsafe = "Save_Unsafe";
        public string _key_mp = "Save_Multiplayer";
        public Progress progress = new Progress();

        /// <summary>
        /// Static, so setting it stops progress capture and saving for every instance.
        /// </summary>
        public static bool d_disable;

        public GC_Save()
        {
        }

        /// <summary>
        /// Only the presence of the key matters as a marker; its value is never read.
        /// </summary>
        public bool b_wasPlayingSP { get { return PlayerPrefs.HasKey(_key_playing_sp); } }
        public bool b_hasSave { get { return PlayerPrefs.HasKey(_key) || PlayerPrefs.HasKey(_key_unsafe); } }
        public bool b_hasMPSave { get { return PlayerPrefs.HasKey(_key_mp); } }

        public void ResetProgress()
        {
            PlayerPrefs.DeleteKey(_key);
            PlayerPrefs.DeleteKey(_key_unsafe);
            progress = new Progress();
        }

        public void ResetMPProgress()
        {
            PlayerPrefs.DeleteKey(_key_mp);
            progress = new Progress();
        }

        public void UpdateProgress()
        {
            if (m_gc.b_tutorial)
            {
                return;
            }
            if (d_disable)
            {
                return;
            }
            progress.b_inited = true;
            // Save sets b_valid back to true before serializing, so every stored copy carries
            // true.
            progress.b_valid = false;
            progress.map = m_gc.gc_tileMap.self_tileMap;
            progress.l_stack = m_gc.gc_stack.l_stack;
            progress.i_score = m_gc.gc_score.score;
            progress.f_time = m_gc.gc_time.f_time;
            progress.i_highest_lvl = m_gc.gc_score.i_highestLvl;
            progress.i_used_remove = m_gc.gc_power.i_used_remove;
            progress.i_used_remove2 = m_gc.gc_power.i_used_remove2;
            progress.i_used_rewind = m_gc.gc_power.i_used_rewind;
            progress.i_used_upgrade = m_gc.gc_power.i_used_upgrade;
            progress.i_used_remove_free = m_gc.gc_power.i_used_remove_free;
            progress.i_used_remove2_free = m_gc.gc_power.i_used_remove2_free;
            progress.i_used_rewind_free = m_gc.gc_power.i_used_rewind_free;
            progress.i_used_upgrade_free = m_gc.gc_power.i_used_upgrade_free;
            progress.b_continued = m_gc.gc_continue.b_used;
            progress.b_record = m_gc.gc_ghostWriter.b_active;
        }

        public void Save(bool _b_isUnsafe = false)
        {
            if (m_gc.b_tutorial)
            {
                return;
            }
            if (d_disable)
            {
                return;
            }
            b_pendingSave = false;

            progress.b_inited = true;
            progress.b_valid = true;

            string _json = JsonConvert.SerializeObject(progress);
            string _encrypt = SimpleEncryption.EncryptString(_json);
            if (m_gc.m_mode == GameMode.SinglePlayer)
            {
                // An unsafe save updates only the unsafe key and leaves the last safe copy in _key
                // untouched, so Load still has it to fall back on.
                if (!_b_isUnsafe)
                {
                    PlayerPrefs.SetString(_key, _encrypt);
                }
                PlayerPrefs.SetString(_key_unsafe, _encrypt);
            }
            else
            {
                PlayerPrefs.SetString(_key_mp, _encrypt);
            }

            // When a recording is active, it is saved alongside the progress.
            if (m_gc.gc_ghostWriter.b_active)
            {
                m_gc.gc_ghostWriter.Save();
            }
        }

        public void SetPlayingSP(bool _b)
        {
            if (_b)
            {
                // Only the key's existence is checked later, so no meaningful value is stored.
                PlayerPrefs.SetString(_key_playing_sp, string.Empty);
            }
            else
            {
                PlayerPrefs.DeleteKey(_key_playing_sp);
            }
        }

        public Progress Load()
        {
            if (!b_hasSave)
            {
                return null;
            }
            string _encrypted_progress = PlayerPrefs.GetString(_key_unsafe);
            Progress _progress = JsonConvert.DeserializeObject<Progress>(
                SimpleEncryption.DecryptString(_encrypted_progress));
            // A copy counts as usable only if it exists, is inited and valid, and has a non-empty
            // tile grid. Otherwise the copy under _key is tried with the same checks, and null
            // means neither passed.
            if (_progress == null || !_progress.b_inited || !_progress.b_valid || _progress.map == null || _progress.map.ll_tiles.Count == 0)
            {
                _encrypted_progress = PlayerPrefs.GetString(_key);
                _progress = JsonConvert.DeserializeObject<Progress>(
                    SimpleEncryption.DecryptString(_encrypted_progress));
                if (_progress == null || !_progress.b_inited || !_progress.b_valid || _progress.map == null || _progress.map.ll_tiles.Count == 0)
                {
                    return null;
                }
            }
            return _progress;
        }

        public Progress LoadMP()
        {
            if (!b_hasMPSave)
            {
                return null;
            }
            string _encrypted_progress = PlayerPrefs.GetString(_key_mp);
            Progress _progress = JsonConvert.DeserializeObject<Progress>(
                SimpleEncryption.DecryptString(_encrypted_progress));

            // Unlike Load, the multiplayer copy is not checked for validity or for an empty map.
            if (_progress == null)
            {
                return null;
            }
            return _progress;
        }

        public void Apply(Progress _progress)
        {
            progress = _progress;
            // Rebuilds the tile map from the saved map together with its stored i_ID_index.
            m_gc.gc_tileMap.Init(_progress.map, _progress.map.i_ID_index);
            m_gc.gc_stack.l_stack = _progress.l_stack;
            m_gc.gc_score.score = _progress.i_score;
            m_gc.gc_time.f_time = _progress.f_time;
            m_gc.gc_power.i_used_remove = progress.i_used_remove;
            m_gc.gc_power.i_used_remove2 = progress.i_used_remove2;
            m_gc.gc_power.i_used_rewind = progress.i_used_rewind;
            m_gc.gc_power.i_used_upgrade = progress.i_used_upgrade;
            m_gc.gc_power.i_used_remove_free = progress.i_used_remove_free;
            m_gc.gc_power.i_used_remove2_free = progress.i_used_remove2_free;
            m_gc.gc_power.i_used_rewind_free = progress.i_used_rewind_free;
            m_gc.gc_power.i_used_upgrade_free = progress.i_used_upgrade_free;
            m_gc.gc_score.i_highestLvl = progress.i_highest_lvl;
            m_gc.gc_continue.b_used = progress.b_continued;
            m_gc.gc_ghostWriter.b_active= progress.b_record;
            // The recording is loaded only when the saved progress says one was active.
            if(progress.b_record)
            {
                m_gc.gc_ghostWriter.Load();
            }
        }
    }
}
