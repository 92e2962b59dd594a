/*
 * Keeps on/off state for each pop-up tip and red point on the main screen and passes every change
 * to ITipsCallBack listeners through Invoke with the callback name. Check methods read state from
 * the machine, mission, lottery and shop data and set flags; the public *Change methods re-run one
 * check and then CheckMenu, whose menu dot sums the others. Mission events arrive through
 * IMissionInterface after Init registers with MissionManager. A one-minute timer shows a random
 * cat bubble chosen from the hints that currently apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DaldeTro;
using RalriDor;
using RalriDor.SSR;


/// <summary>
/// 提醒相关管理，主要为系统上主城界面的多个UI元素提供不明显的提示
/// 
/// 包括三类：
/// 1. 图标泡泡状态提示，框内数字
/// 2. 情绪气泡提示，如任务完成
/// 3. ！状态提示，如间距性通知，技能强化提示
/// </summary>
public class TipsManager : EnhanceSingleton<TipsManager, ITipsCallBack>, IMissionInterface
{
    /// <summary>
    /// Number of the four feature red points that are on, recomputed in CheckMenu.
    /// </summary>
    private int m_iMenuRedPointCount;
    private Dictionary<MainPanel.PopUpTipsType, bool> m_dictPopUpTips = new Dictionary<MainPanel.PopUpTipsType, bool>();
    private Dictionary<RedPointType, bool> m_dictRedPoint = new Dictionary<RedPointType, bool>();

    /// <summary>
    /// Values are used as indexes into m_fishTips, so enum order and array order must match.
    /// </summary>
    private enum FishTipsType
    {
        MissionComplete,
        ClawEnhance,
        MachineEnhance,
        FreeLottery,
        MaxClawTry,
        FreeDiamond,
    }

    private string[] m_fishTips =
    {
        "任务完成了，记得领取丰厚的奖励哦！",
        "拼图足够多，去强化勾爪提升速度与解锁技能！",
        "娃娃机可以升级了，更高收益、更多爪子、新的娃娃在等你！",
        "免费的抽奖不试试么？",
        "强化满级的勾爪你用过没？看看右下角！",
        "商店里每天都有一份免费的钻石可以领哦！",
    };

    #region 出口函数

    public override void Init()
    {
        base.Init();
        m_dictPopUpTips.Clear();
        // Every enum value gets an entry, so the dictionary lookups in the getters and CheckMenu
        // find a key; before Init they would throw KeyNotFoundException.
        foreach (var type in Enum.GetValues(typeof(MainPanel.PopUpTipsType)))
        {
            m_dictPopUpTips[(MainPanel.PopUpTipsType)type] = false;
        }

        m_dictRedPoint.Clear();
        foreach (var type in Enum.GetValues(typeof(RedPointType)))
        {
            m_dictRedPoint[(RedPointType)type] = false;
        }
        
        Singleton<MissionManager>.Instance.Regist(this);

        // Every 60000 ms a bubble is tried, but not while the global guide panel is visible.
        InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 60000, -1, (seq) =>
        {
            IPanelControl globalGuidePanel = Singleton<UIControlManager>.Instance.GetPanel<IPanelControl>(PanelType.GlobalGuide);
            if (!globalGuidePanel.IsVisible())
            {
                CheckFishTips();
            }
        }, this);
    }

    public override void UnInit()
    {
        base.UnInit();
        Singleton<MissionManager>.Instance.Deregist(this);
    }

    public void InitCheck()
    {
        // CheckMenu runs last because it reads the flags the other checks just set;
        // TimeDataManager calls this after daily and lottery refreshes.
        CheckMachine();
        CheckLottery();
        CheckShop();
        CheckTask();
        
        CheckMenu();
    }

    private void ShowTips(MainPanel.PopUpTipsType type)
    {
        Invoke("OnPopUpTipsShow", type);
    }

    private void HideTips(MainPanel.PopUpTipsType type)
    {
        Invoke("OnPopUpTipsHide", type);
    }

    /// <summary>
    /// 界面主体弹出信息控制
    /// </summary>
    public void SetPopUpTips(MainPanel.PopUpTipsType type, bool active)
    {
        // The state is stored before listeners are notified, so a listener reading
        // GetPopUpTipsState sees the new value.
        m_dictPopUpTips[type] = active;

        if (active)
        {
            ShowTips(type);
        }
        else
        {
            HideTips(type);
        }
    }

    public bool GetPopUpTipsState(MainPanel.PopUpTipsType type)
    {
        return m_dictPopUpTips[type];
    }

    /// <summary>
    /// 红点提示类活动
    /// </summary>
    private void SetRedPoint(RedPointType type, bool active)
    {
        // Same order as SetPopUpTips: store, then broadcast.
        m_dictRedPoint[type] = active;
        Invoke("RedPointSet", type, active);
    }

    public bool GetRedPointState(RedPointType type)
    {
        return m_dictRedPoint[type];
    }

    /// <summary>
    /// 娃娃机类活动
    /// </summary>
    public void MachineChange()
    {
        CheckMachine();
        CheckMenu();
    }

    private void CheckMachine()
    {
        bool active = Singleton<MachineDataManager>.Instance.CheckEnhanceEnable();
		SetRedPoint(RedPointType.MachineBtn, active);
    }

    /// <summary>
    /// 任务类活动
    /// </summary>
    void IMissionInterface.OnGetMissionReward(int index, IMission mission)
    {
        TaskChange();
    }
    void IMissionInterface.OnMissionUpdated(int index, IMission mission)
    {
        // Progress that does not finish a mission leaves the tips unchanged.
        if(mission.Completed())
        {
            TaskChange();
        }
    }
    void IMissionInterface.OnAllMissionCompleted()
    {
		TaskChange();
    }

    public void TaskChange()
    {
        
        CheckTask();
        CheckMenu();
    }

    private void CheckTask()
    {
        bool active = Singleton<MissionManager>.Instance.HasRewardToGet();
        SetRedPoint(RedPointType.TaskBtn, active);
        // Unclaimed mission rewards drive both the task button dot and the reward pop-up.
        SetPopUpTips(MainPanel.PopUpTipsType.MissionReward, active);
    }

    /// <summary>
    /// 抽奖类活动
    /// </summary>
    public void LotterChange()
    {
        CheckLottery();
        CheckMenu();
    }

    private void CheckLottery()
    {
        bool active = Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.FreeLottery) > 0 ? true : false;
		SetRedPoint(RedPointType.LotteryBtn, active);
        SetPopUpTips(MainPanel.PopUpTipsType.FreeLottery, active);
    }

    /// <summary>
    /// 商店类活动
    /// </summary>
    public void ShopChange()
    {
        CheckShop();
        CheckMenu();
    }

    private void CheckShop()
    {
        // Both shop dots follow the remaining daily shop ad count.
        bool active = Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.ShopADTimes) > 0 ? true : false;
		SetRedPoint(RedPointType.ShopBtn, active);

        SetRedPoint(RedPointType.ShopAdsBtn, active);
    }

    
    /// <summary>
    /// 设置菜单提示点
    /// </summary>
    private void CheckMenu()
    {
        // Only MachineBtn, TaskBtn, LotteryBtn and ShopBtn count; e.g. task and lottery on gives 2
        // and the menu dot is shown.
        m_iMenuRedPointCount = 0;
        if(m_dictRedPoint[RedPointType.MachineBtn])
        {
            ++m_iMenuRedPointCount;
        }
        if (m_dictRedPoint[RedPointType.TaskBtn])
        {
            ++m_iMenuRedPointCount;
        }
        if (m_dictRedPoint[RedPointType.LotteryBtn])
        {
            ++m_iMenuRedPointCount;
        }
        if (m_dictRedPoint[RedPointType.ShopBtn])
        {
            ++m_iMenuRedPointCount;
        }
        if (m_iMenuRedPointCount > 0)
        {
            SetRedPoint(RedPointType.MenuBtn, true);
        }
        else
        {
            SetRedPoint(RedPointType.MenuBtn, false);
        }
    }

    public int GetMenuRedPointCount()
    {
        return m_iMenuRedPointCount;
    }

    private void CheckFishTips()
    {
        // Collects indexes of applicable hints; claw hints ask EnhanceManager directly, the others
        // reuse red point flags.
        List<int> activeTips = new List<int>();

        if(m_dictRedPoint[RedPointType.TaskBtn])   // 任务完成
        {
            activeTips.Add((int)FishTipsType.MissionComplete);
        }

        if(Singleton<EnhanceManager>.Instance.CheckEnough())   // 强化
        {
            activeTips.Add((int)FishTipsType.ClawEnhance);
        }

        if (m_dictRedPoint[RedPointType.MachineBtn])   // 升级
        {
            activeTips.Add((int)FishTipsType.MachineEnhance);
        }

        if (m_dictRedPoint[RedPointType.LotteryBtn])   // 免费抽奖
        {
            activeTips.Add((int)FishTipsType.FreeLottery);
        }

        if (Singleton<EnhanceManager>.Instance.IsTryClawAdsActive())   // 勾爪满级试用广告
        {
            activeTips.Add((int)FishTipsType.MaxClawTry);
        }

        if (m_dictRedPoint[RedPointType.ShopBtn])   // 领钻石
        {
            activeTips.Add((int)FishTipsType.FreeDiamond);
        }

        int activeCnt = activeTips.Count;
        if (activeCnt>0)
        {
            // The integer upper bound of Random.Range is exclusive, so each collected hint is
            // equally likely; none collected means no bubble.
            int ran = UnityEngine.Random.Range(0, activeCnt);
            string msg = m_fishTips[activeTips[ran]];

            BubblePanel panel = Singleton<UIControlManager>.Instance.GetPanel<BubblePanel>(PanelType.Bubble);
            panel.ShowBubble(BubbleType.Cat, msg);
        }
    }
    #endregion 出口函数


}
