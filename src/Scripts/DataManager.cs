using System;
using System.IO;
using System.Collections.Generic;
using LitJson;
using DG.Tweening;
using UnityEngine;
using DaldeTro;

public class DataManager : Singleton<DataManager>//数据持久化类
{
    #region 数据声明
    /// <summary>
    /// Indexed by (int)BigValueType. The two slots hold Money and CatEarn, the only big values that
    /// Save writes and Load reads.
    /// </summary>
    private BigValue[] m_BigValue = new BigValue[2];
    /// <summary>
    /// Indexed by (int)ValueType, so any ValueType passed to AddValue, SetValue or Get(ValueType)
    /// must cast below 27 or the access throws. Types kept in the dictionaries below, such as
    /// MachineLV, are never used as indexes here.
    /// </summary>
    private Value[] m_allValues = new Value[27];

    /// <summary>
    /// Load and NewPlayerInit append to this list and never clear it.
    /// </summary>
    public List<ItemData> items = new List<ItemData>();
    /// <summary>
    /// Keys of unlocked dolls, saved joined by '_'. Load appends to this list without clearing it,
    /// so a second Load adds the keys again.
    /// </summary>
    public List<int> dollkeylist = new List<int>();
    public DateTime m_catEarnLastUpdateTime, m_catEarnLastGetTime, m_powerLastUpdateTime, m_doubleCatEarnEndTime, m_dayCheckTime, m_nextEggTime, m_nextLotteryTime; //年/月/日表示时间

    /// <summary>
    /// 存储各种int数组
    /// [数组种类] - [数组内容]
    /// </summary>
    private Dictionary<ValueType, IIndexDataHolder> m_allArrayData = new Dictionary<ValueType, IIndexDataHolder>();

    /// <summary>
    /// 存储各种key-value数据
    /// [数据类型] - [内容-内容]
    /// </summary>
    private Dictionary<ValueType, IKeyDataHolder> m_allKeyValueData = new Dictionary<ValueType, IKeyDataHolder>();

    public DataManager()
    {

    }

    #endregion

    #region extern 数据接口

    public void Set<T>(ValueType type, int index, T data)
    {
        // Throws KeyNotFoundException if no holder was registered for the type. On a type mismatch
        // GetData returns null, so the indexer then fails.
        this.m_allArrayData[type].GetData<T>()[index] = data;
    }

    public T Get<T>(ValueType type, int index)
    {
        return this.m_allArrayData[type].GetData<T>()[index];
    }

    public void Set<TKey, TValue>(ValueType type, TKey key, TValue value)
    {
        this.m_allKeyValueData[type].GetData<TKey, TValue>()[key] = value;
    }

    /// <summary>
    /// 如果没有，则返回类型的默认值
    /// </summary>
    public TValue Get<TKey, TValue>(ValueType type, TKey key)
    {
        // The type must still be registered. Only a missing key falls back to default(TValue).
        return this.m_allKeyValueData[type].GetData<TKey, TValue>(key);
    }

    public bool Contains<TKey, TValue>(ValueType type, TKey key)
    {
        return this.m_allKeyValueData[type].Contains<TKey, TValue>(key);
    }
    #endregion extern 数据 end

    public override void Init()
    {

    }

	/// <summary>
	/// 新增大数值
	/// </summary>
	/// <param name="attrType">BigValueType.金币/钥匙</param>
	public void AddBigValue(BigValueType attrType, BigValue v)
	{
		// BigValueType must be Money or CatEarn, since the array has two slots.
		m_BigValue[(int)attrType] += v;
	}


	/// <summary>
	/// 花费/减少大数值
	/// </summary>
	public void ReduceBigValue(BigValueType attrType, BigValue v) 
	{
		m_BigValue[(int)attrType] -= v;
	}

	public BigValue Get(BigValueType attrType)
	{
		return m_BigValue[(int)attrType];
	}

	public void SetBigValue(BigValueType attrType, BigValue v)
	{
		m_BigValue[(int)attrType] = v;
	}

	public void AddValue(ValueType attrType, Value v)
    {
        m_allValues[(int)attrType] += v;
    }

    public void ReduceValue(ValueType attrType, Value v)
    {
        m_allValues[(int)attrType] -= v;
    }

    public void SetValue(ValueType attrType, Value v)
    {
        this.m_allValues[(int)attrType] = v;
    }

    public Value Get(ValueType attrType)
    {
        return m_allValues[(int)attrType];
    }

