// Stand-in for the Unity engine (not available here): audio sources and clips (no sound; play state follows unscaled time).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        readonly float m_Length;

        internal AudioClip(string name, float length)
        {
            this.name = name;
            m_Length = length;
        }

        public float length => m_Length;

        public bool LoadAudioData() => true;
    }

    // isPlaying: after Play() with a clip, until the clip's length of unscaled time has passed (forever when looping);
    // audio ignores timeScale.
    public sealed class AudioSource : Behaviour
    {
        internal AudioClip m_Clip;
        internal float m_Volume = 1f;
        internal bool m_Loop;
        internal bool m_Mute;
        internal float m_Pitch = 1f;
        internal bool m_Playing;
        internal float m_StartTime;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = value < 0f ? 0f : (value > 1f ? 1f : value);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool mute
        {
            get => m_Mute;
            set => m_Mute = value;
        }

        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = value;
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || Object.IsNull(m_Clip)) return false;
                if (m_Loop) return true;
                float speed = m_Pitch == 0f ? 1f : System.Math.Abs(m_Pitch);
                return Time.realtimeSinceStartup - m_StartTime < m_Clip.length / speed;
            }
        }

        public void Play()
        {
            m_Playing = !Object.IsNull(m_Clip);
            m_StartTime = Time.realtimeSinceStartup;
        }

        public void Stop() { m_Playing = false; }
    }
}
