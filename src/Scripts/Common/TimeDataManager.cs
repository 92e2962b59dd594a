/*
 * Runs the time-based game state each frame: Update, only while verification is Normal, does the
 * day-change check, then idle cat earnings, then power recovery. All timestamps and counters live
 * on DataManager, and the current time always comes from VerifyManager. A new date resets the
 * daily allowances and notifies IDailyRefresh listeners through Invoke("OnDailyRefresh"). Lottery
 * counts refill at six-hour boundaries. The rest are thin wrappers over DataManager values plus
 * actions to collect earnings and extend double-earn time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DaldeTro;
using RalriDor;
using RalriDor.SSR;
using SyviBex;

/// <summary>
/// 日常数据及与时间相关数据管理
/// </summary>
public class TimeDataManager : EnhanceSingleton<TimeDataManager, IDailyRefresh>
{
    /// <summary>
    /// Caps the minutes credited in one accrual; the default is replaced in Init, e.g.
    /// s_iMaxEarnHours 5 gives 300.
    /// </summary>
    private uint m_iMaxMinutes = 300;

    #region 接口函数

    public override void Init()
    {
        base.Init();

        m_iMaxMinutes = (uint)( 60 * CommonValues.s_iMaxEarnHours );
    }

    public DateTime GetNextDay()
    {
        // Adds one day and keeps only the date, so 15:30 on day D yields 00:00 on day D+1.
        DateTime curTime = Singleton<VerifyManager>.Instance.GetNowTime().AddDays(1);
        DateTime nextDayDate = new DateTime(curTime.Year, curTime.Month, curTime.Day);

        return nextDayDate;
    }

    public DateTime GetNextLottery()
    {
        return Singleton<DataManager>.Instance.m_nextLotteryTime;
    }

    private void CheckTime()
    {
        DateTime curTime = Singleton<VerifyManager>.Instance.GetNowTime();
        DateTime lastCheckTime = Singleton<DataManager>.Instance.m_dayCheckTime;

        // Only the calendar date is compared, so any change of date, forward or backward, triggers
        // one reset.
        if (curTime.Year != lastCheckTime.Year || curTime.Month != lastCheckTime.Month || curTime.Day != lastCheckTime.Day)
        {
            ResetDailyData();
        }

        // Stored on every call, so the reset fires once per new date rather than every frame.
        Singleton<DataManager>.Instance.m_dayCheckTime = curTime;
        DateTime nextLottery = GetNextLottery();
        int cmpVal = DateTime.Compare(curTime, nextLottery);
        // Once now passes the stored boundary, counts refill and the next boundary is chosen.
        if (cmpVal > 0)
        {
            RefreshLotteryTimes();

            // Picks the next 06:00, 12:00, 18:00 or midnight after now; 13:05 gives 18:00 today,
            // 22:00 gives 00:00 tomorrow.
            DateTime zeroTime = curTime - curTime.TimeOfDay;
            if (curTime.TimeOfDay.Hours < 6)
            {
                zeroTime = zeroTime.AddHours(6);
            }
            else if (curTime.TimeOfDay.Hours < 12)
            {
                zeroTime = zeroTime.AddHours(12);
            }
            else if (curTime.TimeOfDay.Hours < 18)
            {
                zeroTime = zeroTime.AddHours(18);
            }
            else if (curTime.TimeOfDay.Hours < 24)
            {
                zeroTime = zeroTime.AddHours(24);
            }

            Singleton<DataManager>.Instance.m_nextLotteryTime = zeroTime;
        }
    }

    // 每日刷新所有数据
    private void ResetDailyData()
    {
		// Each allowance is set to its configured daily amount, replacing whatever was left, not
		// adding to it.
		Singleton<DataManager>.Instance.SetValue(ValueType.GetPowerByADTimes, CommonValues.s_iDailyAdsPowerTimes);		
        Singleton<DataManager>.Instance.SetValue(ValueType.ShopADTimes, CommonValues.s_iDailyShopADTimes);
        Singleton<DataManager>.Instance.SetValue(ValueType.AdsGetRareDoll, CommonValues.s_iDailyAdsRareDollsTimes);
        Singleton<DataManager>.Instance.SetValue(ValueType.AdsTryClaw, CommonValues.s_iDailyAdsTryClawsTimes);

        Singleton<DataManager>.Instance.SetValue(ValueType.Mission, 1);

        Singleton<DataManager>.Instance.SetValue(ValueType.LastPieceNum, CommonValues.s_iDailyPieceNum);
        Singleton<DataManager>.Instance.SetValue(ValueType.LastRareDollNum, CommonValues.s_iDailyRareDollNum);
        Singleton<DataManager>.Instance.SetValue(ValueType.LastEggNum, CommonValues.s_iDailyEggNum);

        // Missions are refreshed before InitCheck so red points reflect the new missions, and
        // listeners are notified last.
        Singleton<MissionManager>.Instance.RefreshMission();

        Singleton<TipsManager>.Instance.InitCheck();

        Invoke("OnDailyRefresh");
    }

    private void RefreshLotteryTimes()
    {
        // Refills only the lottery counts; InitCheck then recomputes the lottery red point.
        Singleton<DataManager>.Instance.SetValue(ValueType.FreeLottery, CommonValues.s_iDailyFreeLotteryTimes);
        Singleton<DataManager>.Instance.SetValue(ValueType.AdsLottery, CommonValues.s_iDailyAdsLotteryTimes);

        Singleton<TipsManager>.Instance.InitCheck();
    }


    /// <summary>
    /// 获取每日刷新数据
    /// </summary>
    public Value GetDailyData(ValueType type)
    {
        return Singleton<DataManager>.Instance.Get(type);
    }

    /// <summary>
    /// 设置每日刷新数据
    /// </summary>
    public void SetDailyData(ValueType type, Value v)
    {
        Singleton<DataManager>.Instance.SetValue(type, v);
    }

    public void AddDailyData(ValueType type, Value v)
    {
        Singleton<DataManager>.Instance.AddValue(type, v);
    }

    public void ReduceDailyData(ValueType type, Value v)
    {
        Singleton<DataManager>.Instance.ReduceValue(type, v);
    }

    public void CollectCatEarn(int multiNum)
    {
        // Pending earnings times the multiplier go to money, and the same amount is reported as
        // gold gained.
        Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, Singleton<DataManager>.Instance.Get(BigValueType.CatEarn) * multiNum);
        Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>((Singleton<DataManager>.Instance.Get(BigValueType.CatEarn) * multiNum).m_innerValue), GainFlag.Collection);

        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Coin);

        DateTime now = Singleton<VerifyManager>.Instance.GetNowTime();
        // Both timestamps are set to now with seconds dropped, e.g. 12:34:56 becomes 12:34:00,
        // matching the whole-minute steps of CalCatEarn.
        int sec = -now.Second;

        Singleton<DataManager>.Instance.SetBigValue(BigValueType.CatEarn, 0);
        Singleton<DataManager>.Instance.m_catEarnLastUpdateTime = now.AddSeconds(sec);
        Singleton<DataManager>.Instance.m_catEarnLastGetTime = now.AddSeconds(sec);
        Singleton<UIControlManager>.Instance.GetPanel<MainPanel>(PanelType.Main, true).RefreshCatEarn(false, 0);
    }

    public void AddDoubleCatEarnTime(int minutes)
    {
        // While double earning is still active the end time is extended, otherwise it starts from
        // now; an end of 10:20 plus 30 gives 10:50.
        bool isDoubleEarn = CommonMethod.DoubleEarnCheck();
        if (isDoubleEarn)
        {
            Singleton<DataManager>.Instance.m_doubleCatEarnEndTime = Singleton<DataManager>.Instance.m_doubleCatEarnEndTime.AddMinutes(minutes);
        }
        else
        {
            Singleton<DataManager>.Instance.m_doubleCatEarnEndTime = Singleton<VerifyManager>.Instance.GetNowTime().AddMinutes(minutes);
        }

        Singleton<UIControlManager>.Instance.GetPanel<MainPanel>(PanelType.Main, true).StartMultiEarnCheck();
        // This counter is what CalCatEarn consumes for doubled minutes.
        Singleton<DataManager>.Instance.AddValue(ValueType.DoubleCatGoldMinutes, minutes);
    }

    private void CalCatEarn()
    {
        DateTime now = Singleton<VerifyManager>.Instance.GetNowTime();
        if (DateTime.Compare(now, Singleton<DataManager>.Instance.m_catEarnLastUpdateTime) < 0)  // 先更新收益计时时间，保证存档的正常
        {
            DateTime now1 = now.AddSeconds(-now.Second);

            Singleton<DataManager>.Instance.m_catEarnLastUpdateTime = now1;
            Singleton<DataManager>.Instance.m_catEarnLastGetTime = now1;
        }

        // Minutes accrue from the last update time, but only inside a window of s_iMaxEarnHours
        // after the last collection.
        TimeSpan span = now - Singleton<DataManager>.Instance.m_catEarnLastUpdateTime;
        uint maxE2MinToday = 0;

        if (DateTime.Compare(Singleton<DataManager>.Instance.m_catEarnLastGetTime.AddHours(CommonValues.s_iMaxEarnHours), Singleton<DataManager>.Instance.m_catEarnLastUpdateTime) > 0)
        {
            // Minutes left in that window from the last update, capped at m_iMaxMinutes; zero if
            // the window is over. Example: 5 hours, last collected 10:00, last update 13:00 gives
            // 120.
            maxE2MinToday = (uint)(Singleton<DataManager>.Instance.m_catEarnLastGetTime.AddHours(CommonValues.s_iMaxEarnHours) - Singleton<DataManager>.Instance.m_catEarnLastUpdateTime).TotalMinutes;
            if (maxE2MinToday > m_iMaxMinutes)
            {
                maxE2MinToday = m_iMaxMinutes;
            }
        }

        // Whole minutes only; the smaller of elapsed and remaining window is credited.
        uint calcMinutes = (uint)span.TotalMinutes;

        uint earnMinutes = maxE2MinToday < calcMinutes ? maxE2MinToday : calcMinutes;

        if (earnMinutes < 1)
        {
            // Returning here leaves the update time unchanged, so seconds under a minute keep
            // adding up.
            return;
        }

        BigValue catEarn = Singleton<DataManager>.Instance.Get(BigValueType.CatEarn);
        BigValue catEranPerMin = Singleton<DataManager>.Instance.GetEarnPerMinute();
        int doubleEarnMin = (int)Singleton<DataManager>.Instance.Get(ValueType.DoubleCatGoldMinutes);
        uint audjEarnMinutes = earnMinutes;

        // Doubled minutes are spent first. Example: 10 minutes, 4 doubled, multiplier 2, 5 per
        // minute: 4*2*5=40 plus 6*5=30 gives 70, and the counter drops to 0.
        if (doubleEarnMin > 0)
        {
            if (audjEarnMinutes> doubleEarnMin)// 计算部分在多倍时间内，部分不在
            {
                catEarn += doubleEarnMin * CommonValues.s_iMultiEarnNum * catEranPerMin;

                audjEarnMinutes -= (uint)doubleEarnMin;
                Singleton<DataManager>.Instance.ReduceValue(ValueType.DoubleCatGoldMinutes, doubleEarnMin);
            }
            else  // 所有时间都在多倍时间内
            {
                catEarn += audjEarnMinutes * CommonValues.s_iMultiEarnNum * catEranPerMin;
                Singleton<DataManager>.Instance.ReduceValue(ValueType.DoubleCatGoldMinutes, audjEarnMinutes);
                audjEarnMinutes = 0;
            }
        }

        catEarn += audjEarnMinutes * catEranPerMin;

        Singleton<DataManager>.Instance.SetBigValue(BigValueType.CatEarn, catEarn);
        Singleton<UIControlManager>.Instance.GetPanel<MainPanel>(PanelType.Main, true).RefreshCatEarn(true, earnMinutes);

        int sec = -now.Second;

        // The update time moves to now (whole minute), so elapsed minutes beyond the window cap
        // are not carried forward.
        Singleton<DataManager>.Instance.m_catEarnLastUpdateTime = now.AddSeconds(sec);
    }

    private void CalPowerRecover()
    {
        int curPower = (int)Singleton<DataManager>.Instance.Get(ValueType.Power);
        if (curPower >= CommonValues.m_iPowerRecoverMax)
        {
            // At full power only the timestamp moves, so recovery counts from when power first
            // drops below the maximum.
            Singleton<DataManager>.Instance.m_powerLastUpdateTime = Singleton<VerifyManager>.Instance.GetNowTime();

            return;
        }

        DateTime now = Singleton<VerifyManager>.Instance.GetNowTime();
        if (DateTime.Compare(now, Singleton<DataManager>.Instance.m_powerLastUpdateTime) < 0)  // 先更新收益计时时间，保证存档的正常
        {
            Singleton<DataManager>.Instance.m_powerLastUpdateTime = now.AddSeconds(-now.Second);
        }

        TimeSpan span = now - Singleton<DataManager>.Instance.m_powerLastUpdateTime;
        double tSpan = span.TotalSeconds;

        // Whole intervals are granted and the leftover seconds are kept by setting the update time
        // back by them. Example: 300 s interval, 760 s elapsed gives 2 points and an update time
        // 160 s before now.
        if (tSpan > CommonValues.m_fPowerRecoverTimeS)
        {
            int recoverNum = (int)(tSpan / CommonValues.m_fPowerRecoverTimeS);

            int remainS = (int)(tSpan - CommonValues.m_fPowerRecoverTimeS*recoverNum);
            // Recovery never lifts power above m_iPowerRecoverMax.
            if (recoverNum + curPower >= CommonValues.m_iPowerRecoverMax)
            {
                recoverNum = CommonValues.m_iPowerRecoverMax - curPower;
            }

            Singleton<DataManager>.Instance.AddValue(ValueType.Power, recoverNum);
            Singleton<DataManager>.Instance.m_powerLastUpdateTime = now.AddSeconds(-remainS);
        }
    }

    public void Update()
    {
        // In any other verification state no time-based state advances.
        if(Singleton<VerifyManager>.Instance.GetState() != VerifyState.Normal)
        {
            return;
        }

        CheckTime();            // 检查是否需要刷新每日数据
        CalCatEarn();
        CalPowerRecover();
    }

    #endregion 接口函数

}