    #region Save&Load
    public void Save()
    {
        JsonItem itemIn = new JsonItem();
        itemIn.bigvalues.Add(new KeyValue { key = BigValueType.Money.ToString(), value = m_BigValue[(int)BigValueType.Money].m_innerValue.ToString() });
        itemIn.bigvalues.Add(new KeyValue { key = BigValueType.CatEarn.ToString(), value = m_BigValue[(int)BigValueType.CatEarn].m_innerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.Level.ToString(), value = this.m_allValues[(int)ValueType.Level].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.Diamond.ToString(), value = this.m_allValues[(int)ValueType.Diamond].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.GetPowerByADTimes.ToString(), value = this.m_allValues[(int)ValueType.GetPowerByADTimes].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.Power.ToString(), value = this.m_allValues[(int)ValueType.Power].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.ClawsEnhanceLV.ToString(), value = this.m_allValues[(int)ValueType.ClawsEnhanceLV].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.MachineChipsNum.ToString(), value = this.m_allValues[(int)ValueType.MachineChipsNum].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.CurMachineKey.ToString(), value = this.m_allValues[(int)ValueType.CurMachineKey].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.RewardEnergy.ToString(), value = this.m_allValues[(int)ValueType.RewardEnergy].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.FreeLottery.ToString(), value = this.m_allValues[(int)ValueType.FreeLottery].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.AdsLottery.ToString(), value = this.m_allValues[(int)ValueType.AdsLottery].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.ShopADTimes.ToString(), value = this.m_allValues[(int)ValueType.ShopADTimes].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.AdsGetRareDoll.ToString(), value = this.m_allValues[(int)ValueType.AdsGetRareDoll].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.AdsTryClaw.ToString(), value = this.m_allValues[(int)ValueType.AdsTryClaw].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.DoubleCatGoldMinutes.ToString(), value = this.m_allValues[(int)ValueType.DoubleCatGoldMinutes].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.Mission.ToString(), value = this.m_allValues[(int)ValueType.Mission].m_iInnerValue.ToString() });
        /*新手教程独有*/
        itemIn.values.Add(new KeyValue { key = ValueType.GuideFlag.ToString(), value = this.m_allValues[(int)ValueType.GuideFlag].m_iInnerValue.ToString() });
        /*抽卡机相关*/
        itemIn.values.Add(new KeyValue { key = ValueType.LastPieceNum.ToString(), value = this.m_allValues[(int)ValueType.LastPieceNum].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.LastRareDollNum.ToString(), value = this.m_allValues[(int)ValueType.LastRareDollNum].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.LastEggNum.ToString(), value = this.m_allValues[(int)ValueType.LastEggNum].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.HasEgg.ToString(), value = this.m_allValues[(int)ValueType.HasEgg].m_iInnerValue.ToString() });
        itemIn.values.Add(new KeyValue { key = ValueType.FirstEgg.ToString(), value = this.m_allValues[(int)ValueType.FirstEgg].m_iInnerValue.ToString() });

        // The list is sorted before it is read, so the saved slot order is the sorted order, and
        // Load maps each position back to slot i.
        Singleton<ItemsManager>.Instance.SortList();

        // Slot levels are joined by '_', and an empty slot is written as "0". Example: levels 3,
        // empty, 5 become "3_0_5".
        string str = string.Empty;
        List<ComposeItem> list = Singleton<ItemsManager>.Instance.GetAllItem();
        for (int i = 0; i < list.Count; i++)
        {
            ComposeItem item = list[i];
            if (item != null)
            {
                str += item.GetLevel();
            }
            else
            {
                str += "0";
            }

            if (i != list.Count - 1)
            {
                str += "_";
            }
        }
        itemIn.composeItems.Add(new KeyValue { key = ValueType.Items.ToString(), value = str });

        str = string.Empty;
        // An empty list saves as an empty string, which Load checks for before splitting.
        for (int i = 0; i < dollkeylist.Count; i++)
        {
            str += dollkeylist[i].ToString();
            if (i != dollkeylist.Count - 1)
            {
                str += "_";
            }
        }
        itemIn.dollkeys.Add(new KeyValue { key = ValueType.Keys.ToString(), value = str });

        str = string.Empty;
        // Array and key-value holders share the values list with the scalar values, each keyed by
        // its type name. FindKey returns the first match, so these names must not collide.
        foreach (var item in m_allArrayData)
        {
            itemIn.values.Add(new KeyValue { key = item.Key.ToString(), value = item.Value.Save() });
        }

        str = string.Empty;
        foreach (var item in m_allKeyValueData)
        {
            itemIn.values.Add(new KeyValue { key = item.Key.ToString(), value = item.Value.Save() });
        }
       
        itemIn.values.Add(new KeyValue { key = ValueType.AllMissionData.ToString(), value = Singleton<RalriDor.MissionManager>.Instance.SaveAllMission() });
        itemIn.catEarnLastGetTime = m_catEarnLastGetTime;
        itemIn.catEarnLastUpdateTime = m_catEarnLastUpdateTime;
        itemIn.powerLastUpdateTime = m_powerLastUpdateTime;
        itemIn.doubleCatEarnEndTime = m_doubleCatEarnEndTime;
        itemIn.dayCheckTime = m_dayCheckTime;
        itemIn.nextEggTime = m_nextEggTime;
        itemIn.nextLotteryTime = m_nextLotteryTime;

        JsoncfgManager.Write(itemIn);
    }


