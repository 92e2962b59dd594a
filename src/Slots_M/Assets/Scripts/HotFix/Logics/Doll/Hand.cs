/*
 * Drives one claw: it slides sideways toward an aim or home x, drops on a timer, grabs a doll
 * through a 2D trigger, lifts it while draining the doll's HP, and returns to its top height.
 * HandUpdate advances it by a time step through the states Free, MoveDown, Holding, Catching and
 * MoveBack, and SetState applies each state's side effects. HandInit must run first, since it
 * caches the child renderers, rope, hat and collider that the other methods use. Speeds and the
 * drop interval come from the max-level claw's config and are re-read every frame, while
 * BuffManager buffs change speed, attack and effects.
 */
using UnityEngine;
using System.Collections.Generic;
using RalriDor;
using SyviBex;
using DaldeTro;


public class Hand : MonoBehaviour{
    /// <summary>
    /// Real time (Time.realtimeSinceStartup) at which the last drop started; compared with
    /// m_fHandCatchInterval to start the next one.
    /// </summary>
    private float m_lastTime;
    private Collider2D m_collder;
    /// <summary>
    /// Dolls currently held; filled in OnTriggerEnter2D and emptied by DropDoll or on return to
    /// Free.
    /// </summary>
    private List<Doll> m_catchedList = new List<Doll>();
    /// <summary>
    /// Top y of the hand, where it rests after MoveBack; HandInit overwrites this default.
    /// </summary>
    private float m_fFingerMaxHeight = 4.5f;
    //每一层X极限坐标
    public static float m_fMinWidth = -1.85f;
    public static float m_fMaxWidth = 1.85f;
    /// <summary>
    /// Target x while aiming; 0 means no aim, and the hand then slides back to m_fXOriginePos
    /// instead.
    /// </summary>
    private float m_fXAimPos;
    private float m_fXMoveSpeed;
    /// <summary>
    /// Dolls grabbed in the current drop, capped by the static m_iMaxGrab shared by every hand.
    /// </summary>
    private int m_iCurGrabItem;
    public static int m_iMaxGrab = 1;
    private HandState m_handState;
    private Transform m_transform;
    private float m_fXOriginePos;
    /// <summary>
    /// Set at catch time to m_fCurAttack / m_fMax and reduced by each step of rise in Catching;
    /// reaching 0 drops the doll.
    /// </summary>
    private float m_fMoveMaxHeight;//手爪到最大运行高度
    /// <summary>
    /// Factor on the rise speed in Catching, set per catch within 0.2 to 0.8.
    /// </summary>
    private float m_fSpeedDownRadio = 1;
    /// <summary>
    /// Used as the HP taken from held dolls per world unit the hand rises while Catching.
    /// </summary>
    private BigValue m_fMax = 0;//爪子攻击力最大值
    private BigValue m_fOrigineAttack = 0;//爪子攻击力
    /// <summary>
    /// Restored from m_fOrigineAttack on each MoveDown and halved by the HandAttackDown buff on a
    /// catch.
    /// </summary>
    private BigValue m_fCurAttack = 0;//爪子剩余攻击力
    private int m_iID = 1;//爪子ID
    private int m_iLevel = 1;//爪子等级
    public static float m_fRopeOringeHeight = 1.8f;
    private SpriteRenderer m_rope;
    private Transform m_hat;
    /// <summary>
    /// World y of the rope and hat taken in HandInit; re-applied after each move so they stay put
    /// while the hand moves.
    /// </summary>
    private float m_RopeOrgineHeight;
    private float m_HatOrigineHeight;
    private List<GameObject> m_effects = new List<GameObject>();
    /// <summary>
    /// The idle hand hangs a random 1.2 to 2.5 units below its top height.
    /// </summary>
    private static readonly float s_fMinY = 1.2f;   //等级修改
    private static readonly float s_fMaxY = 2.5f;   //等级修改

    /// <summary>
    /// Remaining Holding time; set to a fifth of m_fHandCatchInterval on entering Holding.
    /// </summary>
    private float m_fHoldTime = 0.3f;
    private float m_fHandCatchInterval = 1f;
    private TextMesh m_text;
    /// <summary>
    /// Set when RefreshHand arrives mid-grab; the hand is passed to DollManager.OnHandDestroy once
    /// it returns to Free.
    /// </summary>
    private bool m_bChanged = false;

