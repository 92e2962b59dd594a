/*
 * Drives one claw slot of the merge area. Init caches the base, arm and text renderers, stores
 * index, level and id, sets the arm sprite from the current max claw level and places the slot.
 * Refresh turns the index into a row and column. It puts row 0 on one baseline and every later row
 * on a second, and it hides all three renderers at level 0. OnCreate, LevelUp and Clear change the
 * level, and each then tells DollManager through ItemChange; Init does so only for a non-empty
 * slot.
 */
using UnityEngine;
using RalriDor;
using DaldeTro;

/// <summary>
/// 底部合成区的一个勾爪格子。等级为0表示空格子
/// </summary>
public class ComposeItem : MonoBehaviour
{
    private int m_iIndex;
    private int m_iLevel;
    private int m_iID;

    private SpriteRenderer m_base;
    private SpriteRenderer m_arm;
    private TextMesh m_text;

    /// <summary>
    /// Must run before any other method, since Refresh and ChangeArmSprite use the renderers cached
    /// here.
    /// </summary>
    public void Init(int index, int level, int id)
    {
        m_base = GetComponent<SpriteRenderer>();
        m_arm = transform.Find("BaseArm").GetComponent<SpriteRenderer>();
        m_text = GetComponentInChildren<TextMesh>();
        m_iIndex = index;
        m_iLevel = level;
        m_iID = id;
        ChangeArmSprite(CommonMethod.GetMaxLevelClaw());
        Refresh();
        if (m_iLevel > 0)
        {
            MonoSingleton<DollManager>.Instance.ItemChange(this);
        }
    }

    public int GetLevel()
    {
        return m_iLevel;
    }

    public int GetID()
    {
        return m_iID;
    }

    public int GetIndex()
    {
        return m_iIndex;
    }

    public void SetIndex(int index)
    {
        m_iIndex = index;
        Refresh();
    }

    public bool CanDrag()
    {
        return m_iLevel > 0;
    }

    /// <summary>
    /// 回到所在格子的位置并刷新显示
    /// </summary>
    public void Refresh()
    {
        // Example with RowItemCount 4: index 6 gives row 1, col 2, so the slot uses the second-row
        // origin plus two offsets.
        int row = m_iIndex / ItemsManager.RowItemCount;
        int col = m_iIndex % ItemsManager.RowItemCount;
        if (row == 0)
        {
            transform.position = new Vector3(ItemsManager.Item1OrigineX + col * ItemsManager.Item1OffsetX, ItemsManager.Item1OrigineY, 0f);
        }
        else
        {
            transform.position = new Vector3(ItemsManager.Item2OrigineX + col * ItemsManager.Item2OffsetX, ItemsManager.Item2OrigineY, 0f);
        }
        transform.localScale = new Vector3(ItemsManager.ItemOrigineScale, ItemsManager.ItemOrigineScale, 1f);

        bool show = m_iLevel > 0;
        m_base.enabled = show;
        m_arm.enabled = show;
        m_text.GetComponent<Renderer>().enabled = show;
        if (show)
        {
            m_base.sprite = MonoSingleton<GameFrameWork>.Instance.GetBaseSprite(m_iLevel);
            m_text.text = m_iLevel.ToString();
        }
    }

    public void OnCreate(int level, CriticalType type)
    {
        m_iLevel = level;
        Refresh();
        MonoSingleton<DollManager>.Instance.ItemChange(this);
        // Any critical type other than None also counts toward the critical-claw mission.
        if (type != CriticalType.None)
        {
            Singleton<MissionManager>.Instance.OnMissionChanged(MissionType.CritcalCraw);
        }
    }

    public void LevelUp()
    {
        m_iLevel++;
        Refresh();
        MonoSingleton<DollManager>.Instance.ItemChange(this);
    }

    public void Clear()
    {
        m_iLevel = 0;
        Refresh();
        MonoSingleton<DollManager>.Instance.ItemChange(this);
    }

    public void ChangeArmSprite(int level)
    {
        m_arm.sprite = MonoSingleton<GameFrameWork>.Instance.GetArmSprite(level);
    }
}
