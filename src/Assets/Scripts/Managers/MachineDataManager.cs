/*
 * Tracks the selected claw machine and derives limits from the levels of all owned machines.
 * Machine configs come from JsonConfigManager under keys built from machine ID and level, while
 * owned levels and the current key are stored in DataManager. CalMaxHandAndGoldRate scans every
 * machine above level 0 and keeps the largest HandNum and GoldRate, which other managers read
 * through the getters. Enhancing or unlocking raises a machine's level, spends machine chips,
 * stores the new current key and recomputes the limits.
 */
using UnityEngine;



public class MachineDataManager : Singleton<MachineDataManager>
{
    private int m_iMaxGoldRate;
    private int m_iMaxHandNum;
    private int m_iCurMachineKey = 1;
    public override void Init()
    {
        base.Init();

        // The saved current key is restored before the limits are computed.
        m_iCurMachineKey = (int)Singleton<DataManager>.Instance.Get(ValueType.CurMachineKey);
        CalMaxHandAndGoldRate();
    }

    public int GetMaxGoldRate()
    {
        return m_iMaxGoldRate;
    }

    public int GetMaxHandNum()
    {
        return m_iMaxHandNum;
    }

    public void CalMaxHandAndGoldRate()
    {
        var count = Singleton<JsonConfigManager>.Instance.m_machineIDList.Count;
        // Both values stay -1 when no machine is owned.
        int curMaxHand = -1;
        int curMaxGold = -1;
        for (int i = 0; i < count; i++)
        {
            var id = Singleton<JsonConfigManager>.Instance.m_machineIDList[i];
            var lv = Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
            // Level 0 means the machine is not owned, so it is skipped.
            if (lv == 0)
                continue;
            int key = Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(id, lv);
            var item = GetMachineItemByKey(key);
            if (curMaxHand < item.HandNum)
            {
                curMaxHand = item.HandNum;
            }
            if(curMaxGold<item.GoldRate)
            {
                curMaxGold = item.GoldRate;
            }
        }


        // DollManager is told only about an increase after the first calculation. The first call
        // (field still 0) and decreases just store the value.
        if(m_iMaxHandNum != 0 && m_iMaxHandNum < curMaxHand)
        {
            m_iMaxHandNum = curMaxHand;
            DollManager.Instance.MaxHandNumChanged(curMaxHand);
        }
        else
        {
            m_iMaxHandNum = curMaxHand;
        }


        m_iMaxGoldRate = curMaxGold;
    }

    public MachineItem GetMachineItem()
    {

        var result = Singleton<JsonConfigManager>.Instance.MachineDic[m_iCurMachineKey];
        HDebug.Assert(result != null, "MachineItem Not Found,Key is " + m_iCurMachineKey);
        return result;
    }

    public MachineItem GetMachineItemByKey(int key)
    {
        // The assertion assumes keys run from 1 up to the dictionary's count.
        HDebug.Assert(key <= Singleton<JsonConfigManager>.Instance.MachineDic.Count, "GetMachineItemByKey Error Key is" + key);
        return Singleton<JsonConfigManager>.Instance.MachineDic[key];
    }

    /// <summary>
    /// Finds the list entry with the same MachineID and Level and returns the entry after it, or
    /// null if that entry is last or missing. The next entry may belong to another machine;
    /// EhanceMachine's assertion checks this.
    /// </summary>
    public MachineItem GetNextMachineItem(MachineItem item)
    {
        var count = Singleton<JsonConfigManager>.Instance.m_machineItemList.Count;
        MachineItem nextItem = null;
        for (int i = 0; i < count; i ++)
        {
            var checkItem = Singleton<JsonConfigManager>.Instance.m_machineItemList[i];
            if (checkItem.MachineID == item.MachineID && checkItem.Level == item.Level && i!=count-1)
            {
                nextItem = Singleton<JsonConfigManager>.Instance.m_machineItemList[i + 1];
            }
        }
        return nextItem;
    }


    public int GetMachineKeyByID(int id)
    {
        int lv = Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
        HDebug.Assert(id > 0 && id <= Singleton<JsonConfigManager>.Instance.GetTotalMachineNum(),"MACHINE ID ERROR");
        return Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(id, lv);
        
    }


