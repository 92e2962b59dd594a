/*
 * Shows the doll collection in pages of up to five doll types, each type being a row of skin
 * variants built from prefabs. Init reads the doll table from JsonConfigManager and instantiates
 * one CollectionDolls wrapper per table row under that type's row root. It keys these wrappers by
 * type number in m_dictDollsList and clones tab markers to one per page. SelectTab hides the old
 * page's dolls and shows the new page's, setting lock and selected-skin state from DataManager;
 * clicking an unlocked, unselected doll stores it as that type's skin. BeforePanelShow redraws the
 * page and the earnings text, and Update refreshes the double-earn countdown every few frames and
 * turns pages on horizontal drags.
 */
using SyviBex;
using RalriDor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    //娃娃收藏界面
    public class CollectionPanel : PanelBase
    {
        //界面控件
        private Button      m_closeBtn = null;                                              //关闭按钮
        private Button      m_leftBtn = null;                                               //页面左翻按钮
        private Button      m_rightBtn = null;                                              //页面右翻按钮
        /// <summary>
        /// Tab marker images. The list starts with the template image, and Init adds the clones.
        /// Init also replaces the 3 with the computed page count.
        /// </summary>
        private List<Image> m_tabImgList = new List<Image>(); int m_iMaxTabNum = 3;         //读取表格结果
        private Transform   m_tabListRoot = null;                                           //Tab组
        private GameObject  m_tabImgPrefab = null;                                          //Tab组实例
        private Sprite      m_selectedTab = null;                                           //选中的Tab图片
        private Sprite      m_unSelectedTab = null;                                         //没选中的Tab图片
        /// <summary>
        /// One root per row slot. m_iRollNum (5) is both the number of slots and the number of doll
        /// types on a page.
        /// </summary>
        private List<Transform>   m_dollsRootList = new List<Transform>();int m_iRollNum = 5;//娃娃节点
        private List<Text>        m_dollsNameList = new List<Text>();                       //娃娃名字文字节点
        private Text        m_progressTxt = null;                                           //收集文字
        private Text        m_earnNum = null;                                               //赚钱倍数
        private Text        m_earnNumTxt = null;                                      //赚钱数字
        private Sprite      m_selectedFrame = null;                                         //被选中的娃娃框框
        private Sprite      m_unSelectedFrame = null;                                       //未被选中的娃娃框框
        private Transform   m_multiTimeTrans = null;                                        //双倍显示节点
        private Text        m_multiTimeTxt = null;                                          //双倍剩余时间节点

        //逻辑变量
        private int         m_iCurrentTab = 0;
        /// <summary>
        /// Number of keys in DollsDic. The code indexes DollsDic by i + 1 and starts page ranges at
        /// 1, so it relies on the keys running 1 to this count.
        /// </summary>
        private int         m_iMaxDollsNum = 0;//遍历获取至玩具表个数
        /// <summary>
        /// Total variant rows across all types; this is the denominator of the progress text.
        /// </summary>
        private int         m_iMaxDollsKeyNum = 0;//遍历获取至玩具仔表个数
        private BigValue    m_lEarnPerMin = 0;
        private BigValue    m_lMultiEarnPerMin = 0;
        /// <summary>
        /// Frame number of the last countdown refresh; Update refreshes again once more than 5
        /// frames have passed.
        /// </summary>
        private int         m_iFrameCount = 0;
        /// <summary>
        /// Tracks whether the double-earn node is active, so SetActive is called only when that
        /// changes.
        /// </summary>
        private bool        m_bIsMultiTimeShow = true;
        /// <summary>
        /// Armed by a mouse press and cleared once a swipe passes the threshold, so one press turns
        /// at most one page.
        /// </summary>
        private bool        m_bDragDetect = false;
        private Vector3     m_downPos = Vector3.zero;
        /// <summary>
        /// Horizontal distance, in Input.mousePosition pixels, that counts as a page swipe.
        /// </summary>
        private static readonly float s_fMoveLimit = 30f;


        //收集中的娃娃类
        private class CollectionDolls
        {
            //控件节点
            private Transform m_trans = null;
            private Transform m_unlocked = null;
            private Transform m_locked = null;
            private Image     m_selectedImg = null;
            private Button    m_button = null;
            private Sprite    m_selectedFrame = null;
            private Sprite    m_unSelectedFrame = null;

            //逻辑变量
            private ClickFunc m_clickFunc = ClickFunc.None;
            /// <summary>
            /// Type number and variant index handed to SetDollSkin when this doll is picked.
            /// </summary>
            private int       m_iDollsNum = 0;
            private int       m_iRate = 0;

            //按钮点击具体功能
            private enum ClickFunc
            {
                Select = 0,
                Locked = 1,
                None = 2
            }

            //构造函数
            public CollectionDolls(Transform trans, Sprite selected, Sprite unSelected)
            {
                m_trans = trans;
                m_selectedFrame = selected;
                m_unSelectedFrame = unSelected;
                m_unlocked = m_trans.Find("unlocked");
                m_locked = m_trans.Find("locked");
                // The doll prefab must have children named unlocked, locked and selected; without
                // the selected child, construction throws here.
                m_selectedImg = m_trans.Find("selected").GetComponent<Image>();

                m_button = m_trans.GetComponent<Button>();
                m_button.onClick.RemoveAllListeners();
                m_button.onClick.AddListener(() =>
                {
                    OnBtnClick();
                });
            }

            //设置这个娃娃
            public void Set(int dollsNum, int rate, bool locked, bool selected)
            {
                m_iDollsNum = dollsNum;
                m_iRate = rate;
                // Locked: show the locked look and hide the frame; a click only shows a tip.
                if (locked == true)
                {
                    m_locked.gameObject.SetActive(true);
                    m_unlocked.gameObject.SetActive(false);
                    m_selectedImg.gameObject.SetActive(false);
                    m_clickFunc = ClickFunc.Locked;
                }
                else
                {
                    m_locked.gameObject.SetActive(false);
                    m_unlocked.gameObject.SetActive(true);
                    m_selectedImg.gameObject.SetActive(true);
                    // Unlocked and already the chosen skin: selected frame, and clicks do nothing.
                    // Otherwise: unselected frame, and clicks select it.
                    if (selected == true)
                    {
                        m_selectedImg.sprite = m_selectedFrame;
                        m_clickFunc = ClickFunc.None;
                    }
                    else
                    {
                        m_selectedImg.sprite = m_unSelectedFrame;
                        m_clickFunc = ClickFunc.Select;
                    }
                }
            }

            private void OnBtnClick()
            {
                switch (m_clickFunc)
                {
                    case ClickFunc.Select:
                        MessageUtil.ShowMessageTip("默认娃娃形象已更换", 0.8f);
                        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                        // Only stores the choice in DataManager; the frames on screen change when
                        // SelectTab next runs, for example through RefreshAll.
                        Singleton<DataManager>.Instance.SetDollSkin(m_iDollsNum, m_iRate);
                        break;
                    case ClickFunc.Locked:
                        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ClickFail);
                        MessageUtil.ShowMessageTip("该娃娃未解锁", 1.0f);
                        break;
                    case ClickFunc.None:
                        break;
                }
            }

            public void Show()
            {
                m_trans.gameObject.SetActive(true);
            }

            public void Hide()
            {
                m_trans.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Doll wrappers keyed by type number starting at 1; each list is indexed by variant in
        /// table order.
        /// </summary>
        private Dictionary<int, List<CollectionDolls>> m_dictDollsList = new Dictionary<int, List<CollectionDolls>>();

        //构造函数
        public CollectionPanel()
        {
            Init(PanelLayer.Foreground, PanelType.Collection , BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();
            m_closeBtn = transform.Find("CloseBtn").GetComponent<Button>();
            // Rolls the panel back, then plays the close sound.
            m_closeBtn.onClick.AddListener(() => 
            {
                //关闭UI
                Singleton<UIControlManager>.Instance.RollBack(this);
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Close);
            });

            m_leftBtn = transform.Find("LeftBtn").GetComponent<Button>();
            m_leftBtn.onClick.AddListener(() => 
            {
                PageTurn(true);
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
            });

            m_rightBtn = transform.Find("RightBtn").GetComponent<Button>();
            m_rightBtn.onClick.AddListener(() => 
            {
                PageTurn(false);
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
            });

            m_progressTxt = transform.Find("Progress/ProgressText").GetComponent<Text>();

            m_earnNum = transform.Find("Earn").GetComponent<Text>();
            m_earnNumTxt = transform.Find("Earn/NumText").GetComponent<Text>();
            
            m_tabListRoot = transform.Find("TabList");
            m_tabImgPrefab = transform.Find("TabList/Image").gameObject;
            // The template Image already in the scene serves as tab 0; the other tabs are its
            // clones.
            m_tabImgList.Add(m_tabImgPrefab.GetComponent<Image>());

            m_selectedTab = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionRedFrame");
            m_unSelectedTab = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionWhiteFrame");
            m_selectedFrame = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionSelected");
            m_unSelectedFrame = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionUnSelected");

            m_multiTimeTrans = transform.Find("MultiEarn");
            m_multiTimeTxt = m_multiTimeTrans.Find("MultiTime").GetComponent<Text>();
            // The double-earn node starts hidden; RefreshMultiTime shows it while double earnings
            // are active.
            m_bIsMultiTimeShow = false;
            m_multiTimeTrans.gameObject.SetActive(false);


            m_iMaxDollsNum = Singleton<JsonConfigManager>.Instance.DollsDic.Keys.Count;

            //生成娃娃
            m_dollsRootList.Clear();
            for (int i = 0; i < m_iRollNum; i++)
            {
                m_dollsRootList.Add(transform.Find("Dolls/List" + i.ToString()));
            }

            m_dollsNameList.Clear();
            for (int i = 0; i < m_iRollNum; i++)
            {
                m_dollsNameList.Add(transform.Find("Dolls/Text" + i.ToString()).GetComponent<Text>());
            }

            m_dictDollsList.Clear();
            m_iMaxDollsKeyNum = 0;

            // Type number is i + 1 and its row slot is i % 5. So types 1 to 5 use slots 0 to 4,
            // type 6 goes back to slot 0, and so on; only the current page's types are visible at
            // once.
            for (int i = 0; i < m_iMaxDollsNum; i++)
            {
                int dollsIdx = i + 1;
                List<DollItem> dollList = Singleton<JsonConfigManager>.Instance.DollsDic[dollsIdx];
                m_dictDollsList[dollsIdx] = new List<CollectionDolls>();
                int count = dollList.Count;

                for (int j = 0; j < count; j++)
                {
                    // Counts every variant toward the progress denominator.
                    m_iMaxDollsKeyNum++;

                    //实例化一只娃娃
                    GameObject instance = UnityEngine.Object.Instantiate(GetDollsPrefab(dollsIdx, j));

                    //设置父节点
                    instance.transform.SetParent(m_dollsRootList[i % m_iRollNum]);
                    // Scale and position are reset after parenting so each clone sits at its
                    // slot's origin.
                    instance.transform.localScale = Vector3.one;
                    instance.transform.localPosition = Vector3.zero;

                    //设置数据
                    CollectionDolls dolls = new CollectionDolls(instance.transform, m_selectedFrame, m_unSelectedFrame);
                    m_dictDollsList[dollsIdx].Add(dolls);
                    // Every doll starts hidden; SelectTab shows only the current page.
                    dolls.Hide();
                }
            }

            //生成Tab按钮
            if (m_iMaxDollsNum == 0)
            {
                m_iMaxTabNum = 1;
            }
            else
            {
                // Page count is types divided by 5, rounded up. For example, 11 types give
                // (11-1)/5+1 = 3 pages and 5 types give 1; with no types there is still one page.
                m_iMaxTabNum = (m_iMaxDollsNum - 1) / m_iRollNum + 1;
            }
            
            // Starts at 1 because the template image is tab 0.
            for (int i = 1; i < m_iMaxTabNum; i++)
            {
                GameObject instance = UnityEngine.Object.Instantiate(m_tabImgPrefab);
                instance.transform.SetParent(m_tabListRoot);
                instance.transform.localScale = Vector3.one;
                instance.transform.localPosition = Vector3.zero;
                m_tabImgList.Add(instance.GetComponent<Image>());
            }

            m_iCurrentTab = 0;
        }

        //根据玩偶类型和概率返回玩偶prefab
        private GameObject GetDollsPrefab(int dollsNum, int rate)
        {
            // Builds the path from this variant's prefab name. If that does not load, it falls
            // back to the type's first variant; the assert then checks the final load.
            string prefabPath = @"Prefabs/CollectionDolls/" + Singleton<JsonConfigManager>.Instance.DollsDic[dollsNum][rate].prefab;
            GameObject dollsPrefab = Resources.Load<GameObject>(prefabPath);
            if (dollsPrefab == null)
            {
                prefabPath = @"Prefabs/CollectionDolls/" + Singleton<JsonConfigManager>.Instance.DollsDic[dollsNum][0].prefab;
            }
            dollsPrefab = Resources.Load<GameObject>(prefabPath);
            HDebug.Assert(dollsPrefab != null, "Lose Doll's Prefab" + dollsNum + "_" + rate, true);
            return dollsPrefab;
        }

        //面板显示前
        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);

            // Redraws the current page so that lock and skin changes since the last show are
            // reflected.
            SelectTab(m_iCurrentTab);
            RefreshPage();
        }

        //面板关闭时
        public override void OnPanelHide()
        {
            base.OnPanelHide();
        }

        //左右翻页处理逻辑
        private void PageTurn(bool isLeft)
        {
            int add = 0;
            if (isLeft == true)
            {
                add = -1;
            }
            else
            {
                add = 1;
            }

            int newTab = m_iCurrentTab + add;
            // Asserts the new page lies in 0 to pages-1. The arrows are hidden at the ends and
            // Update returns early there, so these callers stay in range.
            HDebug.Assert((newTab != -1) && (newTab != m_iMaxTabNum), "TabNumError", true);
            SelectTab(newTab);
        }

        //选中某一页
        private void SelectTab(int tab)
        {

            //显示Tab选中效果
            m_tabImgList[m_iCurrentTab].sprite = m_unSelectedTab;

            //隐藏当前玩偶
            int currentRangeBeg = m_iCurrentTab * m_iRollNum + 1;
            // Page p covers type numbers p*5+1 through (p+1)*5, capped at the type count. For
            // example, page 2 with 11 types covers only 11.
            int currentRangeEnd = (m_iCurrentTab + 1) * m_iRollNum;
            if (m_iMaxDollsNum <= currentRangeEnd)
            {
                currentRangeEnd = m_iMaxDollsNum;
            }
            // All five name labels are blanked so that a short last page leaves its unused slots
            // empty.
            for (int i = 0; i < m_iRollNum; i++)
            {
                m_dollsNameList[i].text = string.Empty;
            }

            // Hides the old page's dolls first. When tab equals the current page, they are hidden
            // and then shown again with fresh state.
            for (int i = currentRangeBeg; i <= currentRangeEnd; i++)
            {
                List<DollItem> dollList = Singleton<JsonConfigManager>.Instance.DollsDic[i];
                int count = dollList.Count;
                for (int j = 0; j < count; j++)
                {
                    m_dictDollsList[i][j].Hide();
                }
            }

            //显示之后的
            m_iCurrentTab = tab;
            m_tabImgList[m_iCurrentTab].sprite = m_selectedTab;

            int nextRangeBeg = tab * m_iRollNum + 1;
            int nextRangeEnd = (tab + 1) * m_iRollNum;
            int nameIndex = 0;
            if (m_iMaxDollsNum <= nextRangeEnd)
            {
                nextRangeEnd = m_iMaxDollsNum;
            }
            for (int i = nextRangeBeg; i <= nextRangeEnd; i++)
            {
                List<DollItem> dollList = Singleton<JsonConfigManager>.Instance.DollsDic[i];
                // The label text comes from the first variant's dollNum, looked up in
                // DollsNameDic.
                DollsNameItem dollsNameRow = Singleton<JsonConfigManager>.Instance.DollsNameDic[dollList[0].dollNum];
                m_dollsNameList[nameIndex].text = dollsNameRow.dollName;
                ++nameIndex;
                int count = dollList.Count;
                // The stored skin index for this type picks which variant gets the selected frame.
                int skinNum = Singleton<DataManager>.Instance.GetDollsSkin(i);
                for (int j = 0; j < count; j++)
                {
                    // Lock state is per variant and is checked by the row's Key.
                    bool locked = Singleton<DataManager>.Instance.isDolllocked(dollList[j].Key);
                    if (skinNum == j)
                    {
                        m_dictDollsList[i][j].Set(i, j, locked, true);
                    }
                    else
                    {
                        m_dictDollsList[i][j].Set(i, j, locked, false);
                    }
                    m_dictDollsList[i][j].Show();
                }
            }

            //设置左右按钮显示
            if (m_iMaxTabNum == 1)
            {
                // With one page both arrows stay hidden. Otherwise the first page hides the left
                // arrow and the last page hides the right one.
                m_leftBtn.gameObject.SetActive(false);
                m_rightBtn.gameObject.SetActive(false);
            }
            else
            {
                if (tab == 0)
                {
                    m_leftBtn.gameObject.SetActive(false);
                    m_rightBtn.gameObject.SetActive(true);
                }
                else if (tab == m_iMaxTabNum - 1)
                {
                    m_leftBtn.gameObject.SetActive(true);
                    m_rightBtn.gameObject.SetActive(false);
                }
                else
                {
                    m_leftBtn.gameObject.SetActive(true);
                    m_rightBtn.gameObject.SetActive(true);
                }
            }
        }
        
        //刷新页面数值
        private void RefreshPage()
        {
            m_lEarnPerMin = Singleton<DataManager>.Instance.GetEarnPerMinute();
            // The double rate is the per-minute rate times CommonValues.s_iMultiEarnNum.
            m_lMultiEarnPerMin = m_lEarnPerMin * CommonValues.s_iMultiEarnNum;

            RefreshMultiTime();

            //更新收集信息
            // 娃娃个数/娃娃子表总个数
            int count = Singleton<DataManager>.Instance.dollkeylist.Count;
            // Owned count over total variants; for example, 7 entries in dollkeylist out of 20
            // rows reads 7/20.
            m_progressTxt.text = count.ToString() + "/" + m_iMaxDollsKeyNum.ToString();           
        }

        //刷新所有
        public void RefreshAll()
        {
            // Redraws the doll page only; the earnings and progress text are updated by
            // RefreshPage in BeforePanelShow.
            SelectTab(m_iCurrentTab);
        }

        private void RefreshMultiTime()
        {
            bool multi = CommonMethod.DoubleEarnCheck();
            if (multi)
            {
                if (m_bIsMultiTimeShow == false)
                {
                    m_bIsMultiTimeShow = true;
                    m_multiTimeTrans.gameObject.SetActive(true);
                }
                // While double earnings are active, both labels show the doubled rate.
                m_earnNum.text = m_lMultiEarnPerMin.ToIntString();
                m_earnNumTxt.text = m_earnNum.text;
                // Remaining double-earn time. An hour or more shows H:MM:SS, such as 1:05:09;
                // under an hour shows MM:SS, such as 05:09.
                TimeSpan timeSpan = Singleton<DataManager>.Instance.m_doubleCatEarnEndTime - Singleton<VerifyManager>.Instance.GetNowTime();
                if (timeSpan.TotalHours >= 1)
                {
                    m_multiTimeTxt.text = timeSpan.Hours.ToString() + ":" + timeSpan.Minutes.ToString().PadLeft(2, '0') + ":" + timeSpan.Seconds.ToString().PadLeft(2, '0');
                }
                else
                {
                    m_multiTimeTxt.text = timeSpan.Minutes.ToString().PadLeft(2, '0') + ":" + timeSpan.Seconds.ToString().PadLeft(2, '0');
                }
            }
            else
            {
                if (m_bIsMultiTimeShow == true)
                {
                    m_bIsMultiTimeShow = false;
                    m_multiTimeTrans.gameObject.SetActive(false);
                }
                // Without double earnings, both labels show the normal rate and the countdown node
                // is hidden.
                m_earnNum.text = m_lEarnPerMin.ToIntString();
                m_earnNumTxt.text = m_earnNum.text;
            }
            
        }

        private void Update()
        {
            // Limits countdown refreshes to about once every six frames.
            int count = Time.frameCount;
            if (count - m_iFrameCount > 5)
            {
                m_iFrameCount = count;
                RefreshMultiTime();
            }

            // A press records the start point and arms drag detection.
            if (Input.GetMouseButtonDown(0))
            {
                m_downPos = Input.mousePosition;
                m_bDragDetect = true;
            }

            if (m_bDragDetect == true)
            {
                if (Input.GetMouseButton(0))
                {
                    // Pointer moved more than 30 pixels left of the press: go to the previous
                    // page, unless already on the first.
                    if (m_downPos.x - Input.mousePosition.x > s_fMoveLimit)
                    {
                        m_bDragDetect = false;
                        if (m_iCurrentTab == 0)
                        {
                            return;
                        }
                        PageTurn(true);
                        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    }
                    else if (m_downPos.x - Input.mousePosition.x < -s_fMoveLimit)
                    {
                        m_bDragDetect = false;
                        if (m_iCurrentTab == m_iMaxTabNum - 1)
                        {
                            return;
                        }
                        PageTurn(false);
                        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    }
                }
            }
        }
    }
}
