/*
 * End-of-level results screen. BeforePanelShow unpacks a SettlePanelMessage, and PanelSet fills in
 * the win/lose banner, a previous/current/next level strip, power and chip rewards, newly unlocked
 * dolls, earned gold and a random tip. The whole layout shifts depending on whether any dolls are
 * listed. A progress bar on the ad button animates toward a critical-reward threshold, and
 * reaching it sets m_bIsCriticalAward. That flag decides which video ad WatchAD shows and how much
 * extra gold it pays. Either button rolls the panel back and calls GameFrameWork.SettleEnd, and
 * OnPanelHide stops any pending timer and tween.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RalriDor;
using SyviBex;
using UnityEngine.SceneManagement;

/// <summary>
/// Payload passed as the first show argument. dollsKeyList must be non-null because its Count is
/// read, and awardProcess is compared against CommonValues.s_iCriticalSettleInterval.
/// </summary>
public class SettlePanelMessage
{
    public bool isWin;
    public int currentLevel;
    public int powerNum;
    public int machineChipNum;
    public int clawsChipNum;
    public int awardProcess;
    public BigValue goldEarn;
    public List<int> dollsKeyList;
}
namespace DaldeTro
{
    public class SettlePanel : PanelBase
    {
        private Transform m_result;
        private Transform m_level;
        private Transform m_chipsAward;
        private Transform m_dollsList;
        private Transform m_goldEarn;
        private Button m_criticalAwardBtn;
        private Button m_normalAwardBtn;

        private Transform m_winTrans;
        private Transform m_loseTrans;
        
        private Transform m_preLevelTrans;
        private Transform m_preLevelBossTrans;
        private Text m_preLevelTxt;

        private Transform m_currentLevelTrans;
        private Transform m_currentLevelBossTrans;
        private Text m_currentLevelTxt;

        private Transform m_nextLevelTrans;
        private Transform m_nextLevelBossTrans;
        private Text m_nextLevelTxt;

        private Transform m_preImg;
        private Transform m_nextImg;

        private Text m_powerTransTxt;
        private Text m_powerTxt;

        private Text m_machineChipTransTxt;
        private Text m_machineChipTxt;

        private Text m_clawsChipTransTxt;
        private Text m_clawsChipTxt;

        /// <summary>
        /// Doll entries built on the last show, kept so they can be destroyed before the next list
        /// is built.
        /// </summary>
        private List<DollsShowItem> m_dollsItemList = new List<DollsShowItem>();
        private Transform m_dollsListRoot;

        private Text m_goldEarnNum;
        private Text m_goldEarnNumTxt;

        private RectTransform m_criticalAwardProgress;
        /// <summary>
        /// Bar width read once in Init. Bar positions are negative fractions of this width, and 0
        /// means full.
        /// </summary>
        private float m_fProgressLength; 
        private Image m_criticalAwardTextImg;
        /// <summary>
        /// Active slide tween of the progress bar. It is killed before a restart and on hide.
        /// </summary>
        private Tween m_tween;

        /// <summary>
        /// Id of the delayed timer that starts the tween. It is passed by ref so RemoveTimer can
        /// clear it.
        /// </summary>
        private int m_iProgressTimerID;

        /// <summary>
        /// World position of the FlyTextPos child, where the coin text and effect for the triple
        /// reward appear.
        /// </summary>
        private Vector3 m_flyTextPos = Vector3.zero;
        private Text m_settleTips;

        /// <summary>
        /// True once the critical threshold is reached. It selects BigSettle over TripleSettle for
        /// both the ad and the refusal report.
        /// </summary>
        private bool m_bIsCriticalAward;

        private readonly string[] s_failTipsText = { "小提示：\n合成高级勾爪更容易通关！", "小提示：\n平均合成勾爪的等级更容易通关！", "小提示：\n多抓天使娃娃，避开恶魔娃娃更容易通关！"};
        private readonly string[] s_successTipsText = { "小提示：\n勾爪拼图可以强化勾爪的速度！", "小提示：\n娃娃机等级越高，抓娃娃的收益就越高！" , "小提示：\n展览馆的娃娃越多，每分钟的金币就越多！" , "小提示：\n展览馆最高只能积累5个小时的收益！" }; 

        /// <summary>
        /// Gold earned this round, stored in BeforePanelShow so that WatchAD can multiply it later.
        /// </summary>
        private BigValue m_iGoldEarn = BigValue.s_zero;

        public SettlePanel() 
        {
            // Layer and type are set here in the constructor rather than in Init.
            Init(PanelLayer.Foreground, PanelType.Settle);
        }

        public override void Init()
        {
            base.Init();
            
            m_result = transform.Find("Result");
            m_level = transform.Find("Level");
            m_chipsAward = transform.Find("ChipsAward");
            m_dollsList = transform.Find("Dolls");
            m_goldEarn = transform.Find("GoldEarn");
            m_criticalAwardBtn = transform.Find("CriticalAwardBtn").GetComponent<Button>();
            m_normalAwardBtn = transform.Find("NormalAwardBtn").GetComponent<Button>();

            m_winTrans = m_result.Find("Win");
            m_loseTrans = m_result.Find("Lose");

            m_preLevelTrans = m_level.Find("PreLevel");
            m_preLevelBossTrans = m_level.Find("PreLevel/Boss");
            m_preLevelTxt = m_level.Find("PreLevel/Text").GetComponent<Text>();

            m_currentLevelTrans = m_level.Find("CurrentLevel");
            m_currentLevelBossTrans = m_level.Find("CurrentLevel/Boss");
            m_currentLevelTxt = m_level.Find("CurrentLevel/Text").GetComponent<Text>();

            m_nextLevelTrans = m_level.Find("NextLevel");
            m_nextLevelBossTrans = m_level.Find("NextLevel/Boss");
            m_nextLevelTxt = m_level.Find("NextLevel/Text").GetComponent<Text>();

            m_preImg = m_level.Find("Pre");
            m_nextImg = m_level.Find("Next");

            m_settleTips = transform.Find("Tips").GetComponent<Text>();

            m_powerTransTxt = m_chipsAward.Find("Power").GetComponent<Text>();
            m_powerTxt = m_chipsAward.Find("Power/NumText").GetComponent<Text>();

            m_machineChipTransTxt = m_chipsAward.Find("MachineChip").GetComponent<Text>();
            m_machineChipTxt = m_chipsAward.Find("MachineChip/NumText").GetComponent<Text>();

            m_clawsChipTransTxt = m_chipsAward.Find("ClawsChip").GetComponent<Text>();
            m_clawsChipTxt = m_chipsAward.Find("ClawsChip/NumText").GetComponent<Text>();

            m_dollsListRoot = m_dollsList.Find("DollsList");
            m_dollsItemList.Clear();

            m_goldEarnNum = m_goldEarn.Find("Earn").GetComponent<Text>(); 
            m_goldEarnNumTxt = m_goldEarn.Find("Earn/NumText").GetComponent<Text>(); 

            m_criticalAwardProgress = m_criticalAwardBtn.transform.Find("Mask/Progress").GetComponent<RectTransform>();
            m_fProgressLength = m_criticalAwardProgress.rect.width;
            m_criticalAwardTextImg = m_criticalAwardBtn.transform.Find("Mask/Text").GetComponent<Image>();


            // Existing listeners are removed before new ones are added, so running Init again does
            // not register duplicate handlers.
            m_criticalAwardBtn.onClick.RemoveAllListeners();
            m_criticalAwardBtn.onClick.AddListener(() => WatchAD());
            m_normalAwardBtn.onClick.RemoveAllListeners();
            m_normalAwardBtn.onClick.AddListener(() =>
            {
                // Reports the declined ad with the same type WatchAD would have shown, then closes
                // and ends settlement without granting any extra gold.
                VideoAdsType type = m_bIsCriticalAward ? VideoAdsType.BigSettle : VideoAdsType.TripleSettle;
                ReportManager.Instance.Report(ReportType.ShowAdv, type, AdvResult.UserRefused);
                UIControlManager.Instance.RollBack(this);
                GameFrameWork.Instance.SettleEnd();
            });
            m_flyTextPos = transform.Find("FlyTextPos").position;
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);
            // Requires data[0] to be a SettlePanelMessage, because its fields are read without a
            // null check.
            SettlePanelMessage panelMsg = data[0] as SettlePanelMessage;
            bool isWin = panelMsg.isWin;
            int currentLevel = panelMsg.currentLevel;
            int powerNum = panelMsg.powerNum;
            int machineChipNum = panelMsg.machineChipNum;
            int clawsChipNum = panelMsg.clawsChipNum;
            int awardProcess = panelMsg.awardProcess;
            BigValue goldEarn = panelMsg.goldEarn;
            m_iGoldEarn = goldEarn;
            List<int> dollsKeyList = panelMsg.dollsKeyList;
            PanelSet(isWin, currentLevel, powerNum, machineChipNum, clawsChipNum, awardProcess, goldEarn, dollsKeyList);
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            if (m_tween != null)
            {
                m_tween.Kill();
                m_tween = null;
            }
            // Cancels a delayed start that has not fired yet, so no tween is created after the
            // panel is hidden.
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iProgressTimerID);
        }

        private void PanelSet(bool isWin, int currentLV, int powerNum, int machineChipNum, int clawsChipNum, int awardProcess,BigValue goldEarn, List<int> unlockDollsKeysList)
        {
            // The layout is chosen first, based on how many unlocked dolls will be listed.
            SetPosition(unlockDollsKeysList.Count);
            SetResult(isWin);
            SetLevel(isWin, currentLV);
            SetChipAward(powerNum, machineChipNum, clawsChipNum);
            SetDollsList(unlockDollsKeysList);
            m_goldEarnNum.text = goldEarn.ToIntString(false);
            // The outer Earn text and its NumText child get the same string.
            m_goldEarnNumTxt.text = m_goldEarnNum.text;
            // At or below the interval, the bar animates one step and the button offers the triple
            // reward unless the interval is exactly reached. Above the interval, it shows the
            // critical reward at once.
            if (awardProcess <= CommonValues.s_iCriticalSettleInterval)
            {
                m_criticalAwardTextImg.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "TripleReward");
                m_bIsCriticalAward = false;
                int preProcess = awardProcess - 1;
                // The bar starts at the previous step and ends at the current one. For example,
                // with an interval of 5 and awardProcess 2, it starts at -4/5 of the width and
                // slides to -3/5, and awardProcess 5 ends at 0 (full).
                float nowStartX = -((CommonValues.s_iCriticalSettleInterval - preProcess) * 1f / CommonValues.s_iCriticalSettleInterval) * m_fProgressLength;
                float nowPosX = -((CommonValues.s_iCriticalSettleInterval - awardProcess) * 1f / CommonValues.s_iCriticalSettleInterval) * m_fProgressLength;
                m_criticalAwardProgress.anchoredPosition = new Vector2(nowStartX, 0);

                if (m_tween != null)
                {
                    m_tween.Kill();
                    m_tween = null;
                }

                // Any earlier timer is cleared first, so showing the panel again does not start
                // two tweens.
                InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iProgressTimerID);
                m_iProgressTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 800, (seq) =>
                {
                    // After the 800 delay, the bar slides from nowStartX to nowPosX over 1 second.
                    m_tween = DOTween.To(() => m_criticalAwardProgress.anchoredPosition, r => m_criticalAwardProgress.anchoredPosition = r, new Vector2(nowPosX, 0), 1f);
                    // Reaching the interval exactly swaps the label sprite only when the fill
                    // finishes, while m_bIsCriticalAward below is set immediately.
                    if (awardProcess == CommonValues.s_iCriticalSettleInterval)
                    {
                        m_tween.onComplete = () =>
                        {
                            m_criticalAwardTextImg.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CriticalReward");
                        };
                    }
                }, this);
                if (awardProcess == CommonValues.s_iCriticalSettleInterval)
                {
                    m_bIsCriticalAward = true;
                }
            }
            else
            {
                // Past the interval, the bar is placed full with no animation.
                m_criticalAwardTextImg.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CriticalReward");
                m_criticalAwardProgress.anchoredPosition = Vector2.zero;
                m_bIsCriticalAward = true;
            }
            int iTipLength = isWin ? s_successTipsText.Length : s_failTipsText.Length;
            // The integer Range excludes its upper bound, so the index always falls inside
            // whichever array isWin selects.
            int index = UnityEngine.Random.Range(0, iTipLength);
            m_settleTips.text = isWin ? s_successTipsText[index] : s_failTipsText[index];
        }

        /// <summary>
        /// Picks one of two fixed sets of local positions for every block, one used when a doll row
        /// is shown and one when it is not.
        /// </summary>
        private void SetPosition(int count)
        {
            if (count > 0)
            {
                HDebug.Assert(count > 0, "SettlePanel UnlockDollsKeysList Length Error");
                HDebug.Assert(count < 5, "SettlePanel 小明说好的最大4个呢!!!!");
                m_result.localPosition = new Vector3(-6, 381, 0);
                m_level.localPosition = new Vector3(0, -114.4f, 0);
                m_chipsAward.localPosition = new Vector3(-44, 260f, 0);
                m_goldEarn.localPosition = new Vector3(-19, -233.1f, 0);
                m_criticalAwardBtn.transform.localPosition = new Vector3(-8, -394, 0);
                m_normalAwardBtn.transform.localPosition = new Vector3(-0.5f, -535.6f, 0);
                m_settleTips.transform.localPosition = new Vector3(0, 542, 0);
            }
            else
            {
                m_result.localPosition = new Vector3(-6, 270, 0);
                m_level.localPosition = new Vector3(0, -168, 0);
                m_chipsAward.localPosition = new Vector3(-44, 126f, 0);
                m_goldEarn.localPosition = new Vector3(-19, -222.1f, 0);
                m_criticalAwardBtn.transform.localPosition = new Vector3(-8, -381, 0);
                m_normalAwardBtn.transform.localPosition = new Vector3(-0.5f, -522.6f, 0);
                m_settleTips.transform.localPosition = new Vector3(0, 466, 0);
            }
        }

        private void SetResult(bool isWin)
        {
            if (isWin)
            {
                m_winTrans.gameObject.SetActive(true);
                m_loseTrans.gameObject.SetActive(false);
            }
            else
            {
                m_winTrans.gameObject.SetActive(false);
                m_loseTrans.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Level 1 hides the previous-level slot and its arrow. Every shown level looks up its
        /// levelItem config and shows its Boss marker when isboss is 1. For example, currentLV 5
        /// shows 4, 5 and 6.
        /// </summary>
        private void SetLevel(bool isWin, int currentLV)
        {
            if (currentLV == 1)
            {
                m_preLevelTrans.gameObject.SetActive(false);
                m_currentLevelTrans.gameObject.SetActive(true);
                m_nextLevelTrans.gameObject.SetActive(true);
                m_preImg.gameObject.SetActive(false);
                m_nextImg.gameObject.SetActive(true);
            }
            else
            {
                m_preLevelTrans.gameObject.SetActive(true);
                m_currentLevelTrans.gameObject.SetActive(true);
                m_nextLevelTrans.gameObject.SetActive(true);
                m_preImg.gameObject.SetActive(true);
                m_nextImg.gameObject.SetActive(true);
            }

            // The previous level is looked up only when it exists, so level 0 is never queried.
            if (currentLV != 1)
            {
                uint iPreLv = (uint)(currentLV - 1);
                m_preLevelTxt.text = iPreLv.ToString();
                if (ConfigFinder<levelItem>.Find(iPreLv).isboss == 1)
                {
                    m_preLevelBossTrans.gameObject.SetActive(true);
                }
                else
                    m_preLevelBossTrans.gameObject.SetActive(false);
            }

            m_currentLevelTxt.text = currentLV.ToString();
            if (ConfigFinder<levelItem>.Find((uint)currentLV).isboss == 1)
            {
                m_currentLevelBossTrans.gameObject.SetActive(true);
            }
            else
                m_currentLevelBossTrans.gameObject.SetActive(false);

            // The next level is always shown and looked up, one above the current level.
            uint iNextLevel = (uint)(currentLV + 1);
            m_nextLevelTxt.text = iNextLevel.ToString();
            if (ConfigFinder<levelItem>.Find(iNextLevel).isboss == 1)
            {
                m_nextLevelBossTrans.gameObject.SetActive(true);
            }
            else
                m_nextLevelBossTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each reward line appears only for a positive count. Hiding the parent Text also hides
        /// its NumText child, which is why only the parent is toggled.
        /// </summary>
        private void SetChipAward(int powerNum, int machineChipNum, int clawsChipNum)
        {
            if (powerNum > 0)
            {
                m_powerTransTxt.gameObject.SetActive(true);
                m_powerTransTxt.text = "+" + powerNum.ToString();
                m_powerTxt.text = "+" + powerNum.ToString();
            }
            else
            {
                m_powerTransTxt.gameObject.SetActive(false);
            }

            if (machineChipNum > 0)
            {
                m_machineChipTransTxt.gameObject.SetActive(true);
                m_machineChipTransTxt.text = "+" + machineChipNum.ToString();
                m_machineChipTxt.text = "+" + machineChipNum.ToString();
            }
            else
            {
                m_machineChipTransTxt.gameObject.SetActive(false);
            }

            if (clawsChipNum > 0)
            {
                m_clawsChipTransTxt.gameObject.SetActive(true);
                m_clawsChipTransTxt.text = "+" + clawsChipNum.ToString();
                m_clawsChipTxt.text = "+" + clawsChipNum.ToString();
            }
            else
            {
                m_clawsChipTransTxt.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With no dolls, the whole block is hidden and any old entries stay under it unseen.
        /// Otherwise, old entries are destroyed in reverse order and one new entry is built per
        /// key, in list order.
        /// </summary>
        private void SetDollsList(List<int> unlockDollsKeysList)
        {
            int count = unlockDollsKeysList.Count;
            if (count > 0)
            {
                m_dollsList.gameObject.SetActive(true);
                int num = m_dollsItemList.Count;
                for (int i = num - 1; i >= 0; i--)
                {
                    m_dollsItemList[i].Remove();
                }
                m_dollsItemList.Clear();
                for (int i = 0; i < count; i++)
                {
                    GameObject obj = GameObject.Instantiate(GetDollsPrefab(unlockDollsKeysList[i]));
                    obj.transform.SetParent(m_dollsListRoot);
                    // Scale and position are reset after reparenting under the list root.
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = Vector3.zero;
                    m_dollsItemList.Add(new DollsShowItem(obj.transform));
                }
            }
            else
            {
                m_dollsList.gameObject.SetActive(false);
            }
        }

        private GameObject GetDollsPrefab(int key)
        {
            // The prefab name comes from the JSON doll config and is loaded from Resources under
            // Prefabs/CollectionDolls. A missing asset trips the assert and returns null.
            string path = "Prefabs/CollectionDolls/" + JsonConfigManager.Instance.getPrefabByDollKey(key).prefab;
            GameObject obj = Resources.Load<GameObject>(path);
            HDebug.Assert(obj != null, "No Doll's Prefab, Key Is" + key);
            return obj;
        }
         
        private void WatchAD()
        {
            // The type is fixed before the ad is shown, so the callback pays out for the ad that
            // was actually offered.
            VideoAdsType type;
            if (m_bIsCriticalAward)
            {
                type = VideoAdsType.BigSettle;
            }
            else
            {
                type = VideoAdsType.TripleSettle;
            }

            CommonMethod.ShowAds(type, () => 
            {
                if (type == VideoAdsType.BigSettle)
                {
                    // The integer Range(6, 11) yields 6 to 10. The gold added is m_iGoldEarn times
                    // (iRand - 1), so a roll of 8 adds 7 times the earnings while the reward panel
                    // receives 8 and that added amount.
                    int iRand = UnityEngine.Random.Range(6, 11);
                    BigValue rewardGold = m_iGoldEarn * (iRand - 1);
                    Singleton<DataManager>.Instance.ResetRewardEnergy();
                    UIControlManager.Instance.JumpToPanel(PanelType.RandReward, iRand, rewardGold.ToIntString(false));
                    Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, rewardGold);
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(rewardGold.m_innerValue), GainFlag.Adv);
                    Debug.Log(iRand + "倍奖励");
                }
                else
                {
                    // The triple path adds twice the earnings, showing them as fly text and a coin
                    // effect at FlyTextPos.
                    BigValue rewardGold = m_iGoldEarn * 2;
                    GameFrameWork.Instance.CreateUIFlyText("+" + rewardGold.ToIntString(false), m_flyTextPos, MoneyType.Coin);
                    GameFrameWork.Instance.FlyGoldEffect(m_flyTextPos, 0.5f);
                    Singleton<DataManager>.Instance.AddBigValue(BigValueType.Money, rewardGold);
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(rewardGold.m_innerValue), GainFlag.Adv);
                    AudioManager.Instance.PlaySound(SoundType.Sound_Coin);
                }
                // Closing the panel and ending settlement happen inside the callback passed to
                // ShowAds, after either payout.
                UIControlManager.Instance.RollBack(this);
                GameFrameWork.Instance.SettleEnd();
            });
        }

        /// <summary>
        /// Wrapper for one instantiated doll entry. It shows the entry in the unlocked state and
        /// destroys it on Remove.
        /// </summary>
        private class DollsShowItem
        {
            GameObject m_obj;

            Transform m_unlocked;

            Transform m_locked;

            Transform m_selectedImg;

            public DollsShowItem(Transform trans)
            {
                m_obj = trans.gameObject;
                m_unlocked = trans.Find("unlocked");
                m_locked = trans.Find("locked");
                m_selectedImg = trans.Find("selected");

                // Every entry starts unlocked and unselected, with the locked and selected images
                // hidden.
                m_locked.gameObject.SetActive(false);
                m_unlocked.gameObject.SetActive(true);
                m_selectedImg.gameObject.SetActive(false);
            }

            /// <summary>
            /// Drops the child references, then destroys the whole instance along with its
            /// children.
            /// </summary>
            public void Remove()
            {
                m_unlocked = null;
                m_locked = null;
                m_selectedImg = null;
                GameObject.Destroy(m_obj);
            }
        }
    }
}
