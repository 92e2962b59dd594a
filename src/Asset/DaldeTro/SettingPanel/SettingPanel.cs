/*
 * Settings panel with two toggle buttons that flip music mute and sound-effect mute in
 * AudioManager. Each button's Open and Close child icons are kept in sync with the current mute
 * state. Init finds the buttons and wires their listeners. BeforePanelShow and every click then
 * re-read the flags through RefreshAudioState, so the icons always mirror AudioManager rather than
 * any local copy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RalriDor;
using SyviBex;

namespace DaldeTro
{
    public class SettingPanel : PanelBase
    {
        private Button m_musicButton;
        private GameObject m_musicOn;
        private GameObject m_musicOff;
        private Button m_soundButton;
        private GameObject m_soundOn;
        private GameObject m_soundOff;

        public SettingPanel() { }

        public override void Init()
        {
            base.Init();
            // Registers this panel as the Setting type on the foreground layer, after the base
            // initialization has run.
            Init(PanelLayer.Foreground, PanelType.Setting);
            m_musicButton = transform.Find("Frame/Button1").GetComponent<Button>();
            m_musicOn = m_musicButton.gameObject.transform.Find("Open").gameObject;
            m_musicOff = m_musicButton.gameObject.transform.Find("Close").gameObject;
            m_musicButton.onClick.AddListener(() =>
            {
                // Toggles by reading AudioManager's current music flag and writing its inverse,
                // then redraws both icon pairs from the stored state.
                AudioManager.Instance.SetMusicMute(!AudioManager.Instance.GetMusicMute());
                AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                RefreshAudioState();
            });

            m_soundButton = transform.Find("Frame/Button2").GetComponent<Button>();
            m_soundOn = m_soundButton.gameObject.transform.Find("Open").gameObject;
            m_soundOff = m_soundButton.gameObject.transform.Find("Close").gameObject;
            m_soundButton.onClick.AddListener(() =>
            {
                // Same toggle pattern as the music button, applied to the sound-effect flag.
                AudioManager.Instance.SetSoundMute(!AudioManager.Instance.GetSoundMute());
                AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                RefreshAudioState();
            });
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);
            RefreshAudioState();
        }

        /// <summary>
        /// Plays the close sound and returns to the previous panel through
        /// UIControlManager.RollBack.
        /// </summary>
        public void Hide()
        {
            AudioManager.Instance.PlaySound(SoundType.Sound_Close);
            UIControlManager.Instance.RollBack(this);
        }

        /// <summary>
        /// Shows Open when a channel is unmuted and Close when it is muted, so exactly one icon of
        /// each pair is active.
        /// </summary>
        void RefreshAudioState()
        {
            if (AudioManager.Instance.GetMusicMute())
            {
                m_musicOn.SetActive(false);
                m_musicOff.SetActive(true);
            }
            else
            {
                m_musicOn.SetActive(true);
                m_musicOff.SetActive(false);
            }

            if (AudioManager.Instance.GetSoundMute())
            {
                m_soundOn.SetActive(false);
                m_soundOff.SetActive(true);
            }
            else
            {
                m_soundOn.SetActive(true);
                m_soundOff.SetActive(false);
            }
        }
    }
}
