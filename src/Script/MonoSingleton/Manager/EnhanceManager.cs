/*
 * Tracks claw-upgrade chips, whose locked or unlocked state DataManager stores by chip ID, with
 * m_clawsChipLVLastID giving the last chip ID of each level. Init finds the current chip level
 * from the first locked chip, fills a drop list with that level's locked chips and builds the
 * skill table from the stored enhance level. GetChip unlocks a random chip from the list and moves
 * to the next level when the list empties. Enhance stores a new level and passes it on to items
 * and dolls. CheckEnough caches whether the next level's chips are all unlocked, and GetChip and
 * Enhance mark that cache stale.
 */
#define ASSERT

using System.Collections.Generic;
using DaldeTro;
using UnityEngine;

public class EnhanceManager : Singleton<EnhanceManager>
{
	private int m_iTotalChipNum;
	private int m_iChipLV;
	private int m_iMaxClawLV;

	/// <summary>
	/// Holds the locked chip IDs of the current chip level; GetChip draws from it and
	/// RefreshDropList rebuilds it.
	/// </summary>
	private List<int> m_chipDropList = new List<int>();

	private bool m_bChipEnough = false;
	/// <summary>
	/// When true, the next CheckEnough call recomputes m_bChipEnough before returning it.
	/// </summary>
	private bool m_bNeedCheck = true;

	private Dictionary<EnhanceSkillType, int> skilldic = new Dictionary<EnhanceSkillType, int>();


	public EnhanceManager()
	{


	}

	public override void Init()
	{
		base.Init ();
		m_iMaxClawLV = Singleton<JsonConfigManager>.Instance.ClawsDic.Count;

		//最后一级需要的芯片数
		m_iTotalChipNum = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID [m_iMaxClawLV-1]+1;

		//当前碎片等级，取第一个未解锁芯片所在的等级
		for (int i = 0; i < m_iTotalChipNum; i++) {
			// GetChipLV maps a chip ID to level i when m_clawsChipLVLastID[i-1] < ID <=
			// m_clawsChipLVLastID[i]. For example, with last IDs 2, 5 and 9, chip 4 gives level 1.
			// If no chip is locked, m_iChipLV keeps its previous value.
			if (GetChipState (i) == ChipState.Locked) 
			{
				m_iChipLV = GetChipLV (i);
				break;
			}
		}

		m_bChipEnough = false;
		m_bNeedCheck = true;
		//如果为0级，则变为满芯片
		if (m_iChipLV == 0) {
			// Once the level is set to the maximum, GetLackOfChipNum returns 0 and the drop list
			// stays empty.
			m_iChipLV = m_iMaxClawLV;
		}

		RefreshDropList ();
		RefreshDic ((int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV));
	}

	//处理数据时使用
	public void RefreshDic(int level)
	{
		// Levels 0 through level are applied in order, so a skill type that appears at several
		// levels ends up with the value from the highest of them.
		skilldic.Clear ();
		for (int i = 0; i <= level; i++) {
			ClawsEnhanceItem item = Singleton<JsonConfigManager>.Instance.ClawsDic [i];
			skilldic [(EnhanceSkillType)item.skill] = item.skillValue;
		}
	}

	public int GetEnhanceSkill(EnhanceSkillType type)
	{
		if (skilldic.ContainsKey (type)) {
			return skilldic [type];
		}
		// A skill that no applied level grants counts as 0.
		return 0;
	}


	private int GetChipLV(int chipID)
	{
		int level = 0;
		for (int i = 1; i < m_iMaxClawLV; i++) {
			if (Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[i-1] < chipID && chipID <= Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[i]) {
				level = i;
				break;
			}
		}
		return level;
	}

