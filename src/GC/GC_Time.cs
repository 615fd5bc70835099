/*
 * Counts play time toward a 300-second limit. In multiplayer it also holds a start countdown based
 * on Photon's network clock before time runs or input is allowed.
 */
using System;
using UnityEngine;

namespace GC
{
    [Serializable]
    public class GC_Time : _Abs
    {
        public float f_time;
        public float f_time_wait;
        public bool b_time_mp;
        public bool b_time_mp_started;
        public double d_time_mp_start;

        public bool b_time_over { get { return f_time >= 300f; } }

        public float f_time_left
        {
            get
            {
                return Mathf.Max(0, 300f - f_time);
            }
        }

        public GC_Time()
        {
        }

        public override void Init()
        {
            f_time = 0;
        }

        public override void Update()
        {
            if(b_time_mp)
            {
                // In multiplayer the clock stays frozen until Start runs and stops once the match
                // is finished.
                if(!b_time_mp_started || m_gc.gc_multiplayer.b_finished)
                {
                    return;
                }
            }
            // The countdown is used up first, and play time only grows after it reaches zero.
            if(f_time_wait > 0)
            {
                f_time_wait -= Time.deltaTime;
            }
            else
            {
                f_time += Time.deltaTime;
            }
        }

        public void Start(double _d)
        {
            d_time_mp_start = _d;
            b_time_mp = true;
            b_time_mp_started = true;

            float _since_start = (float)(PhotonNetwork.time - d_time_mp_start);

            Debug.Log("Start after: " + _since_start + ", " + PhotonNetwork.time + ", " + d_time_mp_start);
            // The first six seconds after the network start time form the countdown; a late joiner
            // gets whatever is left of it or credit for play time already past it. For example,
            // joining 2 s late gives a wait of 4 and time 0, while 10 s late gives a wait of 0 and
            // time 4.
            f_time_wait = Mathf.Max(0, 6f - _since_start);
            f_time = Mathf.Max(0, _since_start - 1f - 5f);
        }

        public bool AllowInput()
        {
            // Single player always allows input, while multiplayer waits for Start and for the
            // countdown to end.
            return !b_time_mp || (b_time_mp_started && f_time_wait <= 0);
        }

        public bool CanSelectChar()
        {
            return false;
        }

    }
}
