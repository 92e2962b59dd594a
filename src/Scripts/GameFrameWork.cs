/*
 * Acts as the scene's central controller, linking persistent data, UI panels, the doll board and
 * the player's pointer input. Init must run first: it starts the singleton managers in a fixed
 * order, loads prefabs, finds named scene objects, and sets up the background shader bounds and
 * the machine skin. Each frame, Update drives timers, the message queue, the background scroll and
 * the deadline blink, and handles dragging compose items onto a sell zone or onto another item. A
 * round runs StartGame, then EndGame (which can offer one relive), then PrepareJumpToSettle and
 * the settle panel, and finally SettleEnd. Pausing is reference counted, and buff callbacks are
 * forwarded to the main panel and visual effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using DaldeTro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SyviBex;

using RalriDor;
/// <summary>
/// Reached through MonoSingleton&lt;GameFrameWork&gt;.Instance by the panels, managers and buff
/// system that call back into it.
/// </summary>
public class GameFrameWork : MonoSingleton<GameFrameWork> {

	//在游戏中调试游戏参数

	//全局变量
	GameState m_State;

	/// <summary>
	/// Item the player is dragging; set on mouse down only when CanDrag allows it, and cleared on
	/// mouse up, on sale or merge, and in StartGame.
	/// </summary>
	ComposeItem m_CurItem;

	/// <summary>
	/// World-space floating text prefab loaded from Resources in Init; CreateFlyText instantiates a
	/// fresh copy each call.
	/// </summary>
	GameObject m_FlyText;

	/// <summary>
	/// Prefab loaded in Init and instantiated on demand by CreateLevelUpHand.
	/// </summary>
	GameObject m_handLevelUp;

	/// <summary>
	/// Obtained from UIControlManager in Init; UpdatePerFiveFrame calls it every few frames, so
	/// Init must have run before the first Update.
	/// </summary>
	BannerPanel m_bannerPanel;

	/// <summary>
	/// Obtained in Init and used by most methods below, including the buff callbacks, the settle
	/// flow and RefreshBuyButton, so none of them work before Init.
	/// </summary>
	MainPanel m_mainPanel;

    #region  UI

    public Camera UICamera
    {
        // Looks the camera up by scene name on first access and caches it; because Unity's null
        // check also matches destroyed objects, a destroyed camera is looked up again.
        get
        {
            if (m_uiCamera == null)
            {
                m_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            }

            return m_uiCamera;
        }
    }

    /// <summary>
    /// UI floating text prefab and the canvas transform copies are parented to; both are filled in
    /// Init.
    /// </summary>
    GameObject m_uiFlyTextPrefab;
    Transform m_uiFlyTextRoot;
    Camera m_uiCamera;
    #endregion

    /// <summary>
    /// Counts games since the last chance to offer each ad; ChangeAdsTime resets a counter to 0
    /// when it reaches its configured interval and adds to it only above level 6.
    /// </summary>
    int m_iAdsGetRareProgress = 1;
    int m_iAdsTryClawProgress = 1;

    public void OnStart() {
	}

	/// <summary>
	/// The order matters: logging and the message queue come first, then time verification, config
	/// before DataManager.Load, data before items, and items before the UI panels, which read both.
	/// </summary>
	protected override void Init() {
		base.Init();
		//一定要的初始化步骤
		//初始化日志模块
		HDebugLogger.Init();
		//初始化MessageQueueManager
		Singleton<MessageQueueManager>.Instance.Init();
		//获取当前时间
		Singleton<VerifyManager>.Instance.CheckTime();

		//初始化
		m_handLevelUp = Resources.Load<GameObject>("HandLevelUp");
		m_FlyText = Resources.Load<GameObject> ("FlyText");

		//金币、宝石、勾票
		if (GameObject.Find("AddMoneyBtn") != null) {
			// These debug buttons exist only in some scenes, so each handler is wired only when
			// GameObject.Find returns an object.
			EventTriggerListener.Get(GameObject.Find("AddMoneyBtn")).onClick = AddMoney;
		}

		if (GameObject.Find("AddChip") != null) {
			EventTriggerListener.Get(GameObject.Find("AddChip")).onClick = AddChip;
		}

		//删除所有数据
		if (GameObject.Find("Delete") != null) {
            EventTriggerListener.Get(GameObject.Find("Delete")).onClick = DeleteAll;
		}

        //config数据初始化
        Singleton<JsonConfigManager>.Instance.Initialize();

		//数据初始化, 使用前必须初始化
		Singleton<DataManager>.CreateInstance();
		// Load reads the saved data and Adapt runs right after it, before any other manager reads
		// values.
		Singleton<DataManager>.Instance.Load();
		Singleton<DataManager>.Instance.Adapt();

		//改造信息初始化
		Singleton<EnhanceManager>.CreateInstance();

		//物品初始化, 使用前必须初始化
		Singleton<ItemsManager>.Instance.CreateAllItem();

		//ui
		m_bannerPanel = (BannerPanel )Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Banner);
		// JumpToPanel returns a general panel type, so the result is cast to the concrete panel
		// whose methods are used here.
		m_mainPanel = (MainPanel )Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Main);

		// Puts the main panel in its between-rounds layout; StartGame reverses this with HideLevel
		// and ShowCurrentLevel.
		m_mainPanel.ShowLevel ();
		m_mainPanel.HideCurrentLevel ();

		// Needs both ItemsManager.CreateAllItem and m_mainPanel, which is why it comes after both.
		RefreshBuyButton ();

		//检查物品合成信息
		Singleton<MissionManager>.Instance.CheckNull();

		//Tips系统
		Singleton<TipsManager>.Instance.InitCheck ();

        //打开气泡窗口
        Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Bubble);

		MonoSingleton<AudioManager>.Instance.PlayBGM (BGMType.BGM_Game);
		//设置时间从整分钟开始
		if (Singleton<DataManager>.Instance.GetEarnPerMinute () == BigValue.s_zero) {
			DateTime now = Singleton<VerifyManager>.Instance.GetNowTime ();
			int offsetSecond = -now.Second;
			Singleton<DataManager>.Instance.m_catEarnLastGetTime = now.AddSeconds (offsetSecond);
		}

        // The canvas that every UI floating text is parented to in CreateUIFlyText.
        m_uiFlyTextRoot = GameObject.Find("DollClient/FlyTextCanvas").transform;
        m_uiFlyTextPrefab = Resources.Load<GameObject>("UIFlyText");


        // Resets both ad counters so each session starts them at 1.
        m_iAdsGetRareProgress = 1;
        m_iAdsTryClawProgress = 1;

        //渲染背景相关
        Vector2 screenSize = CommonMethod.GetScreenSize();

        // Turns the two corner markers into 0–1 screen fractions for the shader; for example, on a
        // 1080-wide screen a left corner at x 108 gives _MinX 0.1.
        m_FishBGMat = GameObject.Find("Sprites/FishBG").GetComponent<SpriteRenderer>().material;
        var ld = GameObject.Find("Sprites/LeftDown").transform;
        var ru = GameObject.Find("Sprites/RightUp").transform;

        var ldp = Camera.main.WorldToScreenPoint(ld.position);
        var rup = Camera.main.WorldToScreenPoint(ru.position);

        m_FishBGMat.SetFloat("_MinX", ldp.x / screenSize.x);
        m_FishBGMat.SetFloat("_MaxX", rup.x / screenSize.x);
        m_FishBGMat.SetFloat("_MinY", ldp.y / screenSize.y);
        m_FishBGMat.SetFloat("_MaxY", rup.y / screenSize.y);

        //主题相关
        m_topPic = GameObject.Find("Sprites/Machine").GetComponent<SpriteRenderer>();
        m_bottomPic = GameObject.Find("Sprites/BottomFrame").GetComponent<SpriteRenderer>();
        m_machineBGPic = GameObject.Find("Sprites/MachineBG").GetComponent<SpriteRenderer>();
        m_backgroundColorPicList.Clear();
        m_backgroundColorPicList.Add(GameObject.Find("Sprites/BottomBG").GetComponent<SpriteRenderer>());
        m_backgroundColorPicList.Add(GameObject.Find("Sprites/BottomBG_left").GetComponent<SpriteRenderer>());
        m_backgroundColorPicList.Add(GameObject.Find("Sprites/BottomBG_rigth").GetComponent<SpriteRenderer>());
        m_fishBG = GameObject.Find("Sprites/FishBG").GetComponent<SpriteRenderer>();
        RefreshMachineSprite();

        // The scene must hold objects named "New Sprite (0)" up to "New Sprite (8)", because
        // DeadLineUpdate and StopDeadlineTwinkle index the list by s_iDeadlineCount.
        m_bIsDying = false;
        var count = s_iDeadlineCount;
        m_deadlineList.Clear();
        for (int i = 0; i < count; i++)
        {
            m_deadlineList.Add(GameObject.Find("DeadLine/GameObject/New Sprite (" + i.ToString() + ")").GetComponent<SpriteRenderer>());
        }
        m_dyingMask = GameObject.Find("Sprites/dyingMask").GetComponent<SpriteRenderer>();

        // Starts the real-time clock that SettleEnd uses to space out saves.
        m_fLastSaveTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Background material kept from Init; Update writes its scroll offset every frame.
    /// </summary>
    Material m_FishBGMat;
    /// <summary>
    /// Sets the background scroll speed in units per second; the FrozenHand buff slows it and
    /// restores it.
    /// </summary>
    void ChangeFishBGSpeed(float s)
    {
        m_fYSpeed = s;
    }

  
    /// <summary>
    /// Creates a world-space floating text with no parent; the int overload only converts the value
    /// to text.
    /// </summary>
    public void CreateFlyText(int value, Vector3 pos, MoneyType type) {
		
		GameObject obj = Instantiate (m_FlyText);
		FlyingText flyText = obj.GetComponent<FlyingText> ();
		flyText.DataInit (value.ToString(), pos, type);

	}

	public void CreateFlyText(string value, Vector3 pos, MoneyType type) {

		GameObject obj = Instantiate (m_FlyText);
		FlyingText flyText = obj.GetComponent<FlyingText> ();
		flyText.DataInit (value, pos, type);

	}


    /// <summary>
    /// The UI copy is parented to the fly-text canvas and played immediately; this overload passes
    /// true as DataInit's second argument, while the string overload passes false.
    /// </summary>
    public void CreateUIFlyText(int value, Vector3 pos, MoneyType type)
    {

        GameObject obj = Instantiate(m_uiFlyTextPrefab);
        obj.transform.SetParent(m_uiFlyTextRoot);
        UIFlyText flyText = obj.GetComponent<UIFlyText>();
        flyText.DataInit(value.ToString(), true, pos, type);
        flyText.Play();
    }

    /// <summary>
    /// MoneyType defaults to Coin when the caller does not give one.
    /// </summary>
    public void CreateUIFlyText(string value, Vector3 pos, MoneyType type = MoneyType.Coin)
    {

        GameObject obj = Instantiate(m_uiFlyTextPrefab);
        obj.transform.SetParent(m_uiFlyTextRoot);
        UIFlyText flyText = obj.GetComponent<UIFlyText>();
        flyText.DataInit(value, false, pos, type);
        flyText.Play();
    }



    private void AddPower(int value)
    {
        Singleton<DataManager>.Instance.AddValue(ValueType.Power, value);
    }

    /// <summary>
    /// Asserts there is enough power before deducting it; the stored value is cast to int for the
    /// comparison.
    /// </summary>
    private void ReducePower(int value) {
        int temp = (int)Singleton<DataManager>.Instance.Get(ValueType.Power);
        HDebug.Assert(temp >= value, "扣体力出错！！！");
        Singleton<DataManager>.Instance.ReduceValue(ValueType.Power, value);
    }

  



    List<SpriteRenderer> m_deadlineList = new List<SpriteRenderer>();
   
    /// <summary>
    /// Must match the number of deadline sprites found in Init.
    /// </summary>
    static int s_iDeadlineCount = 9;
    /// <summary>
    /// Despite its name this is a float that moves between -1 and 1 while the deadline is blinking.
    /// </summary>
    float m_iDeadlineTimer = 1.0f;
    /// <summary>
    /// Resting deadline colour, which is also the base that DeadLineUpdate scales its green and
    /// blue channels from.
    /// </summary>
    Color m_deadlineColor = new Color(1, 1, 1, 0.6f);
    Color m_dyingMaskColor = new Color(1, 0, 0, 0.24f);

    /// <summary>
    /// Raycasts every EventSystem raycaster at the mouse position; any hit means the pointer is
    /// over UI, so Update ignores that press for item picking.
    /// </summary>
    public static bool IsPointerOverGameObject() {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.pressPosition = Input.mousePosition;
        eventData.position = Input.mousePosition;

        List<RaycastResult> list = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, list);
        return list.Count > 0;
    }

    List<SpriteRenderer> m_backgroundColorPicList = new List<SpriteRenderer>();
    
    /// <summary>
    /// Deadline blink, server time, throttled updates, the background scroll and messages run every
    /// frame, even when paused; only the game timers, buffs and doll updates below depend on the
    /// pause state.
    /// </summary>
    void Update() {
        DeadLineUpdate();

        //更新服务器时间
        Singleton<ServerTimeCenter>.Instance.Update();

        //使整个变化频率减小
        UpdatePerFiveFrame();


        //鱼背景
        m_fOffsetY = (m_fOffsetY + m_fYSpeed * Time.deltaTime) % 1;
        m_FishBGMat.SetFloat("_OffsetY", m_fOffsetY);


        //消息处理

        Singleton<MessageQueueManager>.Instance.Update();


        //处理物品Buff

		if (Time.realtimeSinceStartup - m_ftime > 1)
		{
			Singleton<ItemsManager>.Instance.CheckBoardEffect();
			m_ftime = Time.realtimeSinceStartup;
		}
        //View层Timer的更新频率同游戏运行状态无关
        InnerTimerHelper.Update(Singleton<TimerManager>.Instance);

        //游戏中的Timer更新频率同游戏运行状态相关
        if (m_State != GameState.Pause)
        {
            // Game timers, buff ticks and doll updates stop while paused, which freezes the round.
            InnerTimerHelper.Update(Singleton<GameTimerManager>.Instance);
            //处理物品Buff
            Singleton<BuffManager>.Instance.Tick(Time.deltaTime);
            MonoSingleton<DollManager>.Instance.UpdateAllItems();
        }

        // A press starts a drag only when it is not over UI and the physics ray hits a draggable
        // ComposeItem.
        if (Input.GetMouseButtonDown(0) && !IsPointerOverGameObject())
        {

            Vector2 pos = Input.mousePosition;
            ray = Camera.main.ScreenPointToRay(pos);
            if (Physics.Raycast(ray, out hit))
            {
                ComposeItem temp = hit.transform.GetComponent<ComposeItem>();
                if (temp != null && temp.CanDrag()) {
                    m_CurItem = temp;
                }
            }
        }

		if (Input.GetMouseButton (0)&&m_CurItem!=null) {
			Vector3 pos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			// Depth is fixed at -0.2 while dragging, so the item stays at one z however the camera
			// projects the mouse position.
			pos.z = -0.2f;
			m_CurItem.transform.position = pos;
		}

        if (Input.GetMouseButtonUp(0)) {
            Vector2 pos = Input.mousePosition;
            ray = Camera.main.ScreenPointToRay(pos);

            // All colliders under the pointer are collected; the loop goes through them in the
            // order Physics.RaycastAll returns them.
            hits = Physics.RaycastAll(ray);

            if (hits.Length > 0 && m_CurItem != null)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].transform.CompareTag("Sell"))
                    {
                        // At levels below 6 with at most 5 valid items, the sale waits for
                        // confirmation; the item moves to m_exItem because m_CurItem is cleared,
                        // and the return skips the rest of the drop handling.
                        if ((int)Singleton<DataManager>.Instance.Get(ValueType.Level) < 6 && Singleton<ItemsManager>.Instance.GetVaildItem().Count <= 5)
                        {
                            MessageBoxPanel panel = Singleton<UIControlManager>.Instance.JumpToPanel<MessageBoxPanel>(PanelType.MessageBox);
                            m_exItem = m_CurItem;
                            m_CurItem = null;
                            Vector3 sellPos = hits[i].transform.position;
                            panel.SetMessage("本次出售后，勾爪数量少于可出战数量，会导致通关变得困难，是否仍要出售?",
                                () =>
                                {
                                    SellItem(m_exItem, sellPos);
                                }, () =>
                                {
                                    // On cancel, the held item is refreshed and released, so no
                                    // stale reference stays in m_exItem.
                                    if (m_exItem != null)
                                    {
                                        m_exItem.Refresh();
                                    }
                                    m_exItem = null;
                                });
                            return;
                        } else { 
                            SellItem(m_CurItem, hits[i].transform.position);
                        }
                    }

                    // Dropping onto any other ComposeItem tries a merge and ends the drop; the
                    // dragged item's own collider is skipped by the equality check.
                    ComposeItem temp = hits[i].transform.GetComponent<ComposeItem>();

                    if (temp != null) {
                        if (temp == m_CurItem) continue;

                        DealItem(m_CurItem, temp);

                        m_CurItem = null;
                        return;
                    }
                }

                // If no item was hit directly, the first item within 0.5 units (squared distance
                // under 0.25) is used; for example, a 0.3 by 0.3 offset gives 0.18, which counts.
                List<ComposeItem> list = Singleton<ItemsManager>.Instance.GetAllItem();

                for (int i = 0; i < list.Count; i++) {
                    if (list[i] != m_CurItem && CommonMethod.SqrDistance(m_CurItem.transform.position, list[i].transform.position) < 0.25f)
                    {

                        DealItem(m_CurItem, list[i]);

                        m_CurItem = null;
                        return;
                    }
                }
            }
            // A drop with no target calls Refresh on the item before the drag ends.
            if (m_CurItem != null)
            {
                m_CurItem.Refresh();
            }
			m_CurItem = null;
		}
    }
    float m_fOffsetY;


    /// <summary>
    /// ItemsManager.SellItem returns the sold item's level, or zero or less when nothing was sold;
    /// the player earns level × 200 coins, so level 3 pays 600.
    /// </summary>
    void SellItem(ComposeItem item, Vector3 pos)
    {
        if (item == null)
        {
            Debug.LogError("出售出问题了,item为null");
            return;
        }
        int soldLevel = Singleton<ItemsManager>.Instance.SellItem(item);
        if (soldLevel > 0)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Coin);
            Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, soldLevel * 200);
            CreateUIFlyText(soldLevel * 200, pos, MoneyType.Coin);

        }
        else {
            // A refused sale of a max-level item shows a bubble message, closes the sale button
            // and refreshes the item; other refusals do nothing here.
            if (item.GetLevel() == Singleton<ItemsManager>.Instance.GetMaxLevel())
            {
                BubblePanel bubblePanel = Singleton<UIControlManager>.Instance.GetPanel<BubblePanel>(PanelType.Bubble);
                m_mainPanel.OpenSaleBtn(false);
                bubblePanel.ShowBubble(BubbleType.RubbishBin, "无法出售最高等级的勾爪");
                item.Refresh();
            }

        }
    }

    /// <summary>
    /// Only same-level pairs at levels below 6 with at most 5 valid items need confirmation; any
    /// other pair goes straight to ItemsManager.DealItems.
    /// </summary>
    void DealItem(ComposeItem item1, ComposeItem item2)
    {
        if (Singleton<DataManager>.Instance.Get(ValueType.Level) < 6 && Singleton<ItemsManager>.Instance.GetVaildItem().Count <= 5 && item1.GetLevel() == item2.GetLevel())
        {
            MessageBoxPanel panel = Singleton<UIControlManager>.Instance.JumpToPanel<MessageBoxPanel>(PanelType.MessageBox);
            panel.SetMessage("本次合成后，勾爪数量少于可出战数量，会导致通关变得困难，是否仍要合成?",
                () =>
                {
                    Singleton<ItemsManager>.Instance.DealItems(item1, item2);
                }, () => {
                    // On cancel only the dragged item is refreshed, because the target was never
                    // moved.
                    if (item1 != null)
                    {
                        item1.Refresh();
                    }
                });
        }
        else {
            Singleton<ItemsManager>.Instance.DealItems(item1, item2);
        }
    }


    #region GameUpdate
    /// <summary>
    /// Runs when more than 5 frames have passed since the last run, so about every sixth frame;
    /// with m_iFrameCount at 0, frame 6 is the first to trigger.
    /// </summary>
    void UpdatePerFiveFrame() {
        int framecount = Time.frameCount;

        if (framecount - m_iFrameCount > 5) {
            m_iFrameCount = framecount;

            //首先后台帮顶栏进行push新消息的操作
            m_bannerPanel.UpdateByFramework();

            Singleton<TimeDataManager>.Instance.Update();
        }
    }
    #endregion

    //-------------------------新手引导---------------------
    /**
     * 设置游戏流程
     */ 
    void SetGameState(GameState state)
    {
        // Only a real change is recorded; setting the current state again does nothing.
        if (m_State != state)
        {
            m_State = state;
            switch (state)
            {
                case GameState.Waiting:
                    break;
                case GameState.Running:
                    break;
                case GameState.Pause:
                    break;
            }
        }
    }

    public GameState GetGameState() {
        return m_State;
    }

    /// <summary>
    /// Count of open pause requests; the first saves the state to restore, and only the matching
    /// last release restores it.
    /// </summary>
    int m_iPauseCount;
    public void SetGamePause(bool b) {
        if (b)
        {
            // For example, two panels pausing in turn take the count to 2; closing one leaves it
            // at 1 and still paused, and closing the other restores m_PreState.
            m_iPauseCount++;
            if (m_iPauseCount == 1)
            {
                m_PreState = m_State;
                SetGameState(GameState.Pause);
            }
        }
        else {
            m_iPauseCount--;
            HDebug.Assert(m_iPauseCount > -1, "m_iPauseCount Error");
            if (m_iPauseCount == 0)
            {
                SetGameState(m_PreState);
            }
        }
    }

    public Vector3 GetComposeScreenPos() {
        // Projects the world position of item ID 6 to screen coordinates with the main camera.
        return Camera.main.WorldToScreenPoint(Singleton<ItemsManager>.Instance.GetItemFromID(6).transform.position);
    }

    /**
     * 开始引导
     */ 
    public void StartGuide()
    {
        SetGameState(GameState.Waiting);
    }

    /**
     * 结束引导
     */ 
    public void EndGuide()
    {
        SetGameState(GameState.Running);
    }
    //-------------------------新手引导---------------------
    /**
     * 开始游戏函数
     */ 
    public void StartGame()
    {
        // Any item still being dragged is refreshed and dropped before the round begins.
        if (m_CurItem != null)
        {
            m_CurItem.Refresh();
        }
        m_CurItem = null;
        // Costs power up front; PrepareJumpToSettle refunds the same amount on a win.
        ReducePower(CommonValues.m_iPowerCosume);
        m_bIsPlaying = true;
        m_iReliveCount = 0;
        int level = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
        // Total prize grows with level: level 5 gives 400 + 50 = 450.
        BigValue allprize = 400 + 10 * level;
        // The rare-doll guide step is checked before the upgrade-claw step, and a normal game
        // starts only when neither guide is at its StartGame step.
        if (Singleton<PlayerGuide>.Instance.GetCurStep<RareDollGuideStep>(GuideType.RareDollGuide) == RareDollGuideStep.StartGame)
        {
            MonoSingleton<DollManager>.Instance.StartGuideGame(allprize, true);
        }
        else if (Singleton<PlayerGuide>.Instance.GetCurStep<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide) == UpgradeClawGuideStep.StartGame)
        {
            MonoSingleton<DollManager>.Instance.StartGuideGame(allprize, false);
        }
        else
        {
            MonoSingleton<DollManager>.Instance.StartGame(allprize);
        }
        // Runs after DollManager has started so it can read AdsClawLevel and AdsRareNum for this
        // round.
        ChangeAdsTime(level);


        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_GameBegin);

        m_mainPanel.HideLevel();
        m_mainPanel.ShowCurrentLevel();
        SetGameState(GameState.Running);

        // Each guide is moved past its StartGame step; Step is called for all three guides
        // whatever their current step.
        Singleton<PlayerGuide>.Instance.Step<BasicGuideStep>(GuideType.BasicGuide, BasicGuideStep.StartGame);
        Singleton<PlayerGuide>.Instance.Step<RareDollGuideStep>(GuideType.RareDollGuide, RareDollGuideStep.StartGame);
        Singleton<PlayerGuide>.Instance.Step<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.StartGame);
    }

    /// <summary>
    /// 改变广告出现的时间
    /// </summary>
    /// <param name="level"></param>
    private void ChangeAdsTime(int level) {

        // Each ad is Watched when used this round and Appear when offered; both conditions cannot
        // hold at once, since Appear needs the used value to be 0.
        AdvState richerProgressstate = AdvState.None;
        AdvState clawState = AdvState.None;

        if (MonoSingleton<DollManager>.Instance.AdsClawLevel != 0)
        {
            //使用了猫爪
            Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.AdsTryClaw, 1);
            clawState = AdvState.Watched;
        }
        // With an interval of 3, a counter at 1 above level 6 becomes 2 and then 3; the next game
        // reaches 3, may offer the ad, resets to 0 and then increments to 1.
        if (m_iAdsTryClawProgress >= CommonValues.s_iAdsTryClawInterval)
        {
            //出现猫爪，对于猫爪，只有把进度走满之后才会让猫爪一直等着
            if (MonoSingleton<DollManager>.Instance.AdsClawLevel == 0 && Singleton<DataManager>.Instance.Get(ValueType.AdsTryClaw) > 0)
            {
                clawState = AdvState.Appear;
            }
            m_iAdsTryClawProgress = 0;
        }
        if (MonoSingleton<DollManager>.Instance.AdsRareNum != 0)
        {
            //猫动了
            Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.AdsGetRareDoll, 1);
            richerProgressstate = AdvState.Watched;
        }
        if (m_iAdsGetRareProgress >= CommonValues.s_iAdsGetRareInterval)
        {
            //本局可以触发一次
            if (MonoSingleton<DollManager>.Instance.AdsRareNum == 0 && Singleton<DataManager>.Instance.Get(ValueType.AdsGetRareDoll) > 0 && Singleton<DataManager>.Instance.Get(ValueType.LastRareDollNum) > 0)
            {
                richerProgressstate = AdvState.Appear;
            }
            m_iAdsGetRareProgress = 0;
        }

        // At level 6 and below the counters stay where they are, so a new offer never becomes due.
        if (level > 6)
        {
            m_iAdsTryClawProgress++;
            m_iAdsGetRareProgress++;
        }

        Singleton<ReportManager>.Instance.Report(ReportType.GameStart, new Stage(level), richerProgressstate, clawState);
    }

    /// <summary>
    /// Progress must have reached the interval and the daily quota from TimeDataManager must be
    /// above zero.
    /// </summary>
    public bool CheckAdsClawProgress() {
        if (m_iAdsTryClawProgress >= CommonValues.s_iAdsTryClawInterval && Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.AdsTryClaw) > 0)
        {
            return true;
        }
        return false;
    }

    public bool CheckAdsRareProgress()
    {
        if (m_iAdsGetRareProgress >= CommonValues.s_iAdsGetRareInterval && Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.AdsGetRareDoll) > 0 && Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.LastRareDollNum) > 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// 游戏结束
    /// </summary>
    /// <param name="win">游戏胜负</param>
    public void EndGame(bool win)
    {
        // Ignored unless a round is running, so repeated or late calls after Waiting is set do
        // nothing.
        if (m_State != GameState.Running)
            return;
        // The relive is counted as soon as the panel opens, so with m_iMaxRelive at 1 a second
        // loss always goes to settlement.
        if (!win && m_iReliveCount < m_iMaxRelive)       //玩家失败，可复活，停止娃娃的活动
        {
            SetGameState(GameState.Waiting);
            MonoSingleton<DollManager>.Instance.StopBoard();

            RelivePanel panel = Singleton<UIControlManager>.Instance.JumpToPanel<RelivePanel>(PanelType.Relive);
            panel.SetInfo(() =>
            {
            //重置爪子的位置
            MonoSingleton<DollManager>.Instance.ResetBoard(true);
                // The board is reset first and Running returns after a 500-unit delay on the game
                // timer, which only advances while not paused.
                Singleton<GameTimerManager>.Instance.AddTimer(500, (int seq) =>
                {
                    SetGameState(GameState.Running);
                }, this);
            }, () =>
            {
                PrepareJumpToSettle(false);
            });

            m_iReliveCount++;
            return;
        }

        PrepareJumpToSettle(win);
    }

    /// <summary>
    /// Buffs are cleared and the board stopped before rewards, and the level is read before the win
    /// increment, so reporting, the boss lookup and the settle panel all use the level just played.
    /// </summary>
    private void PrepareJumpToSettle(bool win)
    {
        Singleton<BuffManager>.Instance.ClearAllBuff();
        m_mainPanel.RemoveAllBuff();
        //做一些基础的统计
        Singleton<DataManager>.Instance.AddRewardNum();

        SetGameState(GameState.Waiting);
        MonoSingleton<DollManager>.Instance.StopBoard();
        MonoSingleton<DollManager>.Instance.ImageOnDragEnd();
        MonoSingleton<DollManager>.Instance.AdsClawLevel = 0;

        int oldLevel = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
        if (win)
        {
            //上报
            Singleton<ReportManager>.Instance.Report(ReportType.GameSettle, new Stage(oldLevel), new Amount<double>(MonoSingleton<DollManager>.Instance.GetTotalGold().m_innerValue), ResultFlag.Success);


                Singleton<DataManager>.Instance.AddValue(ValueType.Level, 1);

            // A win refunds the power spent in StartGame, so only losses cost power.
            Singleton<DataManager>.Instance.AddValue(ValueType.Power, CommonValues.m_iPowerCosume);
			//上报体力增减
			Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Power, new Amount<int>(CommonValues.m_iPowerCosume), GainFlag.Game);

            levelItem item = ConfigFinder<levelItem>.Find((uint)oldLevel);
            //10关的尾数。发芯片
            if (item.isboss == 1)
            {
                Singleton<DataManager>.Instance.AddValue(ValueType.MachineChipsNum, 1);
				//上报机械心芯片增减
				Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.MachineChip, new Amount<int>(1), GainFlag.Game);
				Singleton<TipsManager>.Instance.MachineChange ();
			}

            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_GameWin);
        }
        else
        {
            //上报
            Singleton<ReportManager>.Instance.Report(ReportType.GameSettle, new Stage(oldLevel), new Amount<double>(MonoSingleton<DollManager>.Instance.GetTotalGold().m_innerValue), ResultFlag.Failed);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_GameFailed);
        }

        JumpToSettlePanel(win, oldLevel);
    }
    /// <summary>
    /// 跳转到结算界面，要传递数据
    /// </summary>
    /// <param name="isWin">是否胜利</param>
    /// <param name="currentLevel">当前关卡</param>
    void JumpToSettlePanel(bool isWin, int currentLevel)
    {
        // The values repeat PrepareJumpToSettle's rewards: refunded power only on a win, and one
        // chip only on a boss-level win.
        SettlePanelMessage info = new SettlePanelMessage();
        levelItem item = ConfigFinder<levelItem>.Find((uint)currentLevel);

        info.isWin = isWin;
        info.currentLevel = currentLevel;
        info.powerNum = isWin ? CommonValues.m_iPowerCosume : 0;
        info.machineChipNum = (isWin && item.isboss == 1) ? 1 : 0;
        info.clawsChipNum = MonoSingleton<DollManager>.Instance.GetNewPieces();
        info.awardProcess = Singleton<DataManager>.Instance.GetNewRewardEnergy();
        info.goldEarn = MonoSingleton<DollManager>.Instance.GetTotalGold();
        info.dollsKeyList = MonoSingleton<DollManager>.Instance.GetNewDolls();


        Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Settle, info);
    }  
    /// <summary>
    /// 结算界面结束，调转到主界面
    /// </summary>
    public void SettleEnd()
    {
        // m_bIsPlaying stays true through the settle screen and is cleared only here.
        m_bIsPlaying = false;
        MonoSingleton<DollManager>.Instance.EndGame();
        m_mainPanel.SettleEnd();

        RefreshMachineSprite();
        // Saves here at most once every 1200 seconds of real time; pause and quit always save.
        if (Time.realtimeSinceStartup - m_fLastSaveTime > 1200f)
        {
            Singleton<DataManager>.Instance.Save();
            m_fLastSaveTime = Time.realtimeSinceStartup;
            Debug.LogError("DataManager.Instance.Save()");
        }
    }

    #region 数据保存
    /// <summary>
    /// Unity calls this when the app is backgrounded or resumed; both cases save.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        Singleton<DataManager>.Instance.Save();
    }

    public void OnApplicationQuit()
    {
        Singleton<DataManager>.Instance.Save();
    }
    #endregion

    /// <summary>
    /// Debug button handler that adds fixed amounts of money, diamonds and power.
    /// </summary>
    public void AddMoney(GameObject obj) {
        Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, 100000);
        Singleton<DataManager>.Instance.AddValue(ValueType.Diamond, 100000);
        Singleton<DataManager>.Instance.AddValue(ValueType.Power, 80);
    }

    /// <summary>
    /// Collects a chip only when EnhanceManager reports some are missing, then applies every GM
    /// grant.
    /// </summary>
    public void AddChip(GameObject obj)
    {
        var lackChipNum = Singleton<EnhanceManager>.Instance.GetLackOfChipNum();
        if (lackChipNum > 0)
        {
            Singleton<EnhanceManager>.Instance.GetChip();
        }
        GM();
    }

    /// <summary>
    /// Debug helper that maxes machines, unlocks all dolls and chips, finishes the guides, then
    /// adds money and diamonds and sets power to 80 rather than adding it.
    /// </summary>
    public void GM()
    {
        SetMachineMax();
        GetAllDolls();
        UnlockAllChip();
        SkipPlayerGuide();

        Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, 10000000);
        Singleton<DataManager>.Instance.AddValue(ValueType.Diamond, 100000);
        Singleton<DataManager>.Instance.SetValue(ValueType.Power, 80);
    }

    /// <summary>
    /// Walks every doll list in the config and adds each key not yet in dollkeylist, so owned dolls
    /// are not added twice.
    /// </summary>
    private void GetAllDolls()
    {
        var iterater = Singleton<JsonConfigManager>.Instance.DollsDic.GetEnumerator();
        while (iterater.MoveNext())
        {
            var dollInfo = iterater.Current.Value;
            int num = dollInfo.Count;
            for (int i = num - 1; i >= 0; --i)
            {
                int key = dollInfo[i].Key;
                if (!Singleton<DataManager>.Instance.dollkeylist.Contains(key))
                {
                    
                    MonoSingleton<DollManager>.Instance.AddNewDolls(key);
                }
            }
        }
    }
    private void SetMachineMax()
    {

        var machines = Singleton<JsonConfigManager>.Instance.m_machineIDList;
        var count = machines.Count;
        for (int i = 0; i < count; ++i)
        {
            var machineID = machines[i];
            // Every configured machine ID gets its own maximum level from config.
            var maxlevel = Singleton<JsonConfigManager>.Instance.GetMachineMaxLevelByID(machineID);
            Singleton<DataManager>.Instance.Set<int, int>(ValueType.MachineLV, machineID, maxlevel);
        }
        //这里因为设置了MachieLv而没有触发事件，需要手动触发一下。
        Singleton<MachineDataManager>.Instance.SelectMachineByKey(Singleton<JsonConfigManager>.Instance.GetMachineKeyFromIDLevel(1, 7));
    }

    private void UnlockAllChip()
    {
        var countOfLevel = Singleton<JsonConfigManager>.Instance.ClawsDic.Count;

        HDebug.Assert(countOfLevel > 0, "EnhanceLV JSON ERROR");
        // The last chip ID of the last claws level is the highest ID to unlock.
        int lastIDOfLevel = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[countOfLevel - 1];

        // IDs 0 through lastIDOfLevel inclusive are set to state 2; a last ID of 29 sets 30
        // entries.
        for (int i = 0, count = lastIDOfLevel + 1; i < count; ++i)
        {
            Singleton<DataManager>.Instance.Set(ValueType.ChipState, i, 2);
        }

        // The enhance level is set to the last claws level index, count minus one.
        var curChipLevel = Singleton<JsonConfigManager>.Instance.ClawsDic.Count - 1;
        Singleton<DataManager>.Instance.SetValue(ValueType.ClawsEnhanceLV, curChipLevel);
    }

    private void SkipPlayerGuide()
    {
        Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.BasicGuide);
        Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.EggGuide);
        Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.RareDollGuide);
        Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.UpgradeClawGuide);
        Singleton<PlayerGuide>.Instance.FinishGuide(GuideType.UpgradeMachineGuide);
    }
    public void DeleteAll(GameObject obj) {
        Singleton<DataManager>.Instance.DeleteAll();
    }

    BigValue m_lBuyMoney = 0;
    
    /// <summary>
    /// 徽标发出状态改变的时候需要调用此方法
    /// </summary>
    public void RefreshBuyButton()
    {
        int maxLevel = Singleton<ItemsManager>.Instance.GetMaxLevel();
        int buyLevel = maxLevel - 6 <= 0 ? 1 : maxLevel - 6;

        m_lBuyMoney = BigValue.EnhancePow(2, buyLevel) * 250;
        m_mainPanel.RefreshBuyButton(buyLevel, m_lBuyMoney);
    }

    /// <summary>
    /// Returns the price last computed by RefreshBuyButton, so it is stale until that method runs
    /// again.
    /// </summary>
    public BigValue GetBuyMoney()
    {
        return m_lBuyMoney;
    }

    #region 飞爪

    public GameObject CreateLevelUpHand()
    {
        return Instantiate(m_handLevelUp);
    }

    Dictionary<int, Sprite> m_BaseSprites = new Dictionary<int, Sprite>();

    /// <summary>
    /// Ignores level and loads the atlas on every call, always returning the same "Hand1" sprite.
    /// </summary>
    public Sprite GetBaseSprite1(int level)
    {

        return Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/HandSprites").GetSprite("Hand1");
    }
    /// <summary>
    /// Sprites are cached per level, so the config lookup and atlas load happen only the first time
    /// each level is asked for.
    /// </summary>
    public Sprite GetBaseSprite(int level)
    {
        if (!m_BaseSprites.ContainsKey(level))
        {
            var parameter = Singleton<JsonConfigManager>.Instance.HandDic[level];
            m_BaseSprites[level] = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/HandSprites").GetSprite(parameter.BaseIcon);
        }
        return m_BaseSprites[level];
    }

    Dictionary<int, Sprite> m_HandSprites = new Dictionary<int, Sprite>();

    /// <summary>
    /// Same per-level caching as GetBaseSprite, but keyed into ClawsDic and its handBaseIcon.
    /// </summary>
    public Sprite GetArmSprite(int level)
    {
        if (!m_HandSprites.ContainsKey(level))
        {
            var parameter = Singleton<JsonConfigManager>.Instance.ClawsDic[level];
            m_HandSprites[level] = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/HandSprites").GetSprite(parameter.handBaseIcon);
        }
        return m_HandSprites[level];
    }

    #endregion

    #region 当娃娃抓到时触发

    public void OnDollCatched()
    {
        m_mainPanel.OnDollCatched();
    }
    #endregion

    #region 金币飞行效果
    /// <summary>
    /// Loads the prefab from Resources on every call and flies from the given start point to the
    /// banner's gold position over the given time.
    /// </summary>
    public void FlyGoldEffect(Vector3 start, float time = 0.5f)
    {
        BannerPanel bannerPanel = Singleton<UIControlManager>.Instance.GetPanel<BannerPanel>(PanelType.Banner);
        Vector3 end = bannerPanel.GetGoldEndPos();
        GameObject obj = Instantiate(Resources.Load<GameObject>("GoldFlyEffect"));
        GoldFlyEffect effect = obj.GetComponent<GoldFlyEffect>();
        effect.Init(start, end, time);
    }
    #endregion

    #region 清算中

    /// <summary>
    /// True from StartGame until SettleEnd, including the whole settle screen.
    /// </summary>
    private bool m_bIsPlaying;

    public bool IsPlaying()
    {
        return m_bIsPlaying;
    }

    #endregion
    

    #region 明日存档

    float m_fLastSaveTime = 0;

    #endregion

    #region 死亡线闪烁


    /// <summary>
    /// 下落变化速度
    /// </summary>
    float m_fYSpeed = -0.3f;

    #region Buff系统

    /// <summary>
    /// Number of active FrozenHand buffs, so pitch and scroll speed come back only when the last
    /// one is removed.
    /// </summary>
    private int m_iMusicCount;

    #endregion

    /// <summary>
    /// 之前状态
    /// </summary>
    GameState m_PreState = GameState.Running;

    /// <summary>
    /// 最大复活次数
    /// </summary>
    int m_iMaxRelive = 1;

    /// <summary>
    /// 复活次数
    /// </summary>
    int m_iReliveCount;

	Ray ray;

	RaycastHit hit;

    RaycastHit[] hits;

	/// <summary>
	/// Real-time stamp of the last board-effect check in Update.
	/// </summary>
	float m_ftime;

	/// <summary>
	/// Frame number of the last UpdatePerFiveFrame run.
	/// </summary>
	int m_iFrameCount;

    bool m_bIsDying;

    SpriteRenderer m_dyingMask;
    SpriteRenderer m_topPic;
    SpriteRenderer m_bottomPic;
    SpriteRenderer m_machineBGPic;
    SpriteRenderer m_fishBG;
    /// <summary>
    /// Starts at 0, so the first RefreshMachineSprite applies the skin unless the machine ID is
    /// itself 0.
    /// </summary>
    int m_iCurrentMachineSkinID;
    /// <summary>
    /// Holds the dragged item while the sell confirmation is open, because m_CurItem has already
    /// been cleared.
    /// </summary>
    ComposeItem m_exItem;

    public void StartDeadlineTwinkle() {
        // Starting the timer at 1 makes each blink begin at full green and blue.
        m_iDeadlineTimer = 1.0f;
        m_bIsDying = true;
    }

    public void StopDeadlineTwinkle() {
        m_bIsDying = false;

        var count = s_iDeadlineCount;
        for (int i = count - 1; i >= 0; --i)
        {
            m_deadlineList[i].color = m_deadlineColor;
        }

        // Multiplying by (1,0,0,0) sets alpha to 0, which hides the mask.
        m_dyingMask.color = m_dyingMaskColor * new Vector4(1, 0, 0, 0);
    }

    void DeadLineUpdate()
    {
        if (m_bIsDying)
        {
            // The timer falls 1.5 per second and wraps from -1 back to 1, so |timer| goes 1→0→1
            // every 4/3 of a second.
            m_iDeadlineTimer -= Time.deltaTime * 1.5f;

            if (m_iDeadlineTimer <= -1)
            {
                m_iDeadlineTimer += 2;
            }
            var t = m_iDeadlineTimer > 0 ? m_iDeadlineTimer : -m_iDeadlineTimer;

            // At t = 0 the lines are pure red at 0.6 alpha; at t = 1 they return to the resting
            // white.
            var c = m_deadlineColor * new Vector4(1, t, t, 1);
         
             
            var count = s_iDeadlineCount;
            for (int i = count - 1; i >= 0; --i)
            {
                m_deadlineList[i].color = c;
            }

            // The mask alpha is 0.24 × (1 − t): fully visible at 0.24 when the lines are reddest
            // and invisible at t = 1.
            m_dyingMask.color = m_dyingMaskColor * new Vector4(1, 0, 0, 1-t);

        }
    }

    public bool IsDying()
    {
        return m_bIsDying;
    }



    #endregion

    #region 机器皮肤变更

    public void RefreshMachineSprite()
    {
        int machinekey = (int)Singleton<DataManager>.Instance.Get(ValueType.CurMachineKey);
        // An unknown saved key logs an error and falls back to machine key 1.
        if (!Singleton<JsonConfigManager>.Instance.MachineDic.ContainsKey(machinekey))
        {
            Debug.LogError("Machine Key Error");
            machinekey = 1;
        }
        int machineid = Singleton<JsonConfigManager>.Instance.MachineDic[machinekey].MachineID;

        // Sprites and colours are reloaded only when the machine ID changes, so SettleEnd can call
        // this after every round.
        if (m_iCurrentMachineSkinID != machineid)
        {
            var skinItem = Singleton<JsonConfigManager>.Instance.MachineSkinDic[machineid];
            m_topPic.sprite = Resources.Load<Sprite>("Sprites/MachineTexture/TopPic" + skinItem.Skin);
            m_bottomPic.sprite = Resources.Load<Sprite>("Sprites/MachineTexture/BottomPic" + skinItem.Skin);
            m_machineBGPic.sprite = Resources.Load<Sprite>("Sprites/MachineTexture/MachineBG" + skinItem.Skin);

            var count = m_backgroundColorPicList.Count;

            // The config colour is read as hex pairs from its first six characters, red, green
            // then blue; "FF8000" gives 255, 128, 0, and alpha is always 255.
            float R = System.Byte.Parse(skinItem.BGColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            float G = System.Byte.Parse(skinItem.BGColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            float B = System.Byte.Parse(skinItem.BGColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            Color32 color = new Color32((byte)R, (byte)G, (byte)B, 255);
            for (int i = count - 1; i >= 0; --i)
            {
                m_backgroundColorPicList[i].color = color;
            }
            R = System.Byte.Parse(skinItem.FishColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            G = System.Byte.Parse(skinItem.FishColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            B = System.Byte.Parse(skinItem.FishColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            color = new Color32((byte)R, (byte)G, (byte)B, 255);
            m_fishBG.color = color;

            m_mainPanel.ChangeBtnSkin(machineid);

            m_iCurrentMachineSkinID = machineid;
        }
    }

    #endregion

    public void BuffUIUpdate(float time)
    {
        m_mainPanel.UpdateAllBuff(time);
    }

    public void BuffRefreshed(BuffType type, float time)
    {
        m_mainPanel.RefreshBuff(type, time);
    }

    /// <summary>
    /// Passes through to the main panel; the callback is optional.
    /// </summary>
    public void AddUIFlyBuff(BuffType type,Vector2 pos,Action action = null)
    {
        m_mainPanel.AddUIFlyBuff(type,pos, action);
    }

    #region Buff系统

    public void BuffCreated(BuffType type, float time)
    {
        switch (type)
        {
            case BuffType.Gold:
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.ItemGoldRate, Vector3.zero);
                break;
            case BuffType.Bomb:
                MonoSingleton<DollManager>.Instance.SetAllBombEffectEnable(true);
                break;
            case BuffType.FrozenHand:
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.FrozenHand, Vector3.zero);
                // Stacked FrozenHand buffs each raise the counter, but pitch and scroll speed are
                // only set, not compounded.
                m_iMusicCount ++;
                MonoSingleton<AudioManager>.Instance.ChangeMusicPitch(0.5f);
                ChangeFishBGSpeed(-0.05f);
                break;
            case BuffType.DollSpeedDown:
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.FrozenDoll, Vector3.zero);
                break;
            default:
                break;
        }
        // Every buff type reaches the panel, including those with no effect case above.
        m_mainPanel.AddBuff(type, time);
    }

    public void BuffRemoved(BuffType type)
    {
        switch (type)
        {
            case BuffType.Gold:
                Singleton<VisualEffectFactory>.Instance.RemoveVisualEffect(VisualEffectType.ItemGoldRate);
                break;
            case BuffType.Bomb:
                MonoSingleton<DollManager>.Instance.SetAllBombEffectEnable(false);
                break;
            case BuffType.FrozenHand:
                Singleton<VisualEffectFactory>.Instance.RemoveVisualEffect(VisualEffectType.FrozenHand);
                m_iMusicCount --;
                if (m_iMusicCount <= 0)
                {
                    MonoSingleton<AudioManager>.Instance.ChangeMusicPitch(1.0f);

                    ChangeFishBGSpeed(-0.3f);
                }
                break;
            case BuffType.DollSpeedDown:
                Singleton<VisualEffectFactory>.Instance.RemoveVisualEffect(VisualEffectType.FrozenDoll);
                break;
            // HandAttackDown has no creation case; it is handled only when removed, by notifying
            // DollManager.
            case BuffType.HandAttackDown:
                MonoSingleton<DollManager>.Instance.OnVibrationChange();
                break;
            default:
                break;
        }
        m_mainPanel.RemoveBuff(type);
    }
    #endregion
}