	//抓到多少个碎片后可以升级
	public int GetLackOfChipNum()
	{
		if (m_iChipLV >= m_iMaxClawLV) {
			return 0;
		}

		// Needs m_iChipLV to be at least 1, because index m_iChipLV - 1 is read. For example, with
		// last IDs 2, 5 and 9 at level 1, it counts the locked chips among IDs 3 to 5 and then
		// adds the chipNum of each later level below m_iMaxClawLV.
		int firstID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iChipLV - 1]+1; //碎片ID从0开始
		int endID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iChipLV];
		int lackofNum = 0;
		for (int i = firstID; i <= endID; i++) {
			if (GetChipState (i) == ChipState.Locked) {
				lackofNum++;
			}
		}

		for (int i = m_iChipLV + 1; i < m_iMaxClawLV; i++) {
			lackofNum += Singleton<JsonConfigManager>.Instance.ClawsDic [i].chipNum;
		}

		return lackofNum;

	}

	//获得碎片
	public void GetChip()
	{
		HDebug.Assert (m_chipDropList.Count != 0, "DropList Empty", true);
		//如果在新手引导中，提供碎片达到第一次升级
		if (Singleton<RalriDor.PlayerGuide>.Instance.CheckProgress (RalriDor.GuideType.UpgradeClawGuide)
			&& !Singleton<RalriDor.PlayerGuide>.Instance.CheckGuideFinish (RalriDor.GuideType.UpgradeClawGuide)) 
		{
			// During the upgrade guide, chip 0 is unlocked directly instead of drawing from the
			// list, and the list is rebuilt afterwards.
			Singleton<DataManager>.Instance.Set<int>(ValueType.ChipState, 0, (int)ChipState.Unlock);
			Singleton<TipsManager>.Instance.SetPopUpTips (MainPanel.PopUpTipsType.GetClawChip, true);
			RefreshDropList ();
			m_bNeedCheck = true;
			return;
		}

		int roll = Random.Range (0, m_chipDropList.Count);

		Singleton<DataManager>.Instance.Set<int>(ValueType.ChipState, m_chipDropList[roll], (int)ChipState.Unlock);
		Singleton<TipsManager>.Instance.SetPopUpTips (MainPanel.PopUpTipsType.GetClawChip, true);

		// Removing the drawn entry stops the same chip from being granted twice. Once the level's
		// list is empty, the level advances and the next range is loaded.
		m_chipDropList.RemoveAt (roll);

		if (m_chipDropList.Count == 0 && m_iChipLV < m_iMaxClawLV) {
			m_iChipLV++;
			RefreshDropList ();
		}

		m_bNeedCheck = true;
	}

	//芯片的解锁状态是按芯片ID进行存储的
	private void SetChipState(int index, ChipState state)
	{
		Singleton<DataManager>.Instance.Set<int> (ValueType.ChipState, index, (int)state);
	}

	public ChipState GetChipState(int index)
	{
		return (ChipState)(Singleton<DataManager>.Instance.Get<int>(ValueType.ChipState, index));
	}

	//解锁芯片
	public void UnlockChip(int id)
	{
		SetChipState (id, ChipState.Unlock);
	}

	//升级
	public void Enhance(int level)
	{
		Singleton<DataManager>.Instance.SetValue(ValueType.ClawsEnhanceLV, level);
		Singleton<ReportManager>.Instance.Report(ReportType.ClawEnhanceLevel, new Level(level));

		ClawLevelChanged ();

		// m_iMaxClawLV - 1 is the last ClawsDic index, so this runs when the top level is reached.
		if (level == m_iMaxClawLV - 1) 
		{
			MainPanel mp = Singleton<UIControlManager>.Instance.GetPanel<MainPanel> (PanelType.Main, true);
			if (mp != null) {
				mp.RefreshAdsClawTips ();
			}
		}

		m_bNeedCheck = true;
	}

	//刷新芯片掉落列表
	private void RefreshDropList()
	{
		m_chipDropList.Clear ();
		if (GetLackOfChipNum () > 0) 
		{
			int firstID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iChipLV - 1]+1; //碎片ID从0开始
			int endID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iChipLV];
			for (int i = firstID; i <= endID; i++) {
				// Only chips that are still locked are added, so a range whose chips are all
				// unlocked yields an empty list.
				if (Singleton<DataManager>.Instance.Get<int>(ValueType.ChipState, i) == (int)ChipState.Locked) {
					m_chipDropList.Add (i);
				}
			}
		}
	}

	public bool IsTryClawAdsActive()
	{
		// Returns true only when all four conditions hold, one of which is that the enhance level
		// is below the top level.
		if (MonoSingleton<DollManager>.Instance.AdsClawLevel == 0
			&& Singleton<DataManager> .Instance.Get(ValueType.ClawsEnhanceLV) < m_iMaxClawLV - 1
			&& MonoSingleton<GameFrameWork>.Instance.CheckAdsClawProgress()
			&& !MonoSingleton<GameFrameWork>.Instance.IsPlaying())
		{
			return true;
		}
		return false;
	}

	//装备爪子状态变化时调用
	public void ClawLevelChanged()
	{
		//增强爪子等级
		int maxlevel = CommonMethod.GetMaxLevelClaw();
		RefreshDic (maxlevel);

		//道具等级
		Singleton<ItemsManager>.Instance.ChangeItemHands (maxlevel);
		//玩偶等级
		MonoSingleton<DollManager>.Instance.ChangeAllHands (maxlevel);
	}


	//判断芯片是否够强化一级
	public bool CheckEnough()
	{
		if (m_bNeedCheck) {
			CheckEnhance ();
			m_bNeedCheck = false;
		}

		return m_bChipEnough;
	}

	private void CheckEnhance()
	{
		int level = (int)Singleton<DataManager>.Instance.Get (ValueType.ClawsEnhanceLV);
		int maxlevel = Singleton<JsonConfigManager> .Instance.ClawsDic.Count -1;
		if (level == maxlevel) {
			m_bChipEnough = false;
		} else {
			
			// The chips needed for level L+1 run from m_clawsChipLVLastID[L]+1 through
			// m_clawsChipLVLastID[L+1]. Any locked chip in that range makes the check fail, and at
			// the top level the check always fails.
			int firstID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[level]+1; //碎片ID从0开始
			int endID = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[level + 1];

			m_bChipEnough = true;
			for (int i = firstID; i <= endID; i++) {
				ChipState state = Singleton<EnhanceManager>.Instance.GetChipState(i);
				if (state == ChipState.Locked)
				{
					m_bChipEnough = false;
					break;
				}
			}
		}
	}
}