    public void Load()
    {
        JsonItem itemOut = JsoncfgManager.Read();
        if (itemOut != null)
        {
            string str = string.Empty;
            if (FindKey(itemOut.bigvalues, BigValueType.Money.ToString(), out str))
            {
                this.m_BigValue[(int)BigValueType.Money] = new BigValue(str);
            }
            else
            {
                // A save without Money gets the same 500 that NewPlayerInit gives.
                this.m_BigValue[(int)BigValueType.Money] = new BigValue(500);
            }
            if (FindKey(itemOut.bigvalues, BigValueType.CatEarn.ToString(), out str))
            {
                this.m_BigValue[(int)BigValueType.CatEarn] = new BigValue(str);
            }
            else
            {
                this.m_BigValue[(int)BigValueType.CatEarn] = new BigValue(0);
            }
            if (FindKey(itemOut.values, ValueType.Level.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.Level] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            if (FindKey(itemOut.values, ValueType.GetPowerByADTimes.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.GetPowerByADTimes] = new Value(CommonValues.s_iDailyAdsPowerTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.GetPowerByADTimes] = new Value(CommonValues.s_iDailyAdsPowerTimes);
            }
            if (FindKey(itemOut.values, ValueType.CurMachineKey.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.CurMachineKey] = new Value(1) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.CurMachineKey] = new Value(1);
            }
            if (FindKey(itemOut.values, ValueType.Diamond.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.Diamond] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.Diamond] = new Value(0);
            }
            if (FindKey(itemOut.values, ValueType.RewardEnergy.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.RewardEnergy] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.RewardEnergy] = new Value(0);
            }
            if (FindKey(itemOut.values, ValueType.MachineChipsNum.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.MachineChipsNum] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.MachineChipsNum] = new Value(0);
            }
            if (FindKey(itemOut.values, ValueType.Power.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.Power] = new Value(CommonValues.m_iPowerRecoverMax) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.Power] = new Value(CommonValues.m_iPowerRecoverMax);
            }
            if (FindKey(itemOut.values, ValueType.ClawsEnhanceLV.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.ClawsEnhanceLV] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            // ChipState holds one entry per chip ID up to the last chip of the last claw. Example:
            // if that last ID is 29, the array has 30 entries.
            int ClawsLengthInJson = Singleton<JsonConfigManager>.Instance.ClawsDic.Count;
            // With an empty ClawsDic the index below is -1, so it throws after the assert.
            HDebug.Assert(ClawsLengthInJson > 0, "EnhanceLV JSON ERROR");
            int chipLVLastID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[ClawsLengthInJson - 1] + 1;
            if (FindKey(itemOut.values, ValueType.ChipState.ToString(), out str))
            {
                this.m_allArrayData[ValueType.ChipState] = new IndexData<int, IntParser>(str);
                // If the config's chip count changed, the saved states are discarded and every
                // chip resets to NotClaim. They are not resized.
                if ((this.m_allArrayData[ValueType.ChipState].GetLength()) != chipLVLastID)/*对比新加爪子升级*/
                {
                    this.m_allArrayData[ValueType.ChipState] = new IndexData<int, IntParser>(chipLVLastID, (int)ClawEuipState.NotClaim);/*默认0*/
                }
            }
            else
            {
                this.m_allArrayData[ValueType.ChipState] = new IndexData<int, IntParser>(chipLVLastID,(int) ClawEuipState.NotClaim);
            }
            if (FindKey(itemOut.values, ValueType.FreeLottery.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.FreeLottery] = new Value(CommonValues.s_iDailyFreeLotteryTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.FreeLottery] = new Value(CommonValues.s_iDailyFreeLotteryTimes);
            }
            if (FindKey(itemOut.values, ValueType.AdsLottery.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.AdsLottery] = new Value(CommonValues.s_iDailyAdsLotteryTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.AdsLottery] = new Value(CommonValues.s_iDailyAdsLotteryTimes);
            }
            if (FindKey(itemOut.values, ValueType.ShopADTimes.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.ShopADTimes] = new Value(CommonValues.s_iDailyShopADTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.ShopADTimes] = new Value(CommonValues.s_iDailyShopADTimes);
            }
            if (FindKey(itemOut.values, ValueType.AdsGetRareDoll.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.AdsGetRareDoll] = new Value(CommonValues.s_iDailyAdsRareDollsTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.AdsGetRareDoll] = new Value(CommonValues.s_iDailyAdsRareDollsTimes);
            }
            if (FindKey(itemOut.values, ValueType.AdsTryClaw.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.AdsTryClaw] = new Value(CommonValues.s_iDailyAdsTryClawsTimes) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.AdsTryClaw] = new Value(CommonValues.s_iDailyAdsTryClawsTimes);
            }
            if (FindKey(itemOut.values, ValueType.DoubleCatGoldMinutes.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.DoubleCatGoldMinutes] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.DoubleCatGoldMinutes] = new Value(0);
            }
            if (FindKey(itemOut.values, ValueType.Mission.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.Mission] = new Value(1) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.Mission] = new Value(1);
            }
            if (FindKey(itemOut.values, ValueType.LastPieceNum.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.LastPieceNum] = new Value(CommonValues.s_iDailyPieceNum) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.LastPieceNum] = new Value(CommonValues.s_iDailyPieceNum);
            }
            if (FindKey(itemOut.values, ValueType.LastRareDollNum.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.LastRareDollNum] = new Value(CommonValues.s_iDailyRareDollNum) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.LastRareDollNum] = new Value(CommonValues.s_iDailyRareDollNum);
            }
            if (FindKey(itemOut.values, ValueType.LastEggNum.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.LastEggNum] = new Value(CommonValues.s_iDailyPieceNum) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.LastEggNum] = new Value(CommonValues.s_iDailyPieceNum);
            }
            if (FindKey(itemOut.values, ValueType.HasEgg.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.HasEgg] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.HasEgg] = new Value(0);
            }
            if (FindKey(itemOut.values, ValueType.FirstEgg.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.FirstEgg] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.FirstEgg] = new Value(0);
            }

            // The holder is created first so that Load and Set below have a target. Without saved
            // data, key 1 starts at level 1, and machine IDs from list position 1 onward start at
            // 0.
            this.m_allKeyValueData[ValueType.MachineLV] = new KeyValueData<int, int, IntParser, IntParser>();
            if (FindKey(itemOut.values, ValueType.MachineLV.ToString(), out str))
            {
                this.m_allKeyValueData[ValueType.MachineLV].Load(str);
            }
            else
            {
                this.Set<int, int>(ValueType.MachineLV, 1, 1);
                for (int i = Singleton<JsonConfigManager>.Instance.GetTotalMachineNum(), j = 1; j < i; ++j)
                {
                    this.Set<int, int>(ValueType.MachineLV, Singleton<JsonConfigManager>.Instance.m_machineIDList[j], 0);
                }
            }

            this.m_allKeyValueData[ValueType.DollsSkin] = new KeyValueData<int, int, IntParser, IntParser>();
            if (FindKey(itemOut.values, ValueType.DollsSkin.ToString(), out str))
            {
                this.m_allKeyValueData[ValueType.DollsSkin].Load(str);
            }
            else
            {
                // The default skin 0 is keyed by the dollNum of each entry's first item. Entries
                // with empty lists are skipped.
                foreach (var item in Singleton<JsonConfigManager>.Instance.DollsDic)
                {
                    if (item.Value.Count > 0)
                    {
                        int doll = item.Value[0].dollNum;
                        this.Set<int, int>(ValueType.DollsSkin, doll, 0);
                    }
                }
            }

            /*读取每分钟收益数据*/
            this.m_catEarnLastGetTime = itemOut.catEarnLastGetTime;
            this.m_catEarnLastUpdateTime = itemOut.catEarnLastUpdateTime;
            this.m_powerLastUpdateTime = itemOut.powerLastUpdateTime;
            // default(DateTime) means the field was absent from the file, so the time falls back
            // to now. The three times above are copied without this check.
            if (itemOut.doubleCatEarnEndTime != default(DateTime))/*如果有保存文件*/
            {
                this.m_doubleCatEarnEndTime = itemOut.doubleCatEarnEndTime;
            }
            else
            {
                m_doubleCatEarnEndTime = CommonMethod.GetNow();
            }
            if (itemOut.dayCheckTime != default(DateTime))/*如果有保存文件*/
            {
                this.m_dayCheckTime = itemOut.dayCheckTime;
            }
            else
            {
                m_dayCheckTime = CommonMethod.GetNow();
            }
            if (itemOut.nextEggTime != default(DateTime))
            {
                this.m_nextEggTime = itemOut.nextEggTime;
            }
            else
            {
                m_nextEggTime = CommonMethod.GetNow();
            }
            if (itemOut.nextLotteryTime != default(DateTime))
            {
                this.m_nextLotteryTime = itemOut.nextLotteryTime;
            }
            else
            {
                m_nextLotteryTime = CommonMethod.GetNow();
            }

            if (FindKey(itemOut.dollkeys, ValueType.Keys.ToString(), out str))
            {
                // Splitting an empty string yields a single "" that int.Parse would reject.
                if (str != string.Empty)
                {
                    string[] keys = str.Split('_');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        int key = int.Parse(keys[i]);
                        dollkeylist.Add(key);
                    }
                }              
            }
			//任务信息读取必须放在动态解锁前，因为会影响动态解锁开关
			if (FindKey(itemOut.values, ValueType.AllMissionData.ToString(), out str))
            {
                Singleton<RalriDor.MissionManager>.Instance.GetAllMission(str);
            }
            /*新手教程独有*/
            if (FindKey(itemOut.values, ValueType.GuideFlag.ToString(), out str))
            {
                this.m_allValues[(int)ValueType.GuideFlag] = new Value(0) { m_iInnerValue = long.Parse(str) };
            }
            else
            {
                this.m_allValues[(int)ValueType.GuideFlag] = new Value(0);
                NewPlayerInit();
            }
            if (FindKey(itemOut.composeItems, ValueType.Items.ToString(), out str))
            {
                // While the basic guide is in progress and unfinished, the saved slots are ignored
                // and five level-1 items fill slots 0–4.
                if (Singleton<RalriDor.PlayerGuide>.Instance.CheckProgress(RalriDor.GuideType.BasicGuide) && !Singleton<RalriDor.PlayerGuide>.Instance.CheckGuideFinish(RalriDor.GuideType.BasicGuide))
                {
                    items.Add(new ItemData(0, 1));
                    items.Add(new ItemData(1, 1));
                    items.Add(new ItemData(2, 1));
                    items.Add(new ItemData(3, 1));
                    items.Add(new ItemData(4, 1));
                }
                else
                {
                    // Each position becomes the slot index. "0" yields an ItemData with level 0,
                    // matching how Save writes empty slots.
                    string[] lvs = str.Split('_');
                    for (int i = 0; i < lvs.Length; i++)
                    {
                        int lv = int.Parse(lvs[i]);
                        items.Add(new ItemData(i, lv));
                    }
                }
            }
        }
        else
        {
            NewPlayerInit();
        }

    }
    /// <summary>
    /// This fills in machines and dolls that the config has but the save lacks, each at 0. Existing
    /// entries are left untouched. Dolls here are keyed by DollsDic key.
    /// </summary>
    public void Adapt()
    {
        int machinesInJson = Singleton<JsonConfigManager>.Instance.m_machineIDList.Count;
        for (int i = machinesInJson - 1; i >= 0; i--)
        {
            if (!this.Contains<int, int>(ValueType.MachineLV, Singleton<JsonConfigManager>.Instance.m_machineIDList[i]))
            {
                this.Set<int, int>(ValueType.MachineLV, Singleton<JsonConfigManager>.Instance.m_machineIDList[i], 0);
            }
        }

        foreach (var item in Singleton<JsonConfigManager>.Instance.DollsDic)
        {
            int doll = item.Key;
            if (!this.Contains<int, int>(ValueType.DollsSkin, doll))
            {
                this.Set<int, int>(ValueType.DollsSkin, doll, 0);
            }
        }

    }
    /// <summary>
    /// Defaults for a first run. This also runs when the file is missing or fails to parse, and the
    /// next Save overwrites that file.
    /// </summary>
    private void NewPlayerInit()
    {
        /*初始化玩家数据*/
        this.m_BigValue[(int)BigValueType.Money] = new BigValue(500);//金币：默认500
        this.m_BigValue[(int)BigValueType.CatEarn] = new BigValue(0);

        this.m_allValues[(int)ValueType.Level] = new Value(1);//关卡：默认1
        this.m_allValues[(int)ValueType.Diamond] = new Value(0);//钻石：默认0
        this.m_allValues[(int)ValueType.GetPowerByADTimes] = new Value(CommonValues.s_iDailyAdsPowerTimes);//看广告获取能量次数：默认最大
        this.m_allValues[(int)ValueType.Power] = new Value(CommonValues.m_iPowerRecoverMax);//能量值：默认最大
        this.m_allValues[(int)ValueType.DoubleCatGoldMinutes] = new Value(0);//双倍收益分钟数：默认0分钟
        this.m_allValues[(int)ValueType.ClawsEnhanceLV] = new Value(0);//爪子等级：默认0级
        this.m_allValues[(int)ValueType.MachineChipsNum] = new Value(0);//机器芯片数量：0片
        this.m_allValues[(int)ValueType.RewardEnergy] = new Value(0);//奖励能量，0个
        this.m_allValues[(int)ValueType.CurMachineKey] = new Value(1);//当前机器
        //抽卡次数初始化
        this.m_allValues[(int)ValueType.FreeLottery] = new Value(CommonValues.s_iDailyFreeLotteryTimes);
        this.m_allValues[(int)ValueType.AdsLottery] = new Value(CommonValues.s_iDailyAdsLotteryTimes);
        this.m_allValues[(int)ValueType.ShopADTimes] = new Value(CommonValues.s_iDailyShopADTimes);
        this.m_allValues[(int)ValueType.AdsGetRareDoll] = new Value(CommonValues.s_iDailyAdsRareDollsTimes);
        this.m_allValues[(int)ValueType.AdsTryClaw] = new Value(CommonValues.s_iDailyAdsTryClawsTimes);
        //任务初始化
        this.m_allValues[(int)ValueType.Mission] = new Value(1);//默认是Mission1
        //扭蛋发育相关
        this.m_allValues[(int)ValueType.LastPieceNum] = new Value(CommonValues.s_iDailyPieceNum);
        this.m_allValues[(int)ValueType.LastRareDollNum] = new Value(CommonValues.s_iDailyRareDollNum);
        this.m_allValues[(int)ValueType.LastEggNum] = new Value(CommonValues.s_iDailyPieceNum);
        this.m_allValues[(int)ValueType.HasEgg] = new Value(0);
        this.m_allValues[(int)ValueType.FirstEgg] = new Value(0);


        DateTime now = RalriDor.VerifyManager.Instance.GetNowTime();
        // Subtracting the seconds field aligns the minute-based timers to a minute boundary, with
        // milliseconds kept. Example: 12:34:56.789 becomes 12:34:00.789.
        int b_Second = 0 - now.Second;
        this.m_catEarnLastGetTime = now.AddSeconds(b_Second);
        this.m_catEarnLastUpdateTime = this.m_catEarnLastGetTime;
        this.m_powerLastUpdateTime = this.m_catEarnLastGetTime;
        // The double-earn end time equals now, so no double earnings are active.
        this.m_doubleCatEarnEndTime = now;
        m_dayCheckTime = CommonMethod.GetNow();

        int ClawsLengthInJson = Singleton<JsonConfigManager>.Instance.ClawsDic.Count;
        HDebug.Assert(ClawsLengthInJson > 0, "EnhanceLV JSON ERROR");
        // Same length rule as in Load: the last claw's last chip ID plus one.
        int chipLVLastID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[ClawsLengthInJson - 1] + 1;
        this.m_allArrayData[ValueType.ChipState] = new IndexData<int, IntParser>(chipLVLastID,(int)ClawEuipState.NotClaim);

        /*初始化各个键值对类型*/
        this.m_allKeyValueData[ValueType.MachineLV] = new KeyValueData<int, int, IntParser, IntParser>();
        this.Set<int, int>(ValueType.MachineLV, 1, 1);
        for (int i = Singleton<JsonConfigManager>.Instance.GetTotalMachineNum(), j = 1; j < i; ++j)
        {
            this.Set<int, int>(ValueType.MachineLV, Singleton<JsonConfigManager>.Instance.m_machineIDList[j], 0);
        }
        this.m_allKeyValueData[ValueType.DollsSkin] = new KeyValueData<int, int, IntParser, IntParser>();

        foreach (var item in Singleton<JsonConfigManager>.Instance.DollsDic)
        {
            if (item.Value.Count > 0)
            {
                int doll = item.Value[0].dollNum;
                this.Set<int, int>(ValueType.DollsSkin, doll, 0);
            }
        }
        items.Add(new ItemData(0, 1));
        items.Add(new ItemData(1, 1));
        items.Add(new ItemData(2, 1));
        items.Add(new ItemData(3, 1));
        items.Add(new ItemData(4, 1));
    }

    #endregion
    /// <summary>
    /// A doll counts as locked exactly when its key is absent from dollkeylist.
    /// </summary>
    public bool isDolllocked(int key)
    {
        return (!(dollkeylist.Contains(key)));
    }



    #region Doll（碰撞盒看key；皮肤看num）       
    /// <summary>
    /// 获得对应娃娃的皮肤编号
    /// </summary>
    public int GetDollsSkin(int dollsNum)
    {
        // Returns 0 for a doll with no stored skin.
        int skin = this.Get<int, int>(ValueType.DollsSkin, dollsNum);
        return skin;
    }
    /// <summary>
    /// 获取对应皮肤的碰撞盒编号(之前竞无法通过其他方法获得)
    /// </summary>
    public int GetDollsSkinKey(int dollsNum)
    {
        int skin = this.Get<int, int>(ValueType.DollsSkin, dollsNum);
        return (Singleton<JsonConfigManager>.Instance.GetKeyFromID(dollsNum, skin));
    }
    /// <summary>
    /// 设置对应偶的皮肤编号
    /// </summary>
    public void SetDollSkin(int dollsNum, int skin)
    {
        this.Set<int, int>(ValueType.DollsSkin, dollsNum, skin);
        // The collection panel is refreshed only if it exists, so the new skin shows right away.
        DaldeTro.CollectionPanel panel = Singleton<DaldeTro.UIControlManager>.Instance.GetPanel<DaldeTro.CollectionPanel>(DaldeTro.PanelType.Collection);
        if (panel != null)
        {
            panel.RefreshAll();
        }
    }
    #endregion

    /*娃娃机获取金币速度（分钟）*/
    public BigValue GetEarnPerMinute()
    {
        int a = 0;
        // DollsDic keys are assumed to run from 1 to Count without gaps. A missing key throws
        // KeyNotFoundException.
        for (int i = 1, count = Singleton<JsonConfigManager>.Instance.DollsDic.Keys.Count; i <= count; i++)
        {
            List<DollItem> param = Singleton<JsonConfigManager>.Instance.DollsDic[i];
            for (int k = param.Count, j = 0; j < k; j++)
            {
                // List.Contains is a linear scan, so the cost grows with dolls times unlocked
                // keys.
                if (dollkeylist.Contains(param[j].Key))
                {
                    a += param[j].earn;
                }
            }
        }
        return (BigValue)a;
    }

    #region 发育计数相关
    public int GetNewRewardEnergy()
    {
        int enegy = (int)this.Get(ValueType.RewardEnergy);
        return enegy;
    }
	/// <summary>
	/// 保底发育图鉴（益智玩法）
	/// </summary>
    public void AddRewardNum()
	{
		int a = (int)this.Get(ValueType.RewardEnergy);
		++a;
		// The counter stops at interval + 1. Example: with an interval of 10 it rises 1..11 and
		// then stays at 11 until ResetRewardEnergy.
		if (a >CommonValues.s_iCriticalSettleInterval)//保底设计
        {
            a = CommonValues.s_iCriticalSettleInterval + 1;
        }
        this.SetValue(ValueType.RewardEnergy, (Value)a);
	}

	/// <summary>
	/// 重置能量数为0
	/// </summary>
	public void ResetRewardEnergy()
	{
		this.SetValue(ValueType.RewardEnergy, (Value)0);
	}
    /// <summary>
    /// 获取钻石数量
    /// </summary>
    public int GetDiamondNum()
    {
        return (int)this.Get(ValueType.Diamond);
    }

    public void AddDiamond(int value)
    {
        this.AddValue(ValueType.Diamond, (Value)value);
    }

    /// <summary>
    /// 扣除钻石InDemand 显式调用
    /// </summary>
    /// <param name="value">扣除的钻石数量</param>
    public void ReduceDiamond(int value)
    {
        this.ReduceValue(ValueType.Diamond, (Value)value);
    }
    #endregion


    #region 调试添加函数
    public void DeleteAll()
    {
        Debug.LogError("Delete");
        JsoncfgManager.DeleteAll();
    }
    #endregion

    /// <summary>
    /// Returns the first entry with a matching key. When nothing matches, value is an empty string
    /// and the result is false.
    /// </summary>
    private bool FindKey(List<KeyValue> keys, string key, out string value)
    {
        value = string.Empty;
        for (int i = 0; i < keys.Count; ++i)
        {
            if (keys[i].key == key)
            {
                value = keys[i].value;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 存储一段数据，例如金币数量，钻石数量
    /// </summary>
	private class IndexData<T, P> : IIndexDataHolder, IIndexDataReader<T>, IDataHandler
		where P : IDataParser<T>, new()
	{
		private T[] m_allData;
		private IDataParser<T> m_parser = new P();

		public IndexData(int length)
		{
			m_allData = new T[length];
		}
		public IndexData(int length, T defaultValue)
		{
			m_allData = new T[length];
			for (int i = 0; i < length; ++i)
				m_allData[i] = defaultValue;
		}
		public IndexData(string str)
		{
			m_parser = new P();
			((IDataHandler)this).Load(str);
		}

		T IIndexDataReader<T>.GetData(int index)
		{
			return m_allData[index];
		}

		T1[] IIndexDataHolder.GetData<T1>()
		{
			// The cast succeeds only when T1 matches the stored element type. Otherwise the result
			// is null after the assert.
			T1[] data = m_allData as T1[];
			HDebug.Assert(data != null, " data type error !");
			if (data != null)
				return data;

			return null;
		}

		int IIndexDataHolder.GetLength()
		{
			HDebug.Assert(m_allData != null, "data Not Found");

			return m_allData.Length;
		}

		void IDataHandler.Load(string str)
		{
			// The array is replaced with one entry per '_'-separated part. An empty string gives
			// one part "", which IntParser cannot parse.
			string[] strArray = str.Split('_');
			m_allData = new T[strArray.Length];
			for (int i = 0; i < strArray.Length; ++i)
			{
				m_allData[i] = m_parser.Parse(strArray[i]);
			}
		}

		string IDataHandler.Save()
		{
			// The inverse of Load: [0,2,1] becomes "0_2_1", with no trailing '_'.
			string str = string.Empty;
			for (int i = 0; i < m_allData.Length; ++i)
			{
				str += m_allData[i].ToString();
				if (i != m_allData.Length - 1)
					str += "_";
			}

			return str;
		}
	}


    /// <summary>
    /// 存储键值对数据类型，例如勺子等级数据
    /// </summary>
    private class KeyValueData<TKey, TValue, TKeyParser, TValueParser> : IKeyDataHolder, IKeyDataReader<TKey, TValue>, IDataHandler
        where TKeyParser : IDataParser<TKey>, new()
        where TValueParser : IDataParser<TValue>, new()
    {
        private Dictionary<TKey, TValue> m_allData = new Dictionary<TKey, TValue>();

        private IDataParser<TKey> m_keyParser = new TKeyParser();
        private IDataParser<TValue> m_valueParser = new TValueParser();

        #region IKeyDataHolder
        Dictionary<TKey1, TValue1> IKeyDataHolder.GetData<TKey1, TValue1>()
        {
            Dictionary<TKey1, TValue1> data = m_allData as Dictionary<TKey1, TValue1>;

            HDebug.Assert(data != null, " data type error !");
            if (data != null)
                return data;

            return null;
        }

        bool IKeyDataHolder.Contains<TKey1, TValue1>(TKey1 key)
        {
            Dictionary<TKey1, TValue1> data = m_allData as Dictionary<TKey1, TValue1>;

            HDebug.Assert(data != null, " data type error !");
            if (data != null)
                return data.ContainsKey(key);

            return false;
        }

        #endregion IKeyDataHolder

        #region IKeyDataReader

        public TValue GetData(TKey key)
        {
            TValue item = default(TValue);
            m_allData.TryGetValue(key, out item);
            return item;
        }

        /// <summary>
        /// The reader cast succeeds only when TKey1 and TValue1 exactly match this holder's types.
        /// Otherwise the result is default.
        /// </summary>
        TValue1 IKeyDataHolder.GetData<TKey1, TValue1>(TKey1 key)
        {
            IKeyDataReader<TKey1, TValue1> reader = this as IKeyDataReader<TKey1, TValue1>;
            HDebug.Assert(reader != null, " data type error !");
            if (reader != null)
                return reader.GetData(key);

            return default(TValue1);
        }

        #endregion IKeyDataReader

        #region IDataHandler

        void IDataHandler.Load(string str)
        {
            // Entries are "key value" pairs joined by '_'. Example: "1 3_2 0" gives {1:3, 2:0}.
            // Parsed entries are merged into the existing dictionary, so a later duplicate key
            // wins. An entry without a space throws on kvArray[1].
            string[] strArray = str.Split('_');
            for (int i = 0; i < strArray.Length; ++i)
            {
                string[] kvArray = strArray[i].Split(' ');
                m_allData[m_keyParser.Parse(kvArray[0])] = m_valueParser.Parse(kvArray[1]);
            }
        }

        /// <summary>
        /// Dictionary order is not guaranteed, so the pair order in the file can vary. Load does
        /// not depend on it.
        /// </summary>
        string IDataHandler.Save()
        {
            string str = string.Empty;
            var e = m_allData.GetEnumerator();
            int count = m_allData.Count;

            // The count runs down so that the '_' separator is left off after the last pair.
            while (e.MoveNext())
            {
                --count;
                str += e.Current.Key; //key
                str += " ";
                str += e.Current.Value; //value
                if (count != 0)
                    str += "_";
            }

            return str;
        }

        #endregion IDataHandler
    }

    /// <summary>
    /// LitJson maps these public fields by name. Renaming one changes the file key, and older saves
    /// then load it as default.
    /// </summary>
    private class JsonItem
    {
        public DateTime catEarnLastUpdateTime, catEarnLastGetTime, powerLastUpdateTime, doubleCatEarnEndTime, dayCheckTime, nextEggTime, nextLotteryTime;
        public List<DataManager.KeyValue> bigvalues = new List<KeyValue>();
        public List<KeyValue> values = new List<KeyValue>();
        public List<KeyValue> composeItems = new List<KeyValue>();
        public List<DataManager.KeyValue> dollkeys = new List<KeyValue>();
    }

    /// <summary>
    /// Both parts are strings, so ints, big values and encoded lists all go through text.
    /// </summary>
    private class KeyValue
    {
        public string key = string.Empty;
        public string value = string.Empty;
    }

    private static class JsoncfgManager
    {
        public readonly static string JSON_PATH = Application.persistentDataPath + "/config";
        public readonly static string NAME = "/user.json";

        /// <summary>
        /// After DeleteAll this stays false, so a Save that runs while quitting cannot write the
        /// file again.
        /// </summary>
        public static bool m_bCanSave = true;

        /*用于保存用户数据*/
        public static void Write(JsonItem item)
        {
            if (!m_bCanSave)
            {
                return;
            }
            if (!Directory.Exists(JSON_PATH))
            {
                Directory.CreateDirectory(JSON_PATH);
            }
            if (!File.Exists(JSON_PATH + NAME))
            {

                FileStream fs = File.Create(JSON_PATH + NAME, 1024);

                fs.Close();
                fs.Dispose();
            }

            // append is false, so the whole file is rewritten on every save.
            var sw = new StreamWriter(JSON_PATH + NAME, false);
            sw.Write(JsonMapper.ToJson(item));
            sw.Close();
            sw.Dispose();
        }

        /*单次读取用户数据*/
        public static JsonItem Read()
        {
            // A null return sends Load to NewPlayerInit.
            if (!Directory.Exists(JSON_PATH))
            {
                Directory.CreateDirectory(JSON_PATH);
                return null;
            }
            if (!File.Exists(JSON_PATH + NAME))
            {
                return null;
            }
            var sr = new StreamReader(JSON_PATH + NAME);
            JsonItem item = null;
            try
            {
                // A parse failure is logged and Read returns null. A corrupt file is then treated
                // like a missing one.
                item = JsonMapper.ToObject<JsonItem>(new JsonReader(sr));
            }
            catch (Exception e)
            {
                HDebug.LogError("Read " + NAME + " failed: " + e.Message);
            }
            sr.Close();
            sr.Dispose();
            return item;
        }
        #region 调试添加

        public static void DeleteAll()
        {
            m_bCanSave = false;
            HDebug.Log("Delete");
            if (File.Exists(JSON_PATH + NAME))
            {
                File.Delete(JSON_PATH + NAME);
            }
            Application.Quit();
        }
        #endregion
    }

    /// <summary>
    /// 接口
    /// </summary>
    private interface IDataParser<T>
    {
        T Parse(string str);
    }

    private class IntParser : IDataParser<int>
    {
        int IDataParser<int>.Parse(string str)
        {
            return int.Parse(str);
        }
    }

    private class FloatParser : IDataParser<float>
    {
        float IDataParser<float>.Parse(string str)
        {
            return float.Parse(str);
        }
    }

    private class EnumParser<T> : IDataParser<T>
        where T : struct
    {
        T IDataParser<T>.Parse(string str)
        {
            // Enum.Parse is case-sensitive here. It accepts member names or numeric strings, and
            // throws ArgumentException otherwise.
            return (T)System.Enum.Parse(typeof(T), str);
        }
    }
}
