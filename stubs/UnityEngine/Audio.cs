// Stand-in for the Unity engine (not available here): audio sources and clips (no sound; play state follows unscaled time).
namespace UnityEngine
{
    // Every clip lasts 1 s.
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name)
        {
            this.name = name;
        }

        public float length => 1f;

        public bool LoadAudioData() => true;
    }

    // isPlaying: after Play(), until the clip's length of unscaled time has passed (forever when looping); audio
    // ignores timeScale. No sound: volume, mute and pitch change nothing.
    public sealed class AudioSource : Behaviour
    {
        internal AudioClip m_Clip;
        internal bool m_Loop;
        internal bool m_Playing;
        internal float m_StartTime;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume { set { } }

        public bool loop
        {
            set => m_Loop = value;
        }

        public bool mute { set { } }

        public float pitch { set { } }

        public bool isPlaying => m_Playing && (m_Loop || Time.realtimeSinceStartup - m_StartTime < m_Clip.length);

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.realtimeSinceStartup;
        }

        public void Stop() { m_Playing = false; }
    }
}