    //头饰
    private MeshRenderer m_headRender;
    private MeshRenderer m_frontRender;
    private MeshRenderer m_behindRender;
    private MeshRenderer m_featureRender;

    //手臂
    private MeshRenderer m_leftArmRender;
    private MeshRenderer m_rightArmRender;

    //手
    private MeshRenderer m_leftHandRender;
    private MeshRenderer m_rightHandRender;

    private Animator m_animator;
    private float m_fHandYSpeed = 0;
    private float m_fHandXSpeed = 0;

    /// <summary>
    /// Reads move speed, vertical speed and drop interval from ClawsDic for the max-level claw, not
    /// this hand's own level; HandPowerUp doubles both speeds and removes the wait between drops.
    /// HandUpdate calls it every frame, so buff changes apply on the next frame.
    /// </summary>
    private void RefreshAttr()
    {
        int maxid = CommonMethod.GetMaxLevelClaw();
        if (Singleton<BuffManager>.Instance.HasBuff(BuffType.HandPowerUp))
        {
            m_fHandXSpeed = ((float)Singleton<JsonConfigManager>.Instance.ClawsDic[maxid].moveSpeed) * 2;
            m_fHandYSpeed = ((float)Singleton<JsonConfigManager>.Instance.ClawsDic[maxid].grabSpeed) * 2;
            m_fHandCatchInterval = 0;
        }
        else
        {
            m_fHandXSpeed = (float)Singleton<JsonConfigManager>.Instance.ClawsDic[maxid].moveSpeed;
            m_fHandYSpeed = (float)Singleton<JsonConfigManager>.Instance.ClawsDic[maxid].grabSpeed;
            m_fHandCatchInterval = (float)Singleton<JsonConfigManager>.Instance.ClawsDic[maxid].grabInterval;
        }
    }

