/*
 * Shows the daily missions, one row per mission, plus a bonus for finishing them all and a
 * countdown to the daily reset. Each row is a TaskSingle bound to a mission index. BeforePanelShow
 * registers with MissionManager and fills the rows from m_allMissions, and after that the
 * IMissionInterface callbacks refresh single rows or the bonus area. OnPanelShow starts a timer
 * that redraws the countdown, and OnPanelHide stops it and deregisters. Update drives the shake of
 * rows whose reward waits to be claimed.
 */
using UnityEngine;
using UnityEngine.UI;
using SyviBex;
using RalriDor;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace DaldeTro {
    public class TaskPanel : PanelBase, IMissionInterface {
        private GameObject m_fishImages;
        private GameObject m_Finish;
        private Text m_timeText;
        private int m_iRefreshTimerID;
        private GameObject m_refreshTime;
        private GameObject m_getDailyReward;
        private GameObject m_getReawrdBtnImage;
        private Button m_dailyRewardBtn;
        /// <summary>
        /// Index i holds the row for mission i, so callbacks can use the mission index directly.
        /// </summary>
        private List<TaskSingle> m_allTaskSingle = new List<TaskSingle>();

        public TaskPanel() {
        }

        public override void Init() {
            base.Init();
            Init(PanelLayer.Foreground, PanelType.Task);
            // Rows are found as Task1 to TaskN under TaskFrame/Frame, one per mission. Child names
            // count from one while indexes start at zero.
            for (int i = 0; i < MissionManager.s_iMissionCnt; i++) {
                m_allTaskSingle.Add(new TaskSingle(i, transform.Find("TaskFrame/Frame/Task" + (i + 1))));
            }
            m_refreshTime = transform.Find("TaskFrame/Time").gameObject;
            m_timeText = m_refreshTime.GetComponentInChildren<Text>();
            m_getDailyReward = transform.Find("TaskFrame/Button").gameObject;
            m_getReawrdBtnImage = transform.Find("TaskFrame/Button/Image").gameObject;
            m_dailyRewardBtn = m_getDailyReward.GetComponent<Button>();
            m_fishImages = transform.Find("TaskFrame/Images/BigReward").gameObject;
            m_Finish = transform.Find("TaskFrame/Images/BigRewardTips").gameObject;
            // The bonus is claimed only when all missions are complete. RefreshPanel then redraws
            // the bonus area from the updated daily data.
            m_dailyRewardBtn.onClick.AddListener(() => {
                if (MissionManager.Instance.AllComplete()) {
                    MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_AllTaskReward);
                    MissionManager.Instance.GetDailyReward();
                    RefreshPanel();
                }
            });
        }

        public override void BeforePanelShow(bool bRollback, params object[] data) {
            base.BeforePanelShow(bRollback, data);
            MissionManager.Instance.Regist(this);
            // Rows are refreshed on every show, rollbacks included, so they match m_allMissions as
            // it stands now.
            for (int i = 0; i < MissionManager.s_iMissionCnt; i++) {
                m_allTaskSingle[i].Refresh(MissionManager.Instance.m_allMissions[i]);
            }
            RefreshPanel();
        }

        public override void OnPanelShow() {
            base.OnPanelShow();
            // Opening the panel clears the MissionReward pop-up tip if it is set.
            if (TipsManager.Instance.GetPopUpTipsState(MainPanel.PopUpTipsType.MissionReward)) {
                TipsManager.Instance.SetPopUpTips(MainPanel.PopUpTipsType.MissionReward, false);
            } 
            RefreshTime();
            // Any earlier timer id is removed before a new one is added, so repeated shows keep a
            // single countdown timer. The countdown is also drawn once immediately above, so it is
            // not blank until the first tick.
            InnerTimerHelper.RemoveTimer(TimerManager.Instance, ref m_iRefreshTimerID);
            m_iRefreshTimerID = InnerTimerHelper.AddTimer(TimerManager.Instance, 1000, -1, (seq) => {
                RefreshTime();
            }, this);
        }

        public override void OnPanelHide() {
            base.OnPanelHide();
            MissionManager.Instance.Deregist(this);
            // Deregistering and stopping the timer here pair with BeforePanelShow and OnPanelShow,
            // so a hidden panel gets no mission callbacks or countdown ticks.
            InnerTimerHelper.RemoveTimer(TimerManager.Instance, ref m_iRefreshTimerID);
        }

        public void Close() {
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Close);
            UIControlManager.Instance.RollBack(this);
        }

        public void GetReward() {

        }

        /// <summary>
        /// Each call advances every row's shake by this frame's Time.deltaTime.
        /// </summary>
        public void Update() {
            for (int i = 0; i < m_allTaskSingle.Count; i++) {
                m_allTaskSingle[i].OnUpdate(Time.deltaTime);
            }
        }

        private void RefreshTime() {
            // Time left is TimeDataManager's next day minus VerifyManager's current time. Only the
            // Hours, Minutes and Seconds parts are shown, so whole days are dropped; 3 h 5 min 9 s
            // reads 03:05:09 with each number coloured.
            TimeSpan leftTime = TimeDataManager.Instance.GetNextDay() - VerifyManager.Instance.GetNowTime();
            String hour = leftTime.Hours.ToString().PadLeft(2, '0');
            String minute = leftTime.Minutes.ToString().PadLeft(2, '0');
            String second = leftTime.Seconds.ToString().PadLeft(2, '0');

            m_timeText.text = ("<color=#FFF98FFF>" + hour + "</color>:<color=#FFF98FFF>" + minute + "</color>:<color=#FFF98FFF>" + second + "</color>");
        }

        /// <summary>
        /// Handles three states. If all missions are done and the daily Mission value is above
        /// zero, the button becomes clickable, the big reward and tip show, and the countdown
        /// hides. If all are done with nothing left, the button is blacked out, the reward images
        /// hide and the countdown shows. Otherwise the button is black and inactive, the big reward
        /// shows as a preview, and the tip and countdown hide.
        /// </summary>
        private void RefreshPanel() {
            if (MissionManager.Instance.AllComplete()) {
                if (TimeDataManager.Instance.GetDailyData(ValueType.Mission) > 0) {
                    m_getDailyReward.SetActive(true);
                    m_getReawrdBtnImage.SetActive(true);
                    m_dailyRewardBtn.interactable = true;
                    m_dailyRewardBtn.GetComponent<Image>().color = Color.white;
                    m_fishImages.SetActive(true);
                    m_Finish.SetActive(true);
                    m_refreshTime.SetActive(false);
                } else {
                    m_getDailyReward.SetActive(true);
                    m_getReawrdBtnImage.SetActive(false);
                    m_dailyRewardBtn.interactable = false;
                    m_dailyRewardBtn.GetComponent<Image>().color = Color.black;
                    m_fishImages.SetActive(false);
                    m_Finish.SetActive(false);
                    m_refreshTime.SetActive(true);
                }    
            } else {
                m_getDailyReward.SetActive(true);
                m_getReawrdBtnImage.SetActive(true);
                m_dailyRewardBtn.interactable = false;
                m_dailyRewardBtn.GetComponent<Image>().color = Color.black;
                m_fishImages.SetActive(true);
                m_Finish.SetActive(false);
                m_refreshTime.SetActive(false);
            }

        }

        /// <summary>
        /// Both per-mission callbacks only redraw the row at the given index from the mission
        /// passed in. The bonus area is redrawn only by OnAllMissionCompleted.
        /// </summary>
        void IMissionInterface.OnGetMissionReward(int index, IMission mission) {
            m_allTaskSingle[index].Refresh(mission);
        }

        void IMissionInterface.OnMissionUpdated(int index, IMission mission) {
            m_allTaskSingle[index].Refresh(mission);
        }

        void IMissionInterface.OnAllMissionCompleted() {
            RefreshPanel(); 
        }

        /// <summary>
        /// One mission row: it caches its widgets, draws one of three states in Refresh, and shakes
        /// the reward icon while a reward waits to be claimed.
        /// </summary>
        private class TaskSingle {
            private Button m_rewardBtn;
            private Image m_taskIcon;
            private Text m_desc;
            private GameObject m_rewardIcon;
            private GameObject m_rewardedIcon;
            private GameObject m_complete;
            private GameObject m_rewarded;
            /// <summary>
            /// Seconds between new shake targets; the icon turns toward each target over this
            /// interval.
            /// </summary>
            readonly private static float s_fInterval = 0.1f;
            private float m_fIntervalTimer;
            private float m_fTargetAngleSpeed;
            /// <summary>
            /// Flips on every new target, so targets alternate between positive and negative
            /// angles.
            /// </summary>
            private bool m_bShakeFlag = true;
            public TaskSingle(int index, Transform root) {
                m_rewardBtn = root.Find("RewardBtn").GetComponent<Button>();
                m_taskIcon = root.Find("Pic").GetComponent<Image>();
                m_desc = root.Find("Desc").GetComponent<Text>();
                m_rewardIcon = root.Find("Reward1").gameObject;
                m_rewardedIcon = root.Find("Reward2").gameObject;
                m_complete = root.Find("Stamp1").gameObject;
                m_rewarded = root.Find("Stamp2").gameObject;
                // The row's index is captured, so a click claims the mission at that index from
                // MissionManager.
                m_rewardBtn.onClick.AddListener(() => {
                    MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_TaskReward);
                    MissionManager.Instance.OnMissionReward(index);
                });
            }

            public void Refresh(IMission m) {
                m_desc.text = m.GetDesc();
                m_taskIcon.sprite = m.GetSprite();
                m_taskIcon.SetNativeSize();
                // Rewarded wins over completed. A claimed mission shows the second reward icon and
                // stamp. A completed but unclaimed one shows the claim button, the first reward
                // icon and the first stamp. Any other mission shows only its picture.
                if (m.Rewarded()) {
                    m_rewardBtn.gameObject.SetActive(false);
                    m_taskIcon.gameObject.SetActive(false);
                    m_rewardIcon.SetActive(false);
                    m_rewardedIcon.SetActive(true);
                    m_complete.SetActive(false);
                    m_rewarded.SetActive(true);
                } else if (m.Completed()) {
                    m_rewardBtn.gameObject.SetActive(true);
                    m_taskIcon.gameObject.SetActive(false);
                    m_rewardIcon.SetActive(true);
                    m_rewardedIcon.SetActive(false);
                    m_complete.SetActive(true);
                    m_rewarded.SetActive(false);
                } else {
                    m_rewardBtn.gameObject.SetActive(false);
                    m_taskIcon.gameObject.SetActive(true);
                    m_rewardIcon.SetActive(false);
                    m_rewardedIcon.SetActive(false);
                    m_complete.SetActive(false);
                    m_rewarded.SetActive(false);
                }
            }

            public void OnUpdate(float delta) {
                // Runs only while the reward icon is visible, which Refresh allows only for a
                // completed, unclaimed mission. The interval timer starts at 0, so the first such
                // frame picks a target.
                if (m_rewardIcon.activeSelf) {
                    m_fIntervalTimer -= delta;
                    if (m_fIntervalTimer <= 0f) {
                        // The int overload of Random.Range returns 0 to 59, and the sign
                        // alternates so the targets swing left and right.
                        float fAngle = Random.Range(0, 60);
                        fAngle = m_bShakeFlag ? fAngle : -fAngle;
                        m_bShakeFlag = !m_bShakeFlag;
                        // DeltaAngle turns the 0 to 360 Euler z into a signed angle, so 350
                        // becomes -10. From -10 to a target of 30 the speed is (30 + 10) / 0.1 =
                        // 400 degrees per second.
                        float fNowAngle = Mathf.DeltaAngle(0f, m_rewardIcon.transform.localEulerAngles.z);
                        m_fTargetAngleSpeed = (fAngle - fNowAngle) / s_fInterval;
                        m_fIntervalTimer = s_fInterval;
                    }
                    else {
                        float fNowAngle = Mathf.DeltaAngle(0f, m_rewardIcon.transform.localEulerAngles.z);
                        // Frames between targets rotate by speed times delta. The frame that picks
                        // a target does not rotate, so the icon can end short of or past each
                        // target.
                        m_rewardIcon.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, fNowAngle + m_fTargetAngleSpeed * delta));
                    }
                }
            }
        }

    }
}
