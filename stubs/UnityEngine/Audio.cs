// Stand-in for Unity's audio: clips and sources hold what the code sets; a source "plays" for its clip's length of game time. Nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        // A blank clip of the given length in samples, as Unity's AudioClip.Create makes.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name; c.samples = lengthSamples; c.channels = channels; c.frequency = frequency;
            c.length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return c;
        }
    }

    public class AudioSource : Behaviour
    {
        float m_startTime;
        float m_pausedAt = -1f;
        bool m_playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        float Length { get { return clip == null ? 0f : clip.length / Math.Max(Math.Abs(pitch), 1e-3f); } }
        float Elapsed { get { return m_pausedAt >= 0f ? m_pausedAt : Time.unscaledTime - m_startTime; } }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_pausedAt >= 0f) return false;
                if (clip != null && (loop || Elapsed < Length)) return true;
                m_playing = false;
                return false;
            }
        }

        public float time
        {
            get { return m_playing && clip != null && clip.length > 0f ? Elapsed * Math.Abs(pitch) % clip.length : 0f; }
            set { m_startTime = Time.unscaledTime - value / Math.Max(Math.Abs(pitch), 1e-3f); }
        }

        public void Play() { m_playing = true; m_pausedAt = -1f; m_startTime = Time.unscaledTime; }
        public void Stop() { m_playing = false; m_pausedAt = -1f; }
        public void Pause() { if (isPlaying) m_pausedAt = Elapsed; }

        // A one-shot is fire and forget: it does not change isPlaying.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
