/*
 * Loads six JSON text assets from Resources with LitJson into the plain data classes below and
 * indexes them in dictionaries by doll number, claw enhance level, machine Key, machine ID and
 * hand level. Initialize must run before any lookup. Within it, initMachineItemList must come
 * after initMachineConfig because it copies MachineDic. Dolls are grouped by dollNum, and the
 * variants in a group differ by rateID. Direct dictionary lookups throw on an unknown id. Scans
 * over MachineDic assert and return -1 instead.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Field names must match the JSON keys, because LitJson maps public fields by name.
/// </summary>
public class DollItem{
	public int Key;
	public int dollNum;
	public int rateID;
	public string prefab;
	public int earn;
	public string icon;
}

public class DollsConfig
{
	public DollItem[] dolllist;
}

public class ClawsEnhanceItem{
	public int Key;
	public int enhanceLV;
	public int chipNum;
	public double grabInterval;
	public double grabSpeed;
	public double moveSpeed;
	public string clawName;
	public int skill;
	public int skillValue;
	public string description;
	public string handBaseIcon;
	public string arm;
	public string hand;
}

public class ClawsEnhanceConfig
{
	public ClawsEnhanceItem[] clawsEnhanceList;
}

public class MachineItem
{
	public int Key;
	public int MachineID;
	public int Level;
	public int NeedDollsNum;
	public int NeedNum;
	public int[] DollList;
	public int HandNum;
	public int GoldRate;
	public string MachineName;
}

public class MachineConfig
{
	public MachineItem[] machinelist;
}

public class MachineSkinItem
{
    public int MachineID;
    public int Skin;

    public string BGColor;
    public string FishColor;
}

public class MachineSkinConfig
{
    public MachineSkinItem[] machineskinlist;
}


public class HandItem
{
	public int Level;
	public string BaseIcon;
	public string Features;
	public string HeadBehind;
	public string HeadFront;
}

public class HandConfig
{
	public HandItem[] handlist;
}

public class DollsNameItem
{
	public int dollNum;
	public string dollName;
}

public class DollsNameConfig
{
    public DollsNameItem[] dollsNamelist;
}

public class JsonConfigManager : Singleton<JsonConfigManager> {
	private static readonly string DOLL_CFG = "JsonConfig/dolls";
	private static readonly string DOLLNAME_CFG = "JsonConfig/dollsName";
	private static readonly string CALWSENHANCE_CFG = "JsonConfig/ClawsEnhance";
	private static readonly string MACHINE_CFG = "JsonConfig/machine";
    private static readonly string MACHINESKIN_CFG = "JsonConfig/machineSkin";
    private static readonly string HAND_CFG = "JsonConfig/Hand";

    /// <summary>
    /// Each dollNum maps to all its variants in file order, and rateID picks among them.
    /// </summary>
    public Dictionary<int, List<DollItem>> DollsDic = new Dictionary<int, List<DollItem>>();
	public Dictionary<int, DollsNameItem> DollsNameDic = new Dictionary<int, DollsNameItem>();
	public Dictionary<int, ClawsEnhanceItem> ClawsDic = new Dictionary<int, ClawsEnhanceItem>();
	/// <summary>
	/// Running chip totals, indexed by row position in the claws file and not by enhanceLV. Entry 0
	/// is -1 and entry i adds row i's chipNum, so chipNum 5 and 3 in rows 1 and 2 give -1, 4, 7.
	/// Row 0's chipNum is never added.
	/// </summary>
	public Dictionary<int, int> m_clawsChipLVLastID= new Dictionary<int, int>();
    public Dictionary<int, MachineItem> MachineDic = new Dictionary<int, MachineItem>();
    public Dictionary<int, MachineSkinItem> MachineSkinDic = new Dictionary<int, MachineSkinItem>();

    public Dictionary<int, HandItem> HandDic = new Dictionary<int, HandItem>();

    /// <summary>
    /// Distinct MachineIDs in the order first seen in the file. Its Count is the number of
    /// machines, whatever their levels.
    /// </summary>
    public List<int> m_machineIDList = new List<int>();
    public List<MachineItem> m_machineItemList;
	
	public void Initialize(){
		initDollConfig();
		initDollsNameConfig();
		initClawsEnhanceConfig();
		initMachineConfig();
        initHandConfig();
        initMachineItemList();
        initMachineSkinConfig();
    }

	void initDollConfig(){
		var FileConfig = readStaticConfig<DollsConfig> (DOLL_CFG);
		int length = FileConfig.dolllist.Length;
		for (int i = 0; i < length; ++i) {
			DollItem item = FileConfig.dolllist[i];
			List<DollItem> list;
			if (DollsDic.TryGetValue(item.dollNum, out list))
            {
				list.Add (item);
			} 
			else 
			{
				List<DollItem> newlist = new List<DollItem>();
				newlist.Add (item);
				DollsDic.Add(item.dollNum, newlist);
			}
		}
	}

	void initClawsEnhanceConfig(){
		var config = readStaticConfig<ClawsEnhanceConfig> (CALWSENHANCE_CFG);
		int length = config.clawsEnhanceList.Length;
		for (int i = 0; i < length; ++i) {
			ClawsEnhanceItem enhance = config.clawsEnhanceList[i];

			ClawsDic[enhance.enhanceLV] = enhance;

			if (i == 0) {
				m_clawsChipLVLastID [0] = -1;
			} else {
				m_clawsChipLVLastID[i] = m_clawsChipLVLastID[i - 1] + enhance.chipNum;
			}
		}
	}

	void initMachineConfig(){
		var config = readStaticConfig<MachineConfig> (MACHINE_CFG);
		int length = config.machinelist.Length;
		for (int i = 0; i < length; ++i) {
			MachineItem machine = config.machinelist[i];
			// Keyed by the row's Key. MachineID and Level are found by scanning in the lookup
			// methods below.
			MachineDic[machine.Key] = machine;
            if (!m_machineIDList.Contains(machine.MachineID)) {
                m_machineIDList.Add(machine.MachineID);
            }
		}
	}

    void initMachineSkinConfig()
    {
        var config = readStaticConfig<MachineSkinConfig>(MACHINESKIN_CFG);
        int length = config.machineskinlist.Length;
        for (int i = 0; i < length; ++i)
        {
            MachineSkinItem machine = config.machineskinlist[i];
            // Keyed by MachineID alone, so only the last skin row for each machine is kept.
            MachineSkinDic[machine.MachineID] = machine;
        }
    }

    void initDollsNameConfig()
	{
		var config = readStaticConfig<DollsNameConfig> (DOLLNAME_CFG);
		int length = config.dollsNamelist.Length;
		for (int i = 0; i < length; ++i) {
			DollsNameItem dollName = config.dollsNamelist[i];
			DollsNameDic[dollName.dollNum] = dollName;
		}
	}

	void initHandConfig()
	{
		var config = readStaticConfig<HandConfig> (HAND_CFG);
		int length = config.handlist.Length;
		for (int i = 0; i < length; ++i) {
			HandItem hand = config.handlist[i];
			HandDic[hand.Level] = hand;
		}
	}

    void initMachineItemList() {
        m_machineItemList = new List<MachineItem>(MachineDic.Values);

        // Sorts by ascending MachineID, then ascending Level. For example, (2,1), (1,3), (1,1)
        // becomes (1,1), (1,3), (2,1).
        m_machineItemList.Sort(delegate (MachineItem a, MachineItem b)
        {
            if (a.MachineID < b.MachineID)
            {
                return -1;
            }
            else if (a.MachineID == b.MachineID)
            {
                if (a.Level < b.Level)
                {
                    return -1;
                }
                else {
                    return a.Level == b.Level ? 0 : 1;
                }
            }
            else
            {
                return 1;
            }
        });
    }

	/// <summary>
	/// Takes the doll numbers of the current machine from MachineDataManager. Counts their variants
	/// that have a nonzero rateID and a Key not yet in DataManager's dollkeylist. A doll number
	/// missing from DollsDic throws.
	/// </summary>
	public int CheckRareDollNum()
	{
		List<int> ableBuyDollIDKeys = new List<int>();
		int[] dolllist = Singleton<MachineDataManager>.Instance.GetMachineItem().DollList;
		
		for(int i = 0 ; i < dolllist.Length; i++)
		{
			int dollid = dolllist[i];
			List<DollItem> curdolllist = DollsDic[dollid];
			for(int j = 0 ; j < curdolllist.Count; j++)
			{
				if(curdolllist[j].rateID != 0 && !Singleton<DataManager>.Instance.dollkeylist.Contains(curdolllist[j].Key))
				{
					ableBuyDollIDKeys.Add(curdolllist[j].Key);
				}
			}
		}
		return ableBuyDollIDKeys.Count;
	}

	/// <summary>
	/// Returns the Key of the first variant of doll id with this rateID, or 1 when none matches.
	/// </summary>
	public int GetKeyFromID(int id, int rateid){
		for (int i = 0; i < DollsDic[id].Count; ++i)
        {
				if (DollsDic [id] [i].rateID == rateid) {
					return DollsDic [id] [i].Key;
				}
		}
		return 1;
	}

	/// <summary>
	/// Same search as GetKeyFromID, but returns the item itself, or null when no variant has that
	/// rateID.
	/// </summary>
	public DollItem GetItemFromID(int id, int rateid = 0){
		for (int i = 0; i < DollsDic[id].Count; ++i)
		{
			if (DollsDic [id] [i].rateID == rateid) {
				return DollsDic [id] [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Scans every variant of every doll. If several share the key, the last one met in dictionary
	/// order wins. A miss asserts and returns null.
	/// </summary>
	public DollItem getPrefabByDollKey(int key){
		DollItem resItem = null;
		foreach(var item in DollsDic){
			var list = item.Value;
			for(int i = 0; i < item.Value.Count;++i){
				if(list[i].Key == key){
					resItem = list[i];
				}
			}
		}
		HDebug.Assert (resItem != null, "getPrefabByDollKey Key Not Found");
		return resItem;
	}

	public int GetTotalMachineNum(){
        return m_machineIDList.Count;
	}

	/// <summary>
	/// Returns the Key of the last row met with both the given MachineID and Level, or -1 after an
	/// assert.
	/// </summary>
	public int GetMachineKeyFromIDLevel(int id,int level){
		int returnKey = -1;
		foreach(var item in MachineDic){
			if(item.Value.MachineID == id){
				if(item.Value.Level == level){
					returnKey = item.Value.Key;
				}
			}
		}
		HDebug.Assert (returnKey !=-1,"No this machine id "+id + " level "+level);
		return returnKey;
	}

	/// <summary>
	/// Highest Level among rows with this MachineID, or -1 after an assert when the ID is absent.
	/// </summary>
	public int GetMachineMaxLevelByID(int id){
		int maxLV = -1;
		foreach(var item in MachineDic){
			if(item.Value.MachineID == id){
				if(item.Value.Level > maxLV){
					maxLV = item.Value.Level;
				}
			}
		}
		HDebug.Assert (maxLV !=-1,"No this machine id "+id);
		return maxLV;
	}

	/// <summary>
	/// Decodes the asset's bytes as UTF-8 and maps them onto T. Resources.Load returns null for a
	/// missing asset, so the bytes access then throws.
	/// </summary>
	T readStaticConfig<T>(string name) where T : class
	{
		Debug.Log ("Load: "+name);
		TextAsset cfgdata = Resources.Load<TextAsset> (name);
		return JsonMapper.ToObject<T> (System.Text.Encoding.UTF8.GetString (cfgdata.bytes));
	}
}