    public void EhanceMachine(int id)
    {
        // The stored level of id selects the current config entry, and its NeedNum is the cost of
        // this upgrade.
        int curLv = Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
        m_iCurMachineKey = Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(id, curLv);
        var curItem = Singleton<JsonConfigManager>.Instance.MachineDic[m_iCurMachineKey];
        var nextItem = GetNextMachineItem(curItem);
        HDebug.Assert(nextItem != null && curItem.MachineID == nextItem.MachineID, "Enhance Error:Already highest LV");

        // A machine already at its maximum level is left unchanged.
        if (curLv == Singleton<JsonConfigManager>.Instance.GetMachineMaxLevelByID(curItem.MachineID))
        {
            Debug.LogError("EnhanceError key " + m_iCurMachineKey);
            return;
        }
        curLv++;
        Singleton<DataManager>.Instance.Set<int, int>(ValueType.MachineLV, curItem.MachineID, curLv);//设置增强后的机器等级
        // The cost is the current level's NeedNum, taken before moving to the next level.
        Singleton<DataManager>.Instance.ReduceValue(ValueType.MachineChipsNum, curItem.NeedNum);//消耗信用点

        m_iCurMachineKey = nextItem.Key;//当前机器设置
        Singleton<ReportManager>.Instance.Report(ReportType.MachineLevel, new Level(m_iCurMachineKey));
        Singleton<DataManager>.Instance.SetValue(ValueType.CurMachineKey, m_iCurMachineKey);
        CalMaxHandAndGoldRate();
        Singleton<TipsManager>.Instance.MachineChange();
    }

    public void UnlockMachine(int id)
    {
        // Cost and next key both come from the level-0 entry, so the new current key is the list
        // entry right after it.
        var minLvItem = Singleton<JsonConfigManager>.Instance.MachineDic[Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(id, 0)];
        var nextItem = GetNextMachineItem(minLvItem);
        int curLv = Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
        // Nothing happens if the stored level already equals the machine's maximum.
        if (curLv == Singleton<JsonConfigManager>.Instance.GetMachineMaxLevelByID(id))
        {
            //已经是最高级了
            return;
        }

        curLv++;
        Singleton<DataManager>.Instance.Set<int, int>(ValueType.MachineLV, id, curLv);//设置之后的机器等级
        Singleton<DataManager>.Instance.ReduceValue(ValueType.MachineChipsNum, minLvItem.NeedNum);//消耗信用点
        m_iCurMachineKey = nextItem.Key;

        //刷新显示
        Singleton<ReportManager>.Instance.Report(ReportType.MachineLevel, new Level(m_iCurMachineKey));
        Singleton<DataManager>.Instance.SetValue(ValueType.CurMachineKey, m_iCurMachineKey);
        // The skin is refreshed before the limits are recomputed and tips are notified.
        RefreshSkin();
        CalMaxHandAndGoldRate();
        Singleton<TipsManager>.Instance.MachineChange();
    }

    private void RefreshSkin()
    {
        // The machine sprite changes now only when no round is playing; otherwise the player is
        // told it will change after the round.
        if (!GameFrameWork.Instance.IsPlaying())
        {
            GameFrameWork.Instance.RefreshMachineSprite();
            DaldeTro.MessageUtil.ShowMessageTip("娃娃机更换成功！");
        }
        else
        {
            DaldeTro.MessageUtil.ShowMessageTip("娃娃机将在本局结束后更换！");
        }
    }

    public int GetCurMachineKey()
    {
        return m_iCurMachineKey;
    }

    /// <summary>
    /// Only switches and saves the current machine; the limits are not recomputed.
    /// </summary>
    public void SelectMachineByKey(int key)
    {
        m_iCurMachineKey = key;
        Singleton<DataManager>.Instance.SetValue(ValueType.CurMachineKey, key);
        RefreshSkin();
    }

    /// <summary>
    /// Returns true when any machine below its maximum level has enough collected dolls (the
    /// dollkeylist count) and enough chips for its current level's costs.
    /// </summary>
    public bool CheckEnhanceEnable()
    {
      
            var count = Singleton<JsonConfigManager>.Instance.m_machineIDList.Count;
            for (int i = 0; i < count; i++)
            {
                var id = Singleton<JsonConfigManager>.Instance.m_machineIDList[i];
                var lv = Singleton<DataManager>.Instance.Get<int, int>(ValueType.MachineLV, id);
                int maxLv = Singleton<JsonConfigManager>.Instance.GetMachineMaxLevelByID(id);
                if (lv == maxLv)
                {
                    continue;
                }
                int key = Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(id, lv);
                var item = Singleton<JsonConfigManager>.Instance.MachineDic[key];
                int machineChip = (int)Singleton<DataManager>.Instance.Get(ValueType.MachineChipsNum);
                int haveNum = Singleton<DataManager>.Instance.dollkeylist.Count;
                if (haveNum >= item.NeedDollsNum && machineChip >= item.NeedNum)
                {
                    return true;
                }

            }
        return false;
    }
   
}