    /// <summary>
    /// Order per call: sideways motion first, then, outside Preparing, the vertical state machine
    /// and the rope and hat refresh.
    /// </summary>
    public void HandUpdate(float time)
    {
        // While DollManager's speed-down is on, a descending hand is frozen completely, sideways
        // motion included; other states move at normal speed and FrozenHand is ignored.
        if (MonoSingleton<DollManager>.Instance.IsSpeedDown)
        {
            if (m_handState == HandState.MoveDown)
            {
                return;
            }
        }
        else
        {
            if (Singleton<BuffManager>.Instance.HasBuff(BuffType.FrozenHand))
            {
                time *= 0.5f;
            }
        }
        float x = m_transform.position.x;
        // Each sideways step is clamped to the target so it never overshoots: with x 1.0, aim 0.5,
        // speed 2 and time 0.3, x would reach 0.4 and is set to 0.5 instead.
        if (m_fXAimPos != 0)
        {
            if (m_fXAimPos < x)
            {
                m_fXMoveSpeed = -m_fHandXSpeed;
                x += time * m_fXMoveSpeed;
                if (x < m_fXAimPos)
                {
                    m_transform.position = new Vector3(m_fXAimPos, m_transform.position.y, m_transform.position.z);
                }
                else
                {
                    m_transform.position = new Vector3(x, m_transform.position.y, m_transform.position.z);
                }
            }
            else
            {
                m_fXMoveSpeed = m_fHandXSpeed;
                x += time * m_fXMoveSpeed;
                if (x > m_fXAimPos)
                {
                    m_transform.position = new Vector3(m_fXAimPos, m_transform.position.y, m_transform.position.z);
                }
                else
                {
                    m_transform.position = new Vector3(x, m_transform.position.y, m_transform.position.z);
                }
            }
        }
        else if (Mathf.Abs(m_fXOriginePos - x) > 0.05f)
        {
            // Within 0.05 units of home the hand is left where it is.
            if (m_fXOriginePos < x)
            {
                m_fXMoveSpeed =-m_fHandXSpeed;
                x += time * m_fXMoveSpeed;
                if (x < m_fXOriginePos)
                {
                    m_transform.position = new Vector3(m_fXOriginePos, m_transform.position.y, m_transform.position.z);
                }
                else
                {
                    m_transform.position = new Vector3(x, m_transform.position.y, m_transform.position.z);
                }
            }
            else
            {
                m_fXMoveSpeed = m_fHandXSpeed;
                x += time * m_fXMoveSpeed;
                if (x > m_fXOriginePos)
                {
                    m_transform.position = new Vector3(m_fXOriginePos, m_transform.position.y, m_transform.position.z);
                }
                else
                {
                    m_transform.position = new Vector3(x, m_transform.position.y, m_transform.position.z);
                }
            }
        }
        // In Preparing the hand still slides sideways but does not refresh attributes, drop, or
        // redraw the rope.
        if (
           MonoSingleton<GameFrameWork>.Instance.GetGameState() == GameState.Preparing
          )
        {
            return;
        }
        RefreshAttr();
        // A drop starts only from Free, and the interval is measured in real time, so timeScale
        // and the FrozenHand halving do not lengthen it.
        if (Time.realtimeSinceStartup - m_lastTime > m_fHandCatchInterval && m_handState == HandState.Free)
        {
            m_lastTime = Time.realtimeSinceStartup;
            SetState(HandState.MoveDown);
        }
        // 爪子的运动逻辑
        if (m_handState == HandState.MoveDown)
        {
            // Only OnTriggerEnter2D ends the descent, through a Wall or a catchable Doll.
            float toheight = time * m_fHandYSpeed;
            m_transform.position -= new Vector3(0, toheight);
        }
        else if (m_handState == HandState.Holding)
        {
            // With HandPowerUp the interval is 0, so the hold time is 0 and Catching starts on the
            // next update.
            m_fHoldTime -= time;
            if (m_fHoldTime < 0)
            {
                SetState(HandState.Catching);
            }
        }
        else if (m_handState == HandState.Catching)
        {
            // Rise and damage use the same toheight, so over the whole lift the doll loses m_fMax
            // times the rise budget, which equals the attack left at catch time.
            float toheight = time * m_fHandYSpeed * m_fSpeedDownRadio;
            m_transform.position += new Vector3(0, toheight);
            m_fMoveMaxHeight -= toheight;
            // When the budget is spent the doll is released mid-way; DropDoll empties
            // m_catchedList, so the damage loop below does nothing this frame.
            if (m_fMoveMaxHeight <= 0)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Drop);
                DropDoll();
                SetState(HandState.MoveBack);
            }
            BigValue reduce = m_fMax * toheight;//这一次移动扣的血量
            // Walks the list backwards; if any doll's ReduceHp returns false, the hand switches to
            // MoveBack still holding it.
            for (int i = m_catchedList.Count - 1; i >= 0; i--)
            {
                Doll otherDoll = m_catchedList[i].gameObject.GetComponent<Doll>();
                if (otherDoll == null)
                {
                    Debug.LogError("CantFindDoll:" + m_catchedList[i].gameObject.name);
                    return;
                }
                if (!otherDoll.ReduceHp(reduce))
                {
                    SetState(HandState.MoveBack);
                }
            }
        }
        else if (m_handState == HandState.MoveBack)
        {
            float toheight = time * m_fHandYSpeed;
            // On reaching the top the y is clamped, every held doll is settled, and entering Free
            // clears the list.
            if (toheight + m_transform.position.y >= m_fFingerMaxHeight)
            {
                m_transform.position = new Vector3(m_transform.position.x, m_fFingerMaxHeight, m_transform.position.z);
                int count = m_catchedList.Count;
                for (int i = 0; i < count; i++)
                {
                    m_catchedList[i].Settle();
                }
                SetState(HandState.Free);
            }
            else
            {
                m_transform.position += new Vector3(0, toheight);
            }
        }
        // Rope length grows by 2.5 for each unit the hand is below its top: top 4.5 and y 3.0 give
        // 1.8 + 1.5 * 2.5 = 5.55. Rope and hat are then pinned back to their initial world y.
        m_rope.size = new Vector2(0.25f, m_fRopeOringeHeight + (m_fFingerMaxHeight - m_transform.position.y) * 2.5f);
        m_rope.transform.position = new Vector3(m_rope.transform.position.x, m_RopeOrgineHeight, 0f);
        m_hat.position = new Vector3(m_hat.position.x, m_HatOrigineHeight, 0f);
    }

    public int GetID() {
        return m_iID;
    }

    public int GetLevel() {
        return m_iLevel;
    }

    /// <summary>
    /// Caches child renderers by path, places the hand at (posx, height, z), then picks a random
    /// idle height and applies the level's looks and attack, the bomb effect state and the
    /// max-level claw textures. The rope and hat heights are read before RandomPosY because it uses
    /// them.
    /// </summary>
    public void HandInit(int level, int ID, float posx, float height,float z) {
        m_iID = ID;
        // Every part gets sorting order ID + 2, so hands draw in ID order: ID 1 at 3, ID 2 at 4.
        int sortind = ID + 2;
        if (m_transform == null) {
            m_transform = this.transform;
        }
        m_animator = m_transform.Find("Hand").GetComponent<Animator>();
        m_leftArmRender = m_transform.Find("Hand/LeftArm/Render").GetComponent<MeshRenderer>();
        m_leftArmRender.sortingOrder = sortind;
        m_rightArmRender = m_transform.Find("Hand/RightArm/Render").GetComponent<MeshRenderer>();
        m_rightArmRender.sortingOrder = sortind;
        m_leftHandRender = m_transform.Find("Hand/RightHand/Render").GetComponent<MeshRenderer>();
        m_leftHandRender.sortingOrder = sortind;
        m_rightHandRender =m_transform.Find("Hand/LeftHand/Render").GetComponent<MeshRenderer>();
        m_rightHandRender.sortingOrder = sortind;
        m_behindRender = m_transform.Find("Hand/Behind/Render").GetComponent<MeshRenderer>();
        m_behindRender.sortingOrder = sortind;
        m_transform.Find("Hand/kuang/Render").GetComponent<Renderer>().sortingOrder = sortind;
        m_headRender = m_transform.Find("Hand/tou/Render").GetComponent<MeshRenderer>();
        m_headRender.sortingOrder = sortind;
        m_frontRender = m_transform.Find("Hand/Front/Render").GetComponent<MeshRenderer>();
        m_frontRender.sortingOrder = sortind;
        m_featureRender = m_transform.Find("Hand/zuiba/Render").GetComponent<MeshRenderer>();
        m_featureRender.sortingOrder = sortind;
        m_text = m_transform.Find("Hand/Text").GetComponentInChildren<TextMesh>();
        m_text.GetComponent<Renderer>().sortingOrder = sortind;
        m_effects.Add(m_transform.Find("Hand/LeftHand/BombEffect").gameObject);
        m_effects.Add(m_transform.Find("Hand/RightHand/BombEffect").gameObject);
        m_handState = HandState.Free;
        m_collder = m_transform.GetComponent<Collider2D>();
        m_rope = m_transform.Find("Rope").GetComponent<SpriteRenderer>();
        m_fXOriginePos = posx;
        m_fFingerMaxHeight = height;
        m_transform.position = new Vector3(m_fXOriginePos, m_fFingerMaxHeight, z);
        m_RopeOrgineHeight = m_transform.Find("Rope").position.y;
        m_hat = m_transform.Find("Hat").transform;
        m_HatOrigineHeight = m_hat.position.y;
        RandomPosY();
        PlayAnimation("Waiting",true);
        RefreshAttr();
        SetLevel(level);
        CheckBombBuff();
        int maxLevelClawID = CommonMethod.GetMaxLevelClaw();
        ChangeHand(maxLevelClawID);
    }
	
    /// <summary>
    /// Shows both bomb effect objects exactly when the Bomb buff is active.
    /// </summary>
    private void CheckBombBuff()
    {
        SetHandEffectEnable(Singleton<BuffManager>.Instance.HasBuff(BuffType.Bomb));
    }

    public void SetHandEffectEnable(bool b)
    {
        for(int i=0;i<m_effects.Count;i++)
        {
            m_effects[i].SetActive(b);
        }
    }

    /// <summary>
    /// SetState runs Free's side effects only if the hand was not already Free; the idle height is
    /// then re-rolled at the home x.
    /// </summary>
    public void HandReset() {
        SetState(HandState.Free);
        RandomPosY();
    }

    public void SetID(int id) {
        m_iID = id;
    }

    /// <summary>
    /// Attack is the base attack scaled by BigValue.EnhancePow(2, level) and also becomes the
    /// current attack. Looks come from HandDic[level]: each non-empty cloth name is loaded from
    /// Resources under Sprites/Cloth and set as _MainTex through a MaterialPropertyBlock, and an
    /// empty name hides that part.
    /// </summary>
    public void SetLevel(int level) {
        m_iLevel = level;
        m_fOrigineAttack = CommonValues.s_iBaseAttak * BigValue.EnhancePow(2f,level);
        m_fCurAttack = m_fOrigineAttack;
        MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

        // A missing level is only logged; the indexer below then throws KeyNotFoundException.
        if (!Singleton<JsonConfigManager>.Instance.HandDic.ContainsKey(level))
        {
                Debug.LogError("NO THIS KEY LEVEL IS"+level);
        }
        HandItem handItem = Singleton<JsonConfigManager>.Instance.HandDic[level];
        if (handItem.HeadBehind!=string.Empty)
        {
            m_behindRender.enabled = true;
            Texture texture = Resources.Load<Texture>("Sprites/Cloth/"+handItem.HeadBehind);
            materialPropertyBlock.SetTexture("_MainTex", texture);
            m_behindRender.SetPropertyBlock(materialPropertyBlock);
        }
        else
        {
            m_behindRender.enabled = false;
        }
        if (handItem.HeadFront != string.Empty)
        {
            m_frontRender.enabled = true;
            Texture texture = Resources.Load<Texture>("Sprites/Cloth/" + handItem.HeadFront);
            materialPropertyBlock.SetTexture("_MainTex", texture);
            m_frontRender.SetPropertyBlock(materialPropertyBlock);
        }
        else
        {
            m_frontRender.enabled = false;
        }
        if (handItem.Features != string.Empty)
        {
            m_featureRender.enabled = true;
            Texture texture = Resources.Load<Texture>("Sprites/Cloth/" + handItem.Features);
            materialPropertyBlock.SetTexture("_MainTex", texture);
            m_featureRender.SetPropertyBlock(materialPropertyBlock);
        }
        else
        {
            m_featureRender.enabled = false;
        }
        m_text.text = level.ToString();
    }

    /// <summary>
    /// Applies a merge result right away only while Free or MoveDown: a positive level becomes this
    /// hand's level and ID with a smoke effect, and level 0 or below removes the hand through
    /// DollManager. During Holding, Catching or MoveBack only m_bChanged is set, and SetState(Free)
    /// later calls OnHandDestroy.
    /// </summary>
    public void RefreshHand(ComposeItem item) {
        if (m_handState == HandState.Free || m_handState == HandState.MoveDown)
        {
            if (item.GetLevel() > 0)
            {
                SetLevel(item.GetLevel());
                SetID(item.GetID());
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.GoldSmoke, transform.position, 1f, false);
                Singleton<ItemsManager>.Instance.CheckBoardEffect();
            }
            else
            {
                MonoSingleton<DollManager>.Instance.OnHandDestroy(this);
            }
        }
        else
        {
            m_bChanged = true;
        }
    }

    /// <summary>
    /// An x of exactly 0 clears the aim and sends the hand back to m_fXOriginePos.
    /// </summary>
    public void SetAimPos(float x) {
        m_fXAimPos = x;
    }

    /// <summary>
    /// Places the hand at home x and a random 1.2 to 2.5 below the top, e.g. y from 2.0 to 3.3 for
    /// a top of 4.5, then redraws the rope.
    /// </summary>
    private void RandomPosY() {
        float random = Random.Range(s_fMinY, s_fMaxY);
        m_transform.position = new Vector3(m_fXOriginePos, m_fFingerMaxHeight - random, m_transform.position.z);
        m_rope.size = new Vector2(0.25f, m_fRopeOringeHeight + (m_fFingerMaxHeight - m_transform.position.y) * 2.5f);
        m_rope.transform.position = new Vector3(m_rope.transform.position.x, m_RopeOrgineHeight, 0f);
        m_hat.position = new Vector3(m_hat.position.x, m_HatOrigineHeight, 0f);
    }
    
    /// <summary>
    /// With quick false only the home x changes and HandUpdate slides there; with quick true the
    /// height is also re-rolled at once, but x is still left to slide.
    /// </summary>
    public void SetXOriginePos(float x, bool quick) {
        m_fXOriginePos = x;
        if (quick)
        {
            float random = Random.Range(s_fMinY, s_fMaxY);
            m_transform.position = new Vector3(m_transform.position.x, m_fFingerMaxHeight - random, m_transform.position.z);
            m_rope.size = new Vector2(0.25f, m_fRopeOringeHeight + (m_fFingerMaxHeight - m_transform.position.y) * 2.5f);
            m_rope.transform.position = new Vector3(m_rope.transform.position.x, m_RopeOrgineHeight, 0f);
            m_hat.position = new Vector3(m_hat.position.x, m_HatOrigineHeight, 0f);
        }
    }

    /// <summary>
    /// Takes a ClawsDic key (HandInit passes the max-level claw) and applies its arm texture to
    /// both arms and its hand texture to both hands.
    /// </summary>
    public void ChangeHand(int level)
    {
        Debug.LogError("level:" + level);
        ClawsEnhanceItem enhanceItem = Singleton<JsonConfigManager>.Instance.ClawsDic[level];

        MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
        Texture texture = Resources.Load<Texture>("Sprites/Cloth/" + enhanceItem.arm);
        materialPropertyBlock.SetTexture("_MainTex", texture);
        m_leftArmRender.SetPropertyBlock(materialPropertyBlock);
        m_rightArmRender.SetPropertyBlock(materialPropertyBlock);

        materialPropertyBlock = new MaterialPropertyBlock();
        texture = Resources.Load<Texture>("Sprites/Cloth/" + enhanceItem.hand);
        materialPropertyBlock.SetTexture("_MainTex", texture);
        m_leftHandRender.SetPropertyBlock(materialPropertyBlock);
        m_rightHandRender.SetPropertyBlock(materialPropertyBlock);
    }
    
    /// <summary>
    /// 没有超出血量的扣血
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private bool ReduceAttack(BigValue value) {
        // Subtracting needs strictly more attack than the value: with 10 left, taking 10 zeroes
        // the attack and returns false.
        if (m_fCurAttack > value)
        {
            m_fCurAttack -= value;
            return true;
        }
        else
        {
            m_fCurAttack = 0;
            return false;
        }
    } 

    /// <summary>
    /// Releases every held doll back to DollManager's doll parent in the Droped state and undoes
    /// the grab count.
    /// </summary>
    private void DropDoll() {
        for (int i = 0; i < m_catchedList.Count; i++)
        {
            m_catchedList[i].gameObject.transform.SetParent(MonoSingleton<DollManager>.Instance.GetDollParent());
            Doll tmp = m_catchedList[i].gameObject.GetComponent<Doll>();
            tmp.SetState(DollState.Droped);
            m_iCurGrabItem--;
        }
        m_catchedList.Clear();
    }

    /// <summary>
    /// Side effects run only on an actual change. Entering MoveDown re-enables the trigger and
    /// restores the full attack, so HandAttackDown halving lasts one drop; Catching and MoveBack
    /// disable the trigger so no second catch or wall hit happens while rising.
    /// </summary>
    private void SetState(HandState state) {
        if (m_handState != state)
        {
            m_handState = state;
            if (state == HandState.Free)
            {
                PlayAnimation("Waiting", true);
                m_catchedList.Clear();
                if (m_bChanged)
                {
                    m_bChanged = false;
                    MonoSingleton<DollManager>.Instance.OnHandDestroy(this);
                }
            }
            else if (state == HandState.Holding)
            {
                // An interval of 1 gives a hold of 0.2 seconds.
                m_fHoldTime = (m_fHandCatchInterval/5);
                PlayAnimation("Close", false);
            }
            else if (state == HandState.MoveDown)
            {
                PlayAnimation("Open", true);
                // Fetched here when HandInit has not cached it.
                if (m_collder == null)
                {
                    m_collder = GetComponent<Collider2D>();
                }
                m_collder.enabled = true;
                m_iCurGrabItem = 0;
                m_fCurAttack = m_fOrigineAttack;
            }
            else if (state == HandState.Catching)
            {
                m_collder.enabled = false;
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Catch);
            }else if(state==HandState.MoveBack)
            {
                m_collder.enabled = false;
                PlayAnimation("Waiting", true);
            }
        }
    }
    private void PlayAnimation(string name,bool loop)
    {
        m_animator.Play(name);
    }

    /// <summary>
    /// A Wall sends the hand back empty; a catchable Doll is parented under the hand and sets up
    /// the lift.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Ignored once the grab cap is reached or while the trigger is off.
        if (m_iCurGrabItem >= m_iMaxGrab)
        {
            return;
        }

        if (!m_collder.enabled)
        {
            return;
        }

        GameObject theDoll = collision.gameObject;
        if (theDoll.CompareTag("Wall"))
        {
            SetState(HandState.MoveBack);
        }
        else if (theDoll.CompareTag("Doll"))
        {
            Doll doll = theDoll.GetComponent<Doll>();
            if (doll.CheckCanCatch())
            {
                // The doll sits 0.8 below the hand's origin in its local space.
                doll.SetState(DollState.Catched);
                theDoll.transform.SetParent(m_transform);
                theDoll.transform.localPosition = new Vector3(0, -0.8f, 0f);
                m_catchedList.Add(doll);
                m_iCurGrabItem++;

                // Halving happens before the lift math, so it shrinks both the damage dealt and
                // the rise budget.
                if (Singleton<BuffManager>.Instance.HasBuff(BuffType.HandAttackDown))
                {
                    m_fCurAttack /= 2;
                }

                if (Singleton<BuffManager>.Instance.HasBuff(BuffType.Gold))
                {
                    MonoSingleton<DollManager>.Instance.GetGoldBuffExGold(doll.transform.position);
                }
                m_collder.enabled = false;
                // Here distance is the height left to rise. m_fMax is the larger of
                // attack/distance and hp/distance, and the rise budget is attack/m_fMax. If attack
                // is at least hp the budget is the full distance; otherwise, e.g. distance 3,
                // attack 50, hp 100, m_fMax is 33.3 and the doll is dropped after 1.5 units,
                // having taken 50.
                float distance = (m_fFingerMaxHeight - m_transform.position.y);
                //爪子的最大扣血量
                BigValue tmp = doll.GetHp();
                BigValue fmax1 = (m_fCurAttack / distance);
                BigValue fmax2 = (tmp / distance);
                m_fMax = (fmax1 > fmax2) ? fmax1 : fmax2;
                BigValue hundret = 100 * m_fCurAttack / tmp;
                // The BigValue's inner value is turned into a float through its text form.
                m_fMoveMaxHeight =float.Parse((m_fCurAttack / m_fMax).m_innerValue.ToString());

                // The factor follows attack/hp: 100*attack/hp of 50 gives 0.5, and anything under
                // 20 is raised to 0.2; at or above BigValue.s_limit, or with hp at most
                // BigValue.s_one, it is 0.8.
                if (hundret >= BigValue.s_limit || tmp <= BigValue.s_one)
                {
                    m_fSpeedDownRadio = 0.8f;
                }
                else
                {
                    m_fSpeedDownRadio = Mathf.Clamp((float.Parse(hundret.m_innerValue.ToString()) / 100), 0.2f, 0.8f);
                }
                // Holding runs its timer before Catching starts the lift.
                SetState(HandState.Holding);

                //是否得到炸弹buff
                if (Singleton<BuffManager>.Instance.HasBuff(BuffType.Bomb))
                {
                    // The bomb gets 30% of the hand's level attack, unaffected by HandAttackDown.
                    GameObject ob = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Bomb"));
                    ob.transform.position = doll.transform.position;
                    Bomb bomb = ob.GetComponent<Bomb>();
                    bomb.Init(m_fOrigineAttack * 0.3f);
                }
            }
        }
    }
}
