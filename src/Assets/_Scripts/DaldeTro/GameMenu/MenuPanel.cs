/*
 * Menu overlay whose buttons each close the menu and open another panel: settings, daily lottery,
 * tasks, machine enhance and shop. A separate close button only closes. Init looks up the buttons
 * and maps four red point types to their RedPoint children. OnPanelShow registers the panel with
 * TipsManager and PlayerGuide and copies each red point's current state, and OnPanelHide
 * deregisters, so red point changes and guide steps reach the menu only while it is shown. In the
 * upgrade machine guide, the ClickMachine step places a click finger over the machine enhance
 * button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalriDor;

namespace DaldeTro
{
    public class MenuPanel : PanelBase, ITipsCallBack, IGuideNotify<UpgradeMachineGuideStep>
    {
        private Button m_settingBtn;                                            // 设置界面
        private Button m_drawBtn;                                               // 日常转盘
        private Button m_tasksBtn;                                              // 任务界面
        private Button m_machineEnhanceBtn;                                     // 机器强化按钮
        private Button m_shopBtn;                                               // 商城
        private Button m_closeBtn;                                              // 关闭

        /// <summary>
        /// Only the lottery, task, machine and shop buttons have entries here, so the settings and
        /// close buttons have no red point.
        /// </summary>
        Dictionary<RedPointType, Transform> m_dictRedPointTrans = new Dictionary<RedPointType, Transform>();

        public MenuPanel() {
            Init(PanelLayer.Foreground, PanelType.Menu);
        }

        void IGuideNotify<UpgradeMachineGuideStep>.NotifyStep(UpgradeMachineGuideStep cur)
        {
            // The guide panel receives the button's screen position as x and y and its rect width
            // and height as z and w, with a click finger.
            if (cur == UpgradeMachineGuideStep.ClickMachine)
            {
                GlobalGuidePanel panel = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                panel.HideTextInfo();
                // The button's world position is projected through Camera.main to get the screen
                // coordinates for the guide.
                Vector2 screenPos = Camera.main.WorldToScreenPoint(m_machineEnhanceBtn.transform.position);
                RectTransform rectTrs = m_machineEnhanceBtn.transform.GetComponent<RectTransform>();
                panel.SetGuideInfo(new Vector4(screenPos.x, screenPos.y, rectTrs.rect.width, rectTrs.rect.height), GlobalGuidePanel.FingerType.Click);
            }
        }

        public override void Init() 
        {
            base.Init();
            // Clearing limits the map to the entries this Init adds.
            m_dictRedPointTrans.Clear();
            m_settingBtn = transform.Find("Frame/Setting").GetComponent<Button>();
            m_settingBtn.onClick.RemoveAllListeners();
            m_settingBtn.onClick.AddListener(() =>
            {
                // Each navigation button rolls the menu back before jumping to its target panel.
                Singleton<UIControlManager>.Instance.RollBack(this);
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Setting);
            });
            // 每日限定轉盤
            m_drawBtn = transform.Find("Frame/DayDraw").GetComponent<Button>();
            m_drawBtn.onClick.RemoveAllListeners();
            m_drawBtn.onClick.AddListener(() => 
            {
                Singleton<UIControlManager>.Instance.RollBack(this);                
                Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Lottery);
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
            });
            m_dictRedPointTrans[RedPointType.LotteryBtn] = transform.Find("Frame/DayDraw/RedPoint");
            // 任务按钮
            m_tasksBtn = transform.Find("Frame/Tasks").GetComponent<Button>();
            m_tasksBtn.onClick.RemoveAllListeners();
            m_tasksBtn.onClick.AddListener(() =>
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Task);
            });
            m_dictRedPointTrans[RedPointType.TaskBtn] = transform.Find("Frame/Tasks/RedPoint");
            // 机器强化
            m_machineEnhanceBtn = transform.Find("Frame/MachineEhance").GetComponent<Button>();
            m_machineEnhanceBtn.onClick.RemoveAllListeners();
            m_machineEnhanceBtn.onClick.AddListener(() =>
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                Singleton<UIControlManager>.Instance.JumpToPanel<MachineEnhancePanel>(PanelType.MachineEnhance);
                // After the machine panel is opened, the ClickMachine step is reported to
                // PlayerGuide for the upgrade machine guide.
                PlayerGuide.Instance.Step(GuideType.UpgradeMachineGuide, UpgradeMachineGuideStep.ClickMachine);
            });
            m_dictRedPointTrans[RedPointType.MachineBtn] = transform.Find("Frame/MachineEhance/RedPoint");
            // 商城按钮
            m_shopBtn = transform.Find("Frame/Shop").GetComponent<Button>();
            m_shopBtn.onClick.RemoveAllListeners();
            m_shopBtn.onClick.AddListener(() => 
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
                Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Shop);
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
            });
            m_dictRedPointTrans[RedPointType.ShopBtn] = transform.Find("Frame/Shop/RedPoint");
            // 关闭按钮
            m_closeBtn = transform.Find("Frame/Close").GetComponent<Button>();
            m_closeBtn.onClick.RemoveAllListeners();
            m_closeBtn.onClick.AddListener(() => 
            {
                SyviBex.AudioManager.Instance.PlaySound(SyviBex.SoundType.Sound_Close);
                Singleton<UIControlManager>.Instance.RollBack(this);
            });
        }

        public override void OnPanelShow() 
        {
            base.OnPanelShow();
            Singleton<TipsManager>.Instance.Regist(this);
            Singleton<PlayerGuide>.Instance.Regist(this);

            // Red points are read from TipsManager on every show, because RedPointSet updates
            // arrive only while the menu is registered.
            InitRedPoint();
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            Singleton<TipsManager>.Instance.Deregist(this);
            Singleton<PlayerGuide>.Instance.Deregist(this);
        }

        // 暂未开放
        private void NoFunction() {
            // Shows a 0.5 message tip saying the function is not available.
            MessageUtil.ShowMessageTip("暂无此功能", 0.5f);
        }

        /// <summary>
        /// The menu takes no action on popup tip show and hide events. Only red point changes
        /// affect it.
        /// </summary>
        void ITipsCallBack.OnPopUpTipsHide(MainPanel.PopUpTipsType type)
        { 
        }

        void ITipsCallBack.OnPopUpTipsShow(MainPanel.PopUpTipsType type)
        { 
        }

        void ITipsCallBack.RedPointSet(RedPointType type, bool active)
        {
            Transform trans = null;
            // Types with no entry in the map are ignored.
            if (m_dictRedPointTrans.TryGetValue(type, out trans))
            {
                m_dictRedPointTrans[type].gameObject.SetActive(active);
            }
        }

        private void InitRedPoint()
        {
            // Walks every mapped red point so that all four match TipsManager's state when the
            // menu appears.
            Dictionary<RedPointType, Transform>.Enumerator e = m_dictRedPointTrans.GetEnumerator();
            while(e.MoveNext()) 
            {
                RedPointType type = e.Current.Key;
                bool active = Singleton<TipsManager>.Instance.GetRedPointState(type);
                m_dictRedPointTrans[type].gameObject.SetActive(active);
            }
        }
    }
}
