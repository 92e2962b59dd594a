/*
 * Adds a countdown that downgrades the doll, unless the RareDoll enhance skill is owned. Init then
 * adds a TimeCount child whose Count sprite spins and fades while the doll is Normal. Once the
 * timer passes zero, the doll swaps to the normal doll's texture with a grey tint, takes that
 * doll's key and becomes DollType.Normal. The countdown pauses while the doll is caught or
 * dropped. It draws two sorting levels above a plain doll and tints its material black.
 */
using UnityEngine;

public class RareDoll : Doll
{
    GameObject m_obj;
    SpriteRenderer m_fish;

    bool m_hasskill;
    float m_fAngle;
    float m_fLasttime = CommonValues.s_fRareDollLastTime;

    float m_fRate = 1;
    float m_fSpeed = 100f;
    public override void DollInit(BigValue hp, int key, DollType type, int index)
    {
        base.DollInit(hp, key, type, index);
        // With the skill, no timer object is created and DollUpdate skips the countdown entirely.
        m_hasskill = (Singleton<EnhanceManager>.Instance.GetEnhanceSkill(EnhanceSkillType.RareDoll) > 0);
        if (!m_hasskill)
        {
            m_obj = Instantiate<GameObject>(Resources.Load<GameObject>("TimeCount"));
            m_obj.transform.parent = transform;
            // The timer is placed where the hp label sits.
            m_obj.transform.localPosition = m_text.transform.localPosition;
            m_obj.transform.rotation = Quaternion.identity;
            int count = m_obj.transform.childCount;
            m_fish = m_obj.transform.Find("Count").GetComponent<SpriteRenderer>();
        }
        m_fLasttime = CommonValues.s_fRareDollLastTime;
    }

    protected override int GetSortingOrder()
    {
        return 5;
    }
    protected override MaterialPropertyBlock InitMaterial()
    {
        SpriteRenderer render = transform.GetComponentInChildren<SpriteRenderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetTexture("_MainTex", render.sprite.texture);
        block.SetColor("_TintColor", Color.black);
        return block;
    }

    public override void DollUpdate(float time)
    {
        if (m_hasskill)
        {
            base.DollUpdate(time);
        }
        else
        {
            // Keeps the timer upright in world space whatever the doll's rotation.
            m_obj.transform.rotation = Quaternion.identity;

            base.DollUpdate(time);
            if (m_dollState == DollState.Normal)
            {
                m_fLasttime -= time;
                if (m_fLasttime < 0)
                {
                    m_fRate = 0.15f;

                }
                else
                {
                    // Alpha is the remaining fraction plus 0.15, e.g. half the time left gives
                    // 0.65; after expiry it stays at 0.15.
                    m_fRate = m_fLasttime / CommonValues.s_fRareDollLastTime;
                    m_fRate += 0.15f;
                }
                m_fish.color = new Color(1f, 1f, 1f, m_fRate);

                m_fAngle = m_fish.transform.localEulerAngles.z;
                m_fSpeed = 150f;
                // Spins 150 degrees per second, using Time.deltaTime rather than the time passed
                // in.
                m_fish.transform.localRotation = Quaternion.Euler(0, 0, m_fAngle + m_fSpeed * Time.deltaTime);

                if (m_fLasttime < 0)
                {
                    m_fish.gameObject.SetActive(false);
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    DollItem rareItem = Singleton<JsonConfigManager>.Instance.getPrefabByDollKey(m_iKey);
                    // The rare entry's dollNum is the ID of the normal doll it turns into.
                    DollItem normalItem = Singleton<JsonConfigManager>.Instance.GetItemFromID(rareItem.dollNum);
                    Sprite sprite = Resources.Load<Sprite>("Sprites/Dolls/" + normalItem.icon);
                    block.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                    block.SetTexture("_MainTex", sprite.texture);
                    m_render.SetPropertyBlock(block);
                    m_iKey = normalItem.Key;
                    m_type = DollType.Normal;
                }
            }
        }

    }
}
