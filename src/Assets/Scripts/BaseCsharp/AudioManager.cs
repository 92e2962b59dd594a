/*
 * Plays all game audio from one component: a music source that fades between tracks, a fixed pool
 * of one-shot sound sources, and a fixed set of looping channels. A one-shot source moves from the
 * unused list into a heap ordered by end time when it plays, and each Update returns finished
 * sources from the top of that heap to the list. Loop play and stop requests are only queued;
 * Update drains that queue before the heap check. Clips load lazily from Resources paths built in
 * InitSound, and volume and mute settings are saved to PlayerPrefs on each change and read back in
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using Object = UnityEngine.Object;

namespace SyviBex
{
    public class AudioManager : MonoSingleton<AudioManager>
    {
        /// <summary>
        /// One pooled AudioSource for one-shot sounds, together with the time it is expected to
        /// finish; the heap orders these by that end time.
        /// </summary>
        public class SoundAudioSource : ICompareFind
        {
            float m_endTime;
            SoundType m_SoundType;
            AudioSource m_audioSource;

            public SoundAudioSource(GameObject gameObject)
            {
                m_audioSource = gameObject.AddComponent<AudioSource>();
            }
            public float endTime
            {
                get { return m_endTime; }
                set { m_endTime = value; }
            }
            public SoundType soundType
            {
                get { return m_SoundType; }
            }
            public bool isPlaying
            {
                // Both conditions are needed. A stopped source has m_endTime 0, and a source past
                // its clip length counts as finished even if the AudioSource still reports
                // playing.
                get { return (m_audioSource.isPlaying && (m_endTime > Time.realtimeSinceStartup)); }
            }
            public string clipName
            {
                get { return m_audioSource.clip.name; }
            }
            /// <summary>
            /// A source that ends earlier compares as greater and returns 1, so the heap ranks
            /// sources by how soon they finish.
            /// </summary>
            public int CompareTo(object obj)
            {
                SoundAudioSource p = obj as SoundAudioSource;
                if (m_endTime < p.m_endTime)
                {
                    return 1;
                }
                else if (m_endTime > p.m_endTime)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            public bool FindTo(object obj)
            {
                SoundAudioSource p = obj as SoundAudioSource;
                // Matches by reference, so a heap deletion finds the exact pooled instance.
                return this == p;
            }
            public void SetAudioClip(AudioClip clip, float volume, SoundType id)
            {
                m_audioSource.clip = clip;
                m_audioSource.clip.LoadAudioData();
                m_audioSource.volume = volume;
                m_audioSource.loop = false;
                m_SoundType = id;
            }
            public void Play()
            {
                // Fixes the end time from the clip length at play time. Both isPlaying and the
                // heap order depend on it, so it must be set before the source is pushed.
                m_endTime = m_audioSource.clip.length + Time.realtimeSinceStartup;
                m_audioSource.Play();
            }
            public void Stop()
            {
                m_audioSource.Stop();
                m_endTime = 0;
            }
            public void SetVolume(float volume)
            {
                m_audioSource.volume = volume;
            }
            public void SetMute(bool isMute)
            {
                m_audioSource.mute = isMute;
            }
        }

        /// <summary>
        /// Heap of the sources currently playing one-shots; it also applies volume and mute to
        /// every source it holds.
        /// </summary>
        class SoundAudioSourceHeap : BinaryHeap<SoundAudioSource>
        {
            public SoundAudioSourceHeap() : base() { }
            public SoundAudioSourceHeap(SoundAudioSource[] a) : base(a) { }

            /// <summary>
            /// Diagnostic dump used when the pool is exhausted: each held source with its clip name
            /// and end time, plus the top entry and the current time.
            /// </summary>
            public override void print()
            {
                string str = string.Empty;
                for (int i = 0; i < _dataArray.Count; i++)
                {
                    str += string.Format("{0}: {1}, endTime:{2};\n", i, _dataArray[i].clipName, _dataArray[i].endTime);
                }

                SoundAudioSource top = getTop();
                HDebug.LogError(string.Format("Now Time is {0}\nTop:{1},endTime:{2},isPlaying:{3}\n", Time.realtimeSinceStartup, top.clipName, top.endTime, top.isPlaying ? "true\n" : "false\n") + str, true);
            }

            public void SetVolume(float volume)
            {
                for (int i = 0; i < _dataArray.Count; i++)
                {
                    _dataArray[i].SetVolume(volume);
                }
            }

            public void SetMute(bool isMute)
            {
                for (int i = 0; i < _dataArray.Count; i++)
                {
                    _dataArray[i].SetMute(isMute);
                }
            }

            /// <summary>
            /// 当前使用中的音频数量
            /// </summary>
            public int count
            {
                get
                {
                    return _dataArray.Count;
                }
            }

            /// <summary>
            /// 停止并删除指定类型中最早结束的音频
            /// </summary>
            /// <param name="sd"></param>
            public SoundAudioSource deleteNearestAudio(SoundType sd)
            {
                // This is a linear scan over all held sources, not heap order. It keeps the source
                // of type sd with the smallest endTime, and on ties keeps the first one found.
                SoundAudioSource source = null;
                for (int i = 0; i < _dataArray.Count; i++)
                {
                    if (_dataArray[i].soundType == sd)
                    {
                        if (source != null)
                        {
                            if (_dataArray[i].endTime < source.endTime)
                            {
                                source = _dataArray[i];
                            }
                        }
                        else
                        {
                            source = _dataArray[i];
                        }
                    }
                }

                if (source != null)
                {
                    // The source is stopped and removed from the heap, but it is neither returned
                    // to the unused list nor uncounted. PlaySound pushes it back for the same
                    // type, so the per-type count stays matched.
                    source.Stop();
                    delete(source);
                    return source;
                }

                // Reached when no held source has type sd, meaning the per-type count and the heap
                // disagree.
                HDebug.LogError("音频缓存数据错误。" + sd.ToString(), true);

                return null;
            }
        }


        /// <summary>
        /// Resource path for each numeric sound or BGM id, filled once by InitSound.
        /// </summary>
        Dictionary<int, string> m_filePathDic;
        /// <summary>
        /// Clip cache keyed by the same ids, filled on first request by GetAudioClip.
        /// </summary>
        Dictionary<int, AudioClip> m_audioClipDic;

        static string m_musicVolumePrefs = "MusicVolume";
        static string m_soundVolumePrefs = "SoundVolume";
        static string m_musicMutePrefs = "MusicMute";
        static string m_soundMutePrefs = "SoundMute";
        /// <summary>
        /// Size of the one-shot pool created in Awake, which is the most one-shots that can play at
        /// once.
        /// </summary>
        static readonly int s_iMaxSoundsCount = 25;
        /// <summary>
        /// Number of looping channels; a play request when all of them are busy steals the oldest
        /// channel.
        /// </summary>
        static readonly int s_iMaxLoopSoundsCount = 8;
        private bool m_bMusicMute = false;
        private bool m_bSoundMute = false;
        private float m_fMusicVolume = 1.0f;
        private float m_fSoundVolume = 1.0f;
        /// <summary>
        /// Fade factor for music: the actual music volume is m_fMusicVolume times this value, and
        /// PlayBGM tweens it between 0 and 1.
        /// </summary>
        private float m_fMusicScale = 0.75f;
        Tweener m_musicTweener;
        private AudioSource m_musicSource;
        /// <summary>
        /// Idle one-shot sources, taken from and returned to the end of the list.
        /// </summary>
        private List<SoundAudioSource> m_unusedAudioSource = new List<SoundAudioSource>();
        private SoundAudioSourceHeap m_usingAudioSource = new SoundAudioSourceHeap();
        /// <summary>
        /// Count of heap entries per sound type, used to cap each type at 3 one-shots at a time.
        /// </summary>
        private Dictionary<SoundType, int> m_AudioSourceTypeCount = new Dictionary<SoundType, int>();

        private LoopAudioSource[] m_loopSoundChannel = new LoopAudioSource[s_iMaxLoopSoundsCount];
        /// <summary>
        /// First-in-first-out list of loop requests, drained each Update by UpdateLoopCommand.
        /// </summary>
        private LinkedList<LoopCommand> m_loopCommands = new LinkedList<LoopCommand>();
        /// <summary>
        /// Target number of running loops per type, as last given to CheckLoopSoundAmount; a type
        /// set to 0 is removed.
        /// </summary>
        private Dictionary<SoundType, int> m_loopSoundAmountDic = new Dictionary<SoundType, int>();

        enum LoopCommandType
        {
            None,
            Stop,
            Play
        }

        /// <summary>
        /// A queued request to play or stop one loop of a type, with its fade duration.
        /// </summary>
        class LoopCommand
        {
            LoopCommandType m_eLoopCommandType;
            SoundType m_eSoundType;
            float m_fFadeInOutTime = 1.0f;

            public LoopCommand(LoopCommandType loopCommandType, SoundType soundType, float fadeInOutTime)
            {
                m_eLoopCommandType = loopCommandType;
                m_eSoundType = soundType;
                m_fFadeInOutTime = fadeInOutTime;
            }

            public LoopCommandType LoopCommandType
            {
                get
                {
                    return m_eLoopCommandType;
                }
            }

            public SoundType soundType
            {
                get
                {
                    return m_eSoundType;
                }
            }

            public float fadeInOutTime
            {
                get
                {
                    return m_fFadeInOutTime;
                }
            }

        }

        /// <summary>
        /// Life cycle of a loop channel: Stop, then PreparePlaying while fading in, then Playing,
        /// then PrepareStop while fading out, then Stop again.
        /// </summary>
        enum SourceState
        {
            Stop,

            PreparePlaying,

            Playing,

            PrepareStop,

        }

        /// <summary>
        /// One looping AudioSource whose volume is faded in and out with DOTween; m_fSoundVolume is
        /// the target level that the fades scale.
        /// </summary>
        class LoopAudioSource
        {
            private SourceState m_eState;

            private AudioSource m_audioSource;

            private Tweener m_tweener;

            private SoundType m_soundType;

            private float m_fSoundVolume;

            private float m_fStartTime;

            public LoopAudioSource(AudioSource audioSource)
            {
                m_eState = SourceState.Stop;
                m_audioSource = audioSource;
            }

            public SourceState sourceState
            {
                get
                {
                    return m_eState;
                }
            }

            public SoundType soundType
            {
                get
                {
                    return m_soundType;
                }
            }

            public float startTime
            {
                get
                {
                    return m_fStartTime;
                }
            }

            /// <summary>
            /// Starts the clip at volume 0 and tweens a local scale from 0 to 1 over fadeInOutTime,
            /// setting the volume to scale times m_fSoundVolume on each update. The state becomes
            /// Playing only when the fade completes. m_fStartTime is the value ProcessPlayException
            /// compares to find the oldest channel.
            /// </summary>
            public void Play(SoundType soundType, AudioClip clip, float soundVolume, float fadeInOutTime)
            {
                m_soundType = soundType;
                m_eState = SourceState.PreparePlaying;
                m_audioSource.clip = clip;
                m_audioSource.clip.LoadAudioData();
                m_audioSource.volume = 0;
                m_audioSource.loop = true;
                m_audioSource.Play();
                m_fSoundVolume = soundVolume;
                m_fStartTime = Time.realtimeSinceStartup;
                float volumeScale = 0.0f;
                m_tweener = DOTween.To(() => volumeScale, (value) => volumeScale = value, 1.0f, fadeInOutTime).OnUpdate(() => { m_audioSource.volume = volumeScale * m_fSoundVolume; }).
                    OnComplete
                    (
                        () => {
                            m_audioSource.volume = m_fSoundVolume;
                            m_eState = SourceState.Playing;
                        }
                    );
            }

            /// <summary>
            /// Does nothing in the Stop or PrepareStop state, so a channel that is already fading
            /// out is not stopped twice.
            /// </summary>
            public void Stop(float fadeInOutTime)
            {
                // While the channel is still fading in, the fade-out is attached as the fade-in's
                // completion callback, so the fade-in finishes first. This replaces the callback
                // set in Play, so the state stays PrepareStop instead of turning to Playing.
                if (m_eState == SourceState.PreparePlaying)
                {
                    m_eState = SourceState.PrepareStop;
                    m_tweener.OnComplete( () =>
                    {
                        float volumeScale = 1.0f;
                        m_tweener = DOTween.To(() => volumeScale, (value) => volumeScale = value, 0f, fadeInOutTime).OnUpdate(() => { m_audioSource.volume = volumeScale * m_fSoundVolume; }).
                        OnComplete
                        (
                            () =>
                            {
                                m_audioSource.Stop();
                                m_eState = SourceState.Stop;
                                // Resetting the type keeps a stopped channel from matching a later
                                // Stop command for this type.
                                m_soundType = SoundType.Sound_Start;
                            }
                        );
                    } );
                }
                else if (m_eState == SourceState.Playing)
                {
                    m_eState = SourceState.PrepareStop;
                    float volumeScale = 1.0f;
                    m_tweener = DOTween.To(() => volumeScale, (value) => volumeScale = value, 0f, fadeInOutTime).OnUpdate(() => { m_audioSource.volume = volumeScale * m_fSoundVolume; }).
                        OnComplete
                        (
                            () =>
                            {
                                m_audioSource.Stop();
                                m_eState = SourceState.Stop;
                                m_soundType = SoundType.Sound_Start;
                            }
                        );
                }
            }

            /// <summary>
            /// Pauses the running tween so its callbacks no longer act on the source, then restarts
            /// the channel with the new sound and a fresh start time.
            /// </summary>
            public void PlayInException(SoundType soundType, AudioClip clip, float soundVolume, float fadeInOutTime)
            {
                m_tweener.Pause();
                m_audioSource.Stop();
                Play(soundType, clip, soundVolume, fadeInOutTime);
            }

            /// <summary>
            /// The target is always stored, so a running fade picks it up on its next update. The
            /// AudioSource volume is set directly only in Playing, where no fade is running.
            /// </summary>
            public void SetVolume(float volume)
            {
                m_fSoundVolume = volume;
                if (m_eState == SourceState.Playing)
                {
                    m_audioSource.volume = volume;
                }
            }

            public void SetMute(bool mute)
            {
                m_audioSource.mute = mute;
            }
        }

        /// <summary>
        /// Maps every SoundType except the two bounds to "Sound/" plus its number. The BGM entry is
        /// assigned afterwards by indexer, so it replaces any sound entry with the same number.
        /// </summary>
        void InitSound()
        {
            m_filePathDic = new Dictionary<int, string>();

            var allType = Enum.GetValues(typeof(SoundType)).GetEnumerator();
            while (allType.MoveNext())
            {
                var e = (SoundType)allType.Current;
                if (e != SoundType.Sound_Start && e != SoundType.Sound_Count)
                {
                    m_filePathDic.Add((int)e, "Sound/" + ((int)e).ToString());
                }
            }
            m_filePathDic[(int)BGMType.BGM_Backgroud] = "BGM/bgm";
        }

        /// <summary>
        /// Adds all AudioSources to this GameObject up front: one for music, 25 pooled one-shot
        /// sources and 8 loop channels. InitSound runs last to build the path table.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_musicSource = this.gameObject.AddComponent<AudioSource>();
            for (int i = 0; i < s_iMaxSoundsCount; i++)
            {
                m_unusedAudioSource.Add(new SoundAudioSource(this.gameObject));
            }

            for (int i = 0; i < s_iMaxLoopSoundsCount; i++)
            {
                m_loopSoundChannel[i] = new LoopAudioSource(gameObject.AddComponent<AudioSource>());
            }

            m_audioClipDic = new Dictionary<int, AudioClip>();

            InitSound();
        }

        /// <summary>
        /// Runs after Awake, so all sources exist when the saved settings are applied. Defaults are
        /// 1.0 for music, 0.8 for sound, and unmuted. The Change and Set calls write the values
        /// straight back to PlayerPrefs.
        /// </summary>
        void Start()
        {
            m_fMusicVolume = PlayerPrefs.GetFloat(m_musicVolumePrefs, 1.0f);
            m_fSoundVolume = PlayerPrefs.GetFloat(m_soundVolumePrefs, 0.8f);
            ChangeMusicVolume(m_fMusicVolume);
            ChangeSoundVolume(m_fSoundVolume);

            m_bMusicMute = PlayerPrefs.GetInt(m_musicMutePrefs) == 1 ? true : false;
            m_bSoundMute = PlayerPrefs.GetInt(m_soundMutePrefs) == 1 ? true : false;
            SetMusicMute(m_bMusicMute);
            SetSoundMute(m_bSoundMute);          
        }

        /// <summary>
        /// 加载背景音乐
        /// </summary>
        public void LoadBGM()
        {
            // Only loads and caches the background clip; nothing starts playing.
            GetAudioClip((int)BGMType.BGM_Backgroud);
        }

        /// <summary>
        /// Pops every held one-shot back into the unused list and clears the per-type counts. It
        /// then fades each loop channel out with zero duration; channels already in Stop are
        /// unaffected. Clearing the loop targets makes later CheckLoopSoundAmount calls count from
        /// zero.
        /// </summary>
        public void EndGame()
        {
            SoundAudioSource sSource = m_usingAudioSource.getTop();
            while (sSource != null)
            {
                sSource.Stop();
                m_unusedAudioSource.Add(sSource);
                m_usingAudioSource.pop();
                sSource = m_usingAudioSource.getTop();
            }
            m_AudioSourceTypeCount.Clear();
            for (int i = 0; i < m_loopSoundChannel.Length; i++)
            {
                m_loopSoundChannel[i].Stop(0);
            }
            m_loopSoundAmountDic.Clear();
        }

        /// <summary>
        /// 播放BGM
        /// </summary>
        /// <param name="bgmID"></param>
        public void PlayBGM(BGMType bgmID)
        {
            // Rejects the two bound values and anything outside them.
            if ((int)bgmID <= (int)BGMType.BGM_Start || (int)bgmID >= (int)BGMType.BGM_Count)
            {
                HDebug.LogError("Invalid BGM ID: " + bgmID, true);
                return;
            }

            // Killing a running fade leaves m_fMusicScale where it was, and the new fade-out
            // starts from that value.
            if (m_musicTweener != null)
            {
                m_musicTweener.Kill();
                m_musicTweener = null;
            }
            // Fades the current track out over 2 seconds, swaps in the new clip, then fades back
            // in over 2 seconds, so a change takes about 4 seconds. The first call fades down from
            // the initial 0.75 scale.
            m_musicTweener = DOTween.To(() => m_fMusicScale, (value) => m_fMusicScale = value, 0f, 2f).
                OnUpdate(() => { m_musicSource.volume = m_fMusicVolume * m_fMusicScale; }).
                OnComplete(() =>
                 {
                     m_musicSource.clip = GetAudioClip((int)bgmID);
                     m_musicSource.clip.LoadAudioData();
                     m_musicSource.loop = true;
                     m_musicSource.volume = m_fMusicVolume * m_fMusicScale;
                     m_musicSource.Play();
                     m_musicTweener = DOTween.To(() => m_fMusicScale, (value) => m_fMusicScale = value, 1f, 2f).
                     OnUpdate(() => { m_musicSource.volume = m_fMusicVolume * m_fMusicScale; }).
                     OnComplete(() => { m_musicTweener = null; });
                 });
        }

        /// <summary>
        /// 停止BGM
        /// </summary>
        public void StopBGM()
        {
            // Stops at once with no fade. m_fMusicScale keeps whatever value the killed tween
            // left, and the next PlayBGM fades out from there.
            if (m_musicTweener != null)
            {
                m_musicTweener.Kill();
                m_musicTweener = null;
            }
            m_musicSource.Stop();
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="soundID"></param>
        public void PlaySound(SoundType soundID)
        {
            if ((int)soundID <= (int)SoundType.Sound_Start || (int)soundID >= (int)SoundType.Sound_Count)
            {
                HDebug.LogError("Invalid SoundID: " + soundID, true);
                return;
            }
            AudioClip clip = GetAudioClip((int)soundID);
            if (m_unusedAudioSource.Count != 0)
            {
                // Each type may hold at most 3 pool sources. Below that limit, the source at the
                // end of the unused list is taken and counted.
                if (getSoundTypeCount(soundID) < 3)
                {
                    SoundAudioSource source = m_unusedAudioSource[m_unusedAudioSource.Count - 1];
                    source.SetAudioClip(clip, m_fSoundVolume, soundID);
                    source.Play();
                    m_usingAudioSource.push(source);
                    m_unusedAudioSource.RemoveAt(m_unusedAudioSource.Count - 1);
                    addSoundTypeCount(soundID);
                }
                else
                {
                    // At the cap, the type's earliest-ending source is stopped and restarted with
                    // the clip, so the count is unchanged.
                    SoundAudioSource source = m_usingAudioSource.deleteNearestAudio(soundID);
                    if (source != null)
                    {
                        source.SetAudioClip(clip, m_fSoundVolume, soundID);
                        source.Play();
                        m_usingAudioSource.push(source);
                    }
                }
            }
            else
            {
                // The pool is exhausted: the sound is dropped and the heap contents are logged.
                HDebug.LogError("noUsedAudioSources' count is 0 ,sound id is " + soundID, true);
                m_usingAudioSource.print();
            }

        }

        int getSoundTypeCount(SoundType id)
        {
            int count = 0;
            // TryGetValue leaves 0 for a type that was never counted.
            m_AudioSourceTypeCount.TryGetValue(id, out count);
            return count;
        }
        void addSoundTypeCount(SoundType id)
        {
            if (m_AudioSourceTypeCount.ContainsKey(id))
            {
                m_AudioSourceTypeCount[id]++;
            }
            else
            {
                m_AudioSourceTypeCount.Add(id, 1);
            }
        }

        /// <summary>
        /// Decrements only a tracked type with a positive count; a zero count is logged rather than
        /// going negative.
        /// </summary>
        void subSoundTypeCount(SoundType id)
        {
            int count = 0;
            if (m_AudioSourceTypeCount.TryGetValue(id, out count))
            {
                if (count > 0)
                {
                    m_AudioSourceTypeCount[id]--;
                }
                else
                {
                    HDebug.LogError("Error Count Sound Type: " + id.ToString() + " num: " + count, true);
                }
            }

        }

        /// <summary>
        /// Returns finished one-shots from the top of the heap to the unused list and uncounts
        /// them. It stops at the first top that is still playing, and entries below it wait for a
        /// later frame.
        /// </summary>
        void CheckAudioHeap()
        {
            SoundAudioSource topAudio = m_usingAudioSource.getTop();
            while (topAudio != null)
            {
                if (!topAudio.isPlaying)
                {
                    m_unusedAudioSource.Add(topAudio);
                    m_usingAudioSource.pop();
                    topAudio.Stop();
                    subSoundTypeCount(topAudio.soundType);
                }
                else
                {
                    break;
                }
                topAudio = m_usingAudioSource.getTop();
            }
        }

        /// <summary>
        /// Sets how many copies of a looping sound should run and queues the difference. A stored 2
        /// with amount 5 queues three Play commands. A stored 2 with amount 0 queues two Stop
        /// commands and drops the entry. An equal amount queues nothing.
        /// </summary>
        public void CheckLoopSoundAmount(SoundType soundType, int amount, float fadeInOutTime)
        {
            int num = 0;
            if (m_loopSoundAmountDic.ContainsKey(soundType))
            {
                num = amount - m_loopSoundAmountDic[soundType];
                if (amount != 0)
                {
                    m_loopSoundAmountDic[soundType] = amount;
                }
                else
                {
                    m_loopSoundAmountDic.Remove(soundType);
                }
            }
            else
            {
                num = amount;
                if (amount != 0)
                {
                    m_loopSoundAmountDic.Add(soundType, amount);
                }
            }

            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    PlayLoopSound(soundType, fadeInOutTime);
                }
            }
            else
            {
                for (int i = 0; i < Math.Abs(num); i++)
                {
                    StopLoopSound(soundType, fadeInOutTime);
                }
            }
        }

        /// <summary>
        /// Only queues the request. Invalid ids are dropped silently, and the channel is chosen
        /// during the next Update.
        /// </summary>
        public void PlayLoopSound(SoundType soundID, float fadeInOutTime)
        {
            if ((int)soundID <= (int)SoundType.Sound_Start || (int)soundID >= (int)SoundType.Sound_Count)
            {
                return;
            }

            m_loopCommands.AddLast(new LoopCommand(LoopCommandType.Play, soundID, fadeInOutTime));
        }

        public void StopLoopSound(SoundType soundID, float fadeInOutTime)
        {
            if ((int)soundID <= (int)SoundType.Sound_Start || (int)soundID >= (int)SoundType.Sound_Count)
            {
                return;
            }

            m_loopCommands.AddLast(new LoopCommand(LoopCommandType.Stop, soundID, fadeInOutTime));
        }
        /// <summary>
        /// Drains the whole queue in order each frame. Play takes the first channel in Stop state,
        /// or steals the oldest channel through ProcessPlayException when none is free. Stop fades
        /// the first channel of that type that is Playing or PreparePlaying; channels already in
        /// PrepareStop are skipped, and if nothing matches the request is only logged.
        /// </summary>
        void UpdateLoopCommand()
        {
            while (m_loopCommands.Count != 0)
            {
                SoundType soundType = m_loopCommands.First.Value.soundType;
                bool bProcess = false;
                switch (m_loopCommands.First.Value.LoopCommandType)
                {
                    case LoopCommandType.Play:
                        LoopAudioSource source = null;
                        for (int i = 0; i < m_loopSoundChannel.Length; i++)
                        {
                            source = m_loopSoundChannel[i];
                            if (source.sourceState == SourceState.Stop)
                            {
                                source.Play(soundType, GetAudioClip((int)soundType), m_fSoundVolume, m_loopCommands.First.Value.fadeInOutTime);
                                m_loopCommands.RemoveFirst();
                                bProcess = true;
                                break;
                            }
                        }
                        if (!bProcess)
                        {
                            ProcessPlayException(soundType, m_loopCommands.First.Value.fadeInOutTime);
                            m_loopCommands.RemoveFirst();
                        }
                        break;
                    case LoopCommandType.Stop:
                        for (int i = 0; i < m_loopSoundChannel.Length; i++)
                        {
                            if (m_loopSoundChannel[i].soundType == soundType)
                            {
                                LoopAudioSource audioSource = m_loopSoundChannel[i];
                                if (audioSource.sourceState == SourceState.Playing || audioSource.sourceState == SourceState.PreparePlaying)
                                {
                                    audioSource.Stop(m_loopCommands.First.Value.fadeInOutTime);
                                    m_loopCommands.RemoveFirst();
                                    bProcess = true;
                                    break;
                                }

                            }
                        }
                        if (!bProcess)
                        {
                            ProcessStopException(soundType);
                            m_loopCommands.RemoveFirst();
                        }

                        break;
                    default:
                        HDebug.LogError("Command Error :" + m_loopCommands.First.Value.soundType + " " + m_loopCommands.First.Value.LoopCommandType, true);
                        break;
                }

            }
        }

        /// <summary>
        /// Picks the channel with the smallest startTime, keeping the lowest index on ties, and
        /// restarts it with the new sound whatever its state. It then logs every channel's type and
        /// state.
        /// </summary>
        void ProcessPlayException(SoundType soundType, float fadeInOutTime)
        {
            int nearestIndex = 0;
            for (int i = 0; i < m_loopSoundChannel.Length; i++)
            {
                if (m_loopSoundChannel[i].startTime < m_loopSoundChannel[nearestIndex].startTime)
                {
                    nearestIndex = i;
                }
            }
            m_loopSoundChannel[nearestIndex].PlayInException(soundType, GetAudioClip((int)soundType), m_fSoundVolume, fadeInOutTime);
            string str = "there is no position to play loop audio , type is " + soundType.ToString() + ".\n";
            for (int i = 0; i < m_loopSoundChannel.Length; i++)
            {
                str += "soundIndex:" + i + " , " + m_loopSoundChannel[i].soundType.ToString() + ":" + m_loopSoundChannel[i].sourceState.ToString() + ";\n";
            }
            HDebug.LogError(str, true);
        }

        void ProcessStopException(SoundType soundType)
        {
            string str = "Can't find loop audio to stop ,type is " + soundType.ToString() + ".";
            for (int i = 0; i < m_loopSoundChannel.Length; i++)
            {
                str += "soundIndex:" + i + " , " + m_loopSoundChannel[i].soundType.ToString() + ":" + m_loopSoundChannel[i].sourceState.ToString() + ";\n";
            }
            HDebug.LogError(str, true);
        }

        /// <summary>
        /// Loads lazily by id. The first request loads from Resources and caches the result,
        /// including a null from a failed load, so later requests return that same cached value. An
        /// id without a path is logged and returns null without being cached.
        /// </summary>
        AudioClip GetAudioClip(int id)
        {
            if (!m_audioClipDic.ContainsKey(id))
            {
                if (!m_filePathDic.ContainsKey(id))
                {
                    HDebug.LogError("Can'find audioClip by ID ,id is " + id, true);
                    return null;
                }
                AudioClip clip = Resources.Load(m_filePathDic[id]) as AudioClip;
                m_audioClipDic.Add(id, clip);
            }
            return m_audioClipDic[id];
        }

        /// <summary>
        /// A running BGM fade reads m_fMusicVolume on each update, so it picks up the new value at
        /// once.
        /// </summary>
        public void ChangeMusicVolume(float volume)
        {
            m_fMusicVolume = volume;
            m_musicSource.volume = volume * m_fMusicScale;
            PlayerPrefs.SetFloat(m_musicVolumePrefs, volume);
        }

        public void ChangeMusicPitch(float pitch)
        {
            m_musicSource.pitch = pitch;
        }

        /// <summary>
        /// 设置静音设置
        /// </summary>
        /// <param name="bIsMute"></param>
        public void SetMusicMute(bool bIsMute)
        {
            // Saved as 0 or 1, and Start treats a stored 1 as muted.
            m_musicSource.mute = bIsMute;
            m_bMusicMute = bIsMute;
            PlayerPrefs.SetInt(m_musicMutePrefs, Convert.ToInt32(bIsMute));
        }

        /// <summary>
        /// 获取音乐音量
        /// </summary>
        /// <returns></returns>
        public float GetMusicVolume()
        {
            return m_fMusicVolume;
        }

        /// <summary>
        /// 获取是否静音
        /// </summary>
        /// <returns></returns>
        public bool GetMusicMute()
        {
            return m_bMusicMute;
        }

        /// <summary>
        /// 设置音效大小
        /// </summary>
        /// <param name="volume"></param>
        public void ChangeSoundVolume(float volume)
        {
            // Pushes the level to every pooled source, playing or idle, and to every loop channel,
            // so current and future sounds match.
            m_fSoundVolume = volume;
            m_usingAudioSource.SetVolume(m_fSoundVolume);
            for (int i = 0; i < m_unusedAudioSource.Count; i++)
            {
                m_unusedAudioSource[i].SetVolume(m_fSoundVolume);
            }

            for (int i = 0; i < s_iMaxLoopSoundsCount; i++)
            {
                m_loopSoundChannel[i].SetVolume(m_fSoundVolume);
            }

            PlayerPrefs.SetFloat(m_soundVolumePrefs, volume);
        }

        /// <summary>
        /// 设置静音
        /// </summary>
        /// <param name="bIsMute"></param>
        public void SetSoundMute(bool bIsMute)
        {
            // Mute is set on the AudioSources themselves, and SetAudioClip leaves it alone, so it
            // carries over when pooled sources are reused. The stored flag is used only for
            // reporting and saving.
            m_usingAudioSource.SetMute(bIsMute);
            for (int i = 0; i < m_unusedAudioSource.Count; i++)
            {
                m_unusedAudioSource[i].SetMute(bIsMute);
            }

            for (int i = 0; i < s_iMaxLoopSoundsCount; i++)
            {
                m_loopSoundChannel[i].SetMute(bIsMute);
            }

            m_bSoundMute = bIsMute;
            PlayerPrefs.SetInt(m_soundMutePrefs, Convert.ToInt32(bIsMute));
        }

        /// <summary>
        /// 获取音量大小
        /// </summary>
        /// <returns></returns>
        public float GetSoundVolume()
        {
            return m_fSoundVolume;
        }

        /// <summary>
        /// 获取是否静音
        /// </summary>
        /// <returns></returns>
        public bool GetSoundMute()
        {
            return m_bSoundMute;
        }

        /// <summary>
        /// Loop commands run before the heap check in every frame.
        /// </summary>
        void Update()
        {
            UpdateLoopCommand();
            CheckAudioHeap();
        }
    }
}
