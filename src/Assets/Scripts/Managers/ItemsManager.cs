/*
 * Manages the ItemCount claw slots (ComposeItem) on the board: it builds them from saved levels,
 * places new claws in empty slots, merges equal levels, swaps slots, sells claws and runs
 * level-ups. Level 0 marks an empty slot. SortList and SortIndex reorder m_items in place, so list
 * position is not the slot index; slot-based code uses GetIndex. CheckBoardEffect lights board
 * renderers, addressed by slot index, for claws in use as hands, plus free slots up to the
 * machine's hand limit. CreateAllItem must run before the other methods because it fills both
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using RalriDor;
using DaldeTro;

public class ItemsManager : Singleton<ItemsManager>
{
    public static int ItemCount = 10;
    public static int RowItemCount = 5;
    public static float Item1OrigineX = -1.66f;
    public static float Item1OrigineY = -3.64f;
    public static float Item2OrigineX = -1.73f;
    public static float Item2OrigineY = -4.33f;
    public static float ItemOrigineScale = 0.45f;
    public static float Item1OffsetX = 0.7f;
    public static float Item2OffsetX = 0.73f;

    /// <summary>
    /// Board highlight renderers, one per child of BoardEffects, indexed by slot index.
    /// </summary>
    private List<Renderer> m_boards = new List<Renderer>();
    private Transform m_itemParent;
    private List<ComposeItem> m_items = new List<ComposeItem>();
    /// <summary>
    /// Next ID for a created item; IDs start at 1 and are compared with hand IDs.
    /// </summary>
    private int m_iID = 1;
    /// <summary>
    /// Highest claw level reached; ItemLevelUp raises it when a merge produces a new top level.
    /// </summary>
    private int m_iMaxLevel = 0;
    /// <summary>
    /// Horizontal spread of the two temporary hands in the merge animation.
    /// </summary>
    private float m_fXOffset = 0.3f;
    public void CreateAllItem()
    {
        m_itemParent = GameObject.Find("ComposeHands").transform;
        var gameObj = Resources.Load<GameObject>("ComposeHand");
        GameObject item;
        for(int i=0; i< ItemCount; i++)
        {
            item = GameObject.Instantiate(gameObj,m_itemParent);
            item.name += i.ToString();
            var comp = item.GetComponent<ComposeItem>();
            int lv = 0;
            // The level comes from the saved entry whose Index equals slot i; a slot with no saved
            // entry starts empty at level 0.
            for(int j = 0;j < Singleton<DataManager>.Instance.items.Count; j++)
            {
                if(Singleton<DataManager>.Instance.items[j].Index == i)
                {
                    lv = Singleton<DataManager>.Instance.items[j].Level;
                    break;
                }  
            }
            comp.Init(i, lv, m_iID);
            m_iID++;
            m_items.Add(comp);
        }

        GameObject obj = GameObject.Find("BoardEffects").gameObject;
        int cnt = obj.transform.childCount;
        for (int i = 0; i < cnt; i++)
        {
            m_boards.Add(obj.transform.GetChild(i).GetComponent<Renderer>());
        }
        // Set once all items exist so that ItemLevelUp can detect a new top level.
        m_iMaxLevel = GetMaxLevel();
        CheckBoardEffect();
    }

    public void CheckBoardEffect()
    {
        
        // num is how many more boards may light up: it starts at the hand limit and drops by one
        // for each item already in use as a hand.
        int num = MachineDataManager.Instance.GetMaxHandNum();
        
        List<Hand> handList = DollManager.Instance.GetAllHands();
        List<int> numList =  new List<int>();
        for (int i = 0; i < ItemCount; i ++)
        {
            // Each board is switched off first and switched back on only if its item's ID matches
            // a current hand.
            m_boards[m_items[i].GetIndex()].enabled = false;
            bool res = false;
            for (int j = 0; j < handList.Count; j ++)
            {
                if (m_items[i].GetID() == handList[j].GetID())
                {
                    m_boards[m_items[i].GetIndex()].enabled = true;
                    num--;
                    res = true;
                    break;
                }
            }
            if(!res)
            {
                numList.Add(m_items[i].GetIndex());
            }
        }
        if (num > 0)
        {
            // Ascending order lights the lowest free slot indices first.
            numList.Sort();
        }
        // Example: with a limit of 3 and one item in use, num becomes 2, so the two lowest unused
        // slot indices are lit. If num is zero or negative, nothing more is lit.
        for(int i=0; i<num; i++)
        {
            m_boards[numList[i]].enabled = true;
        }
    }


    /// <summary>
    /// The board is full only when no slot is at level 0.
    /// </summary>
    public bool IsFull()
    {
        for (int i= 0; i < ItemCount; i ++)
        {
            if(m_items[i].GetLevel() == 0)
                return false;
        }
        return true;
    }

    public int AddItem(int level, CriticalType type)
    {
        // Sorting first puts items in order of highest level, then lowest index, so empty slots
        // come last. The search therefore fills the lowest-indexed empty slot and returns its list
        // position, not its slot index, or -1 when the board is full.
        SortList();
        Singleton<ReportManager>.Instance.Report(ReportType.GetClaw, (ClawState)type);
        for (int i= 0; i < ItemCount; i ++)
        {
            if (m_items[i].GetLevel() == 0)
            {
                m_items[i].OnCreate(level, type);
                CheckBoardEffect();
                return i;
            }
        }
        return -1;
    }

    public void DealItems(ComposeItem item1, ComposeItem item2)
    {
        // Equal levels below the cap merge: item2 plays the level-up and item1 is emptied.
        if (item1.GetLevel() == item2.GetLevel() && item1.GetLevel() < CommonValues.m_iHandMaxLevel)
        {
            if (item1.GetLevel() == 0)
            {
                Debug.LogError("发生错误，有一个0级的爪子被合成了");
                return;
            }

            //开始升级动画
            ItemLevelUp(item2);
            item1.Clear();
        }
        else
        {
            // Equal levels already at the cap show a bubble giving the maximum level, then fall
            // through to the swap.
            if (item1.GetLevel() == item2.GetLevel())
            {
                DaldeTro.BubblePanel panel = Singleton<DaldeTro.UIControlManager>.Instance.GetPanel<DaldeTro.BubblePanel>(DaldeTro.PanelType.Bubble, true);
                panel.ShowBubble(DaldeTro.BubbleType.Cat, "当前勾爪最高等级为" + CommonValues.m_iHandMaxLevel);
            }
            // While the basic guide is in progress and unfinished, item1 is only refreshed; the
            // swap and CheckBoardEffect are skipped.
            if (Singleton<PlayerGuide>.Instance.CheckProgress(GuideType.BasicGuide) && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.BasicGuide))
            {
                item1.Refresh();
                return;
            }
            // Moving a claw swaps the two slot indices instead of moving objects in the list.
            int oldIndex = item1.GetIndex();
            int newIndex = item2.GetIndex();
            item1.SetIndex(newIndex);
            item2.SetIndex(oldIndex);
        }
        CheckBoardEffect();
    }

    public void SortList()
    {
        m_items.Sort((x,y) =>
        {
            // Higher level first, and ties go to the lower slot index.
            if (x.GetLevel() > y.GetLevel()) return -1;
            if (x.GetLevel() < y.GetLevel()) return 1;
            if (x.GetIndex() < y.GetIndex()) return -1;
            return 1;
        });
    }

    public void SortIndex()
    {
        m_items.Sort((x, y) =>
        {
            return x.GetIndex().CompareTo(y.GetIndex());
        });
    }

    /// <summary>
    /// Returns 0 when every slot is empty.
    /// </summary>
    public int GetMaxLevel()
    {
        int maxLv = 0;
        for(int i=0; i< m_items.Count; i++)
        {
            if (maxLv < m_items[i].GetLevel())
                maxLv = m_items[i].GetLevel();
        }
        return maxLv;
    }

    public int SellItem(ComposeItem item)
    {
        // A claw at the current highest level cannot be sold and returns 0. Otherwise the slot is
        // cleared and its level returned, so an empty slot also yields 0.
        int maxLv = GetMaxLevel();
        int myLv = item.GetLevel();
        if(maxLv == myLv)
        {
            //不能卖
            return 0;
        }
        Debug.LogError("卖掉了等级为" + myLv + "的爪子");
        item.Clear();
        
        return myLv;
    }

    public List<ComposeItem> GetVaildItem()
    {
        List<ComposeItem> vaildItems = new List<ComposeItem>();
        for(int i = 0; i < m_items.Count; i ++)
        {
            // Only slots holding a claw (level above 0) are included.
            if (m_items[i].GetLevel() > 0)
            {
                vaildItems.Add(m_items[i]);
            }
        }

        return vaildItems;
    }

    public List<ComposeItem> GetAllItem()
    {
        // Returns the live list itself, so callers see later sorts and changes.
        return m_items;
    }

    public ComposeItem GetItemFromID(int id)
    {
        int count = m_items.Count;
        for (int i = 0; i < count; i++)
        {
            if (id == m_items[i].GetID())
            {
                return m_items[i];
            }
        }
        // Returns null when no item has that ID.
        return null;
    }

    public void ChangeItemHands(int level)
    {
        int num = m_items.Count;
        for (int i = 0; i < num; i++)
        {
            m_items[i].ChangeArmSprite(level);
        }
    }

    /// <summary>
    /// Two temporary hands showing the current level slide toward each other while the real item is
    /// hidden. When the tween completes, the item levels up, mission progress is reported, the
    /// temporary hands are destroyed and the boards are rechecked.
    /// </summary>
    public void ItemLevelUp(ComposeItem item)
    {
        Singleton<PlayerGuide>.Instance.Step(GuideType.BasicGuide, BasicGuideStep.MoveClaw);
        var handObj = MonoSingleton<GameFrameWork>.Instance.CreateLevelUpHand();
        var handObj1 = MonoSingleton<GameFrameWork>.Instance.CreateLevelUpHand();
        int curLv = item.GetLevel();
        handObj.GetComponentInChildren<TextMesh>().text = curLv.ToString();

        handObj1.GetComponentInChildren<TextMesh>().text = curLv.ToString();
        //改成期盼图片
        handObj.GetComponent<SpriteRenderer>().sprite = MonoSingleton<GameFrameWork>.Instance.GetBaseSprite(curLv);
        handObj1.GetComponent<SpriteRenderer>().sprite = MonoSingleton<GameFrameWork>.Instance.GetBaseSprite(curLv);

        int maxArmLv = CommonMethod.GetMaxLevelClaw();
        handObj.transform.Find("BaseArm").GetComponent<SpriteRenderer>().sprite = MonoSingleton<GameFrameWork>.Instance.GetArmSprite(maxArmLv);
        handObj1.transform.Find("BaseArm").GetComponent<SpriteRenderer>().sprite = MonoSingleton<GameFrameWork>.Instance.GetArmSprite(maxArmLv);

        item.gameObject.SetActive(false);
        // The start points sit m_fXOffset on either side of the item, one 1 unit further back and
        // one 1 unit nearer in z.
        var origin1 = item.transform.position + new Vector3(m_fXOffset, 0, 1);
        var origin2 = item.transform.position - new Vector3(m_fXOffset, 0, 1);
        // This check runs before LevelUp, so a merge of claws at the record level raises the
        // record by one and opens the unlock panel.
        if(m_iMaxLevel == item.GetLevel())
        {
            m_iMaxLevel++;
            Singleton<ReportManager>.Instance.Report(ReportType.MaxClawLevel, new Level(m_iMaxLevel));
            var panel = Singleton<DaldeTro.UIControlManager>.Instance.JumpToPanel<DaldeTro.UnlockRewardPanel>(DaldeTro.PanelType.UnlockReward);
            panel.SetInfo(m_iMaxLevel);
        }
        
        float offset = 0.5f;
        // offset tweens from 0.5 to -0.85 over 0.5 s. With m_fXOffset at 0.3, each hand moves from
        // 0.45 to 0.045 from the item's x.
        DOTween.To(() => offset, value => offset = value, -0.85f, 0.5f).OnUpdate(() =>
        {
            handObj.transform.position = origin1 + new Vector3(offset * m_fXOffset, 0, 0);
            handObj1.transform.position = origin2 - new Vector3(offset * m_fXOffset, 0, 0);
        }).OnComplete(() => {
            item.gameObject.SetActive(true);
            item.LevelUp();
            MonoSingleton<GameFrameWork>.Instance.RefreshBuyButton();
            Singleton<MissionManager>.Instance.OnMissionChanged(MissionType.CombineCraw);
            Object.Destroy(handObj);
            Object.Destroy(handObj1);

            CheckBoardEffect();
        });
    } 



}
