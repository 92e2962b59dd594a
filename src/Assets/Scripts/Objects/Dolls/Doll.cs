/*
 * Holds a doll's hp, state and physics mode, and drives its animation. DollInit builds the
 * animated child from the DollAnim resource and sets up the hp label. It then caches the collider
 * and rigidbody and applies the scale buffs. Damage flows through ReduceHpAndCheck to ReduceHp,
 * and a defeated doll goes to Settle, which reports to DollManager. SetState switches the
 * collider, body type and animation together. A collision returns a dropped doll to Normal.
 * Subclasses change the sorting order, material, animation and per-frame update through the
 * virtual methods.
 */
using UnityEngine;

public class Doll : MonoBehaviour
{
    /// <summary>
    /// Used while only the Shrink buff is active; the enlarge scale is used while only Enlarge is.
    /// </summary>
    private static Vector3 m_shrinkScale = new Vector3(0.75f, 0.75f, 0.75f);
    private static Vector3 m_enlargeScale = new Vector3(1.1f, 1.1f, 1.1f);
    /// <summary>
    /// Height that GetNormalHeight reports for dolls that are not in the Normal state.
    /// </summary>
    private static float s_fBottomHeight = -3f;
    protected DollState m_dollState;
    Collider2D m_col;
    Rigidbody2D m_rig;
    protected DollType m_type;
    protected TextMesh m_text;
    protected Animator m_animator;
    protected Renderer m_render;
    protected int m_iID;
    protected BigValue m_fHp = 0;
    protected int m_iKey = 1;

    public virtual void DollInit(BigValue hp, int key, DollType type, int index)
    {
        m_iKey = key;
        m_fHp = hp;
        m_type = type;

        // The ID comes from the dollNum of the config entry for this key.
        m_iID = Singleton<JsonConfigManager>.Instance.getPrefabByDollKey(m_iKey).dollNum;

        Transform animRoot = transform.Find("anim");
        // Turns the animation root 180 degrees about Y, so the instantiated animation is mirrored
        // horizontally.
        animRoot.localRotation = Quaternion.Euler(0, 180, 0);
        GameObject anim = Instantiate<GameObject>(Resources.Load<GameObject>("DollAnim"));
        anim.transform.parent = animRoot;
        anim.transform.localScale = new Vector3(2, 2, 2);
        anim.transform.localPosition = Vector3.zero;
        anim.transform.localRotation = Quaternion.Euler(0, 0, 0);
        m_render = anim.GetComponent<Renderer>();
        m_render.SetPropertyBlock(InitMaterial());
        // One sorting level below the label, so the animated sprite draws under the hp text.
        m_render.sortingOrder = GetSortingOrder() - 1;
        m_animator = anim.GetComponent<Animator>();
        // PlayAnimation needs m_animator, so it runs only after the animator is cached.
        PlayAnimation("Idle", true);
        ResetStateAnim();
        Transform text = transform.Find("Text").transform;
        text.localScale = Vector3.one;
        m_text = text.GetComponent<TextMesh>();
        // Each spawn index pushes the label 0.1 further along z, e.g. index 3 sits at 0.3, which
        // separates overlapping labels.
        text.localPosition = new Vector3(text.localPosition.x, text.localPosition.y, index * 0.1f);
        text.GetComponent<Renderer>().sortingOrder = GetSortingOrder();
        Transform bg = text.Find("Bg");
        // The background is offset 0.05 along z from the label, in the label's local space.
        bg.localPosition = new Vector3(bg.localPosition.x, bg.localPosition.y, 0.05f);
        bg.GetComponent<Renderer>().sortingOrder = GetSortingOrder();
        if (m_text != null)
        {
            m_text.text = hp.ToIntString();
        }

        // The collider and rigidbody are cached here, and SetState depends on them, so SetState
        // must not run before DollInit.
        GetComponent();

        CheckBuff();
    }

    protected virtual int GetSortingOrder()
    {
        return 3;
    }

    protected virtual MaterialPropertyBlock InitMaterial()
    {
        SpriteRenderer render = transform.GetComponentInChildren<SpriteRenderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        // Takes the texture of the first child SpriteRenderer found, so the animated renderer
        // shows this doll's art.
        block.SetTexture("_MainTex", render.sprite.texture);
        return block;
    }

