/*
 * Holds a buffer of logical inputs with the newest first, and drops each entry once its age
 * exceeds the total animation time from GameSettings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC
{
    [Serializable]
    public class GC_Input : _Abs
    {
        public List<LogicalInput> l_buffer = new List<LogicalInput>();

        public float f_bufferTime = 0.2f;

        public GC_Input()
        {
        }

        public void Add(LogicalInput _input)
        {
            // Inserting at index 0 keeps the newest input at the front.
            l_buffer.Insert(0, _input);
        }

        public void Clear()
        {
            l_buffer.Clear();
        }

        public override void Update()
        {
            // Iterating backward lets RemoveAt run without skipping entries.
            for (int i = l_buffer.Count - 1; i >= 0; i--)
            {
                if (Time.time - l_buffer[i].time > GameSettings.Instance.f_totalAnimationTime)
                {
                    l_buffer.RemoveAt(i);
                }
            }
        }

        public override void Init()
        {
            l_buffer.Clear();
        }
    }
}
