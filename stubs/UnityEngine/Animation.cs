// Stand-in for Unity's legacy Animation: clips kept by name; Play marks a clip playing for its length of game time (a looping clip until Stop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        /// <summary>
        /// This stub makes a new clip legacy by default; in Unity a new AnimationClip is not legacy
        /// until this is set.
        /// </summary>
        public bool legacy = true;
    }

    public class Animation : Behaviour
    {
        readonly List<AnimationClip> m_clips = new List<AnimationClip>();
        AnimationClip m_playing;
        float m_startTime;

        public AnimationClip clip;
        public WrapMode wrapMode;

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            m_clips.RemoveAll(c => c.name == newName);
            m_clips.Add(clip);
            if (this.clip == null) this.clip = clip;
        }

        public AnimationClip GetClip(string name)
        {
            if (clip != null && clip.name == name) return clip;
            return m_clips.Find(c => c.name == name);
        }

        public bool isPlaying
        {
            get
            {
                if (m_playing == null) return false;
                WrapMode w = m_playing.wrapMode != WrapMode.Default ? m_playing.wrapMode : wrapMode;
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
                if (Time.time - m_startTime < m_playing.length) return true;
                m_playing = null;
                return false;
            }
        }

        public bool IsPlaying(string name) { return isPlaying && m_playing.name == name; }

        public bool Play() { return clip != null && Start(clip); }

        // The played clip also becomes the default clip.
        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null) return false;
            // Unity's Play(name) leaves Animation.clip unchanged. Here a later parameterless
            // Play() restarts this clip, not the one set before.
            clip = c;
            return Start(c);
        }

        bool Start(AnimationClip c)
        {
            if (m_playing == c && isPlaying) return true;
            m_playing = c;
            m_startTime = Time.time;
            return true;
        }

        public void Stop() { m_playing = null; }
        public void Stop(string name) { if (m_playing != null && m_playing.name == name) m_playing = null; }
    }
}