    public void CheckBuff()
    {
        bool shrink = Singleton<BuffManager>.Instance.HasBuff(BuffType.Shrink);
        bool enlarge = Singleton<BuffManager>.Instance.HasBuff(BuffType.Enlarge);
        // Having both buffs or neither cancels out to normal scale.
        if (shrink && !enlarge)
        {
            transform.localScale = m_shrinkScale;
        }
        else if (enlarge && !shrink)
        {
            transform.localScale = m_enlargeScale;
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }

    protected void GetComponent()
    {
        m_col = GetComponent<Collider2D>();
        m_rig = GetComponent<Rigidbody2D>();
    }

    public virtual void Destroyed()
    {

    }

    public virtual void DollUpdate(float time)
    {

    }

    public int GetDollID()
    {
        return m_iID;
    }

    protected virtual void PlayAnimation(string name, bool loop)
    {
        m_animator.Play(name);
    }

    public DollType GetDollType()
    {
        return m_type;
    }

    public int GetKey()
    {
        return m_iKey;
    }

    /// <summary>
    /// 得到血量
    /// </summary>
    /// <returns></returns>
    public BigValue GetHp()
    {
        return m_fHp;
    }

    /// <summary>
    /// 减少血量并检查
    /// </summary>
    /// <param name="value"></param>
    public virtual void ReduceHpAndCheck(BigValue value)
    {
        // A caught doll only loses hp; it is never settled here, even when its hp reaches zero.
        if (m_dollState == DollState.Catched)
        {
            ReduceHp(value);
            return;
        }
        if (!ReduceHp(value))
        {
            Settle();
        }
    }

    /// <summary>
    /// 减少血量
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public virtual bool ReduceHp(BigValue value)
    {
        // The doll survives only when more than one point would remain. For example, hp 10 and
        // damage 5 leave 5. With hp 6 and damage 5, the test 6 > 6 fails, so hp becomes 0 and the
        // label is hidden.
        if (m_fHp > value + BigValue.s_one)
        {
            m_fHp -= value;
            m_text.text = m_fHp.ToIntString();
            return true;
        }
        m_fHp = 0;
        m_text.transform.gameObject.SetActive(false);
        return false;
    }

    /// <summary>
    /// 设置状态
    /// </summary>
    /// <param name="state"></param>
    public void SetState(DollState state)
    {
        // Setting the current state again does nothing, so its animation is not restarted.
        if (m_dollState != state)
        {
            m_dollState = state;
            if (state == DollState.Catched)
            {
                // Caught dolls stop colliding and move kinematically; Normal and Droped restore a
                // dynamic body with an active collider.
                m_col.enabled = false;
                m_rig.bodyType = RigidbodyType2D.Kinematic;
            }
            else if (state == DollState.Normal)
            {
                m_col.enabled = true;
                m_rig.bodyType = RigidbodyType2D.Dynamic;
            }
            else if (state == DollState.Droped)
            {
                m_col.enabled = true;
                m_rig.bodyType = RigidbodyType2D.Dynamic;
            }
            ChangeStateAnimation(m_dollState);
        }
    }

    public void ResetStateAnim()
    {
        ChangeStateAnimation(m_dollState);
    }

    private void ChangeStateAnimation(DollState state)
    {

        // The HandAttackDown buff overrides every state with the vibration animation.
        bool attackDown = Singleton<BuffManager>.Instance.HasBuff(BuffType.HandAttackDown);
        if (attackDown)
        {
            PlayAnimation("Vibration", true);
            return;
        }

        if (state == DollState.Catched)
        {
            PlayAnimation("Catching", true);
            return;
        }
        else if (state == DollState.Normal)
        {
            PlayAnimation("Idle", true);
        }
        else if (state == DollState.Droped)
        {
            PlayAnimation("Idle", true);
        }

    }

    /// <summary>
    /// 结算
    /// </summary>
    public virtual void Settle()
    {
        MonoSingleton<DollManager>.Instance.DollSettled(this);
    }

    /// <summary>
    /// 是否可以抓起
    /// </summary>
    /// <returns></returns>
    public bool CheckCanCatch()
    {
        // Requires the Normal state and at least one hp.
        return m_dollState == DollState.Normal && m_fHp >= BigValue.s_one;
    }

    public bool CheckValid()
    {
        return m_dollState != DollState.Droped;
    }

    /// <summary>
    /// 碰撞体（2D）开始接触另一个碰撞体（2D）时被调用（使用2D物理引擎）。
    /// </summary>
    /// <param name="collision">碰撞详情</param>
    void OnCollisionEnter2D(Collision2D collision)
    {
        // A dropped doll returns to Normal when it lands on a catchable doll or on the Wall-tagged
        // object named Down.
        if (m_dollState == DollState.Droped)
        {
            Doll doll = collision.gameObject.GetComponent<Doll>();
            if (doll != null && doll.CheckCanCatch())
            {
                SetState(DollState.Normal);
            }
            else if (collision.gameObject.CompareTag("Wall") && collision.gameObject.name == "Down")
            {
                SetState(DollState.Normal);
            }
        }
    }

    public float GetNormalHeight()
    {
        if(m_dollState != DollState.Normal)
        {
            // Dolls that are not Normal report the fixed bottom height of -3 instead of their
            // position.
            return s_fBottomHeight;
        }
        return transform.position.y;
    }

    /// <summary>
    /// 播放效果
    /// </summary>
    /// <param name="type"></param>
    public void PlayVisualEffect(RalriDor.VisualEffectType type, float time)
    {
        // Plays the effect at the doll's current world position.
        Singleton<RalriDor.VisualEffectFactory>.Instance.PlayVisualEffect(type, transform.position, time);
    }
}
