/*
 * Sells gold for diamonds in three fixed bundles and gives a daily-limited diamond reward for
 * watching a video ad. Init finds the child widgets by path and wires the buy, ad and close
 * buttons. OnPanelShow recomputes bundle sizes from GameFrameWork's buy-money base, reads the
 * remaining daily ad count and registers with TipsManager; OnPanelHide undoes the registration.
 * m_eWatchBtnFunc is set only by SetWatchADBtn and decides whether an ad click does anything. The
 * red point on the ad button follows TipsManager through RedPointSet.
 */
using UnityEngine;
using UnityEngine.UI;
using SyviBex;
using RalriDor;
using System;
using System.Collections.Generic;

namespace DaldeTro {

    public class ShopPanel : PanelBase, ITipsCallBack {

        /// <summary>
        /// Bundle sizes. Their numeric values (Small 0, Mid 1, Big 2) are also cast straight to
        /// ShopItemCode when reporting, so their order matters.
        /// </summary>
        private enum GoldType {
            Small,
            Mid,
            Big
        }
        /// <summary>
        /// Decides what a click on the ad button does; None makes the click a no-op while the
        /// button is greyed out.
        /// </summary>
        private enum WatchADBtnFunc {
            WatchAD,
            None,
        }
        //100%
        private static int s_iSmallGoldNumMulti = 1;
        //300%
        private static int s_iMidGoldNumMulti = 3;
        //1000%
        private static int s_iBigGoldNumMulti = 10;
        //钻石价格
        private static int s_iSmallGoldPrice = 4;
        /// <summary>
        /// Diamond cost of each bundle. The gold a bundle gives is its multiplier times
        /// GetBuyMoney, so with a base of 200 the bundles give 200, 600 and 2000 gold for 4, 10 and
        /// 30 diamonds.
        /// </summary>
        private static int s_iMidGoldPrice = 10;
        private static int s_iBigGoldPrice = 30;
        //广告奖励钻石数量
        private static int s_iADReward = 5;
        // 观看广告得到钻石的按钮
        private Button m_watchADBtn;
        private Image m_watchADBtnImg;
        private Image m_videoImg;
        private Image m_watchADBtnTxtImg;
        private Button m_closeBtn;
        /// <summary>
        /// Per-bundle widgets keyed by GoldType. They are filled once in Init and read by
        /// OnPanelShow and BuyButtonClick, and a missing key would throw.
        /// </summary>
        private Dictionary<GoldType, Text> m_dictGoldNumTxt = new Dictionary<GoldType, Text>();
        private Dictionary<GoldType, Text> m_dictGoldPriceTxt = new Dictionary<GoldType, Text>();
        private Dictionary<GoldType, Button> m_dictBuyGoldBtn = new Dictionary<GoldType, Button>();
        private Transform m_AdsBtnRedPoint;
        /// <summary>
        /// Starts as None, so clicks do nothing until OnPanelShow calls SetWatchADBtn.
        /// </summary>
        private WatchADBtnFunc m_eWatchBtnFunc = WatchADBtnFunc.None;
           
        public ShopPanel(){
            Init(PanelLayer.Foreground,PanelType.Shop, BannerAttr.Need);
        }
        public override void Init(){
            base.Init();
            // Child paths Gold1 to Gold3 map to Small, Mid and Big. A wrong path makes Find return
            // null, and the GetComponent call on it then throws.
            m_dictGoldNumTxt[GoldType.Small] = transform.Find("Frame/GoldList/Gold1/Desc").GetComponent<Text>();
            m_dictGoldNumTxt[GoldType.Mid] = transform.Find("Frame/GoldList/Gold2/Desc").GetComponent<Text>();
            m_dictGoldNumTxt[GoldType.Big] = transform.Find("Frame/GoldList/Gold3/Desc").GetComponent<Text>();
            m_dictGoldPriceTxt[GoldType.Small] = transform.Find("Frame/GoldList/Gold1/Button/Text").GetComponent<Text>();
            // Prices are static, so their labels are written once here. Gold amounts depend on
            // GetBuyMoney and are refreshed on every show instead.
            m_dictGoldPriceTxt[GoldType.Small].text = s_iSmallGoldPrice.ToString();
            m_dictGoldPriceTxt[GoldType.Mid] = transform.Find("Frame/GoldList/Gold2/Button/Text").GetComponent<Text>();
            m_dictGoldPriceTxt[GoldType.Mid].text = s_iMidGoldPrice.ToString();
            m_dictGoldPriceTxt[GoldType.Big] = transform.Find("Frame/GoldList/Gold3/Button/Text").GetComponent<Text>();
            m_dictGoldPriceTxt[GoldType.Big].text = s_iBigGoldPrice.ToString();
            m_dictBuyGoldBtn[GoldType.Small] = transform.Find("Frame/GoldList/Gold1/Button").GetComponent<Button>();
            // Listeners are cleared before adding, so running Init again leaves one handler per
            // button rather than stacking them.
            m_dictBuyGoldBtn[GoldType.Small].onClick.RemoveAllListeners();
            m_dictBuyGoldBtn[GoldType.Small].onClick.AddListener(() => {
                BuyButtonClick(GoldType.Small);
            });
            m_dictBuyGoldBtn[GoldType.Mid] = transform.Find("Frame/GoldList/Gold2/Button").GetComponent<Button>();
            m_dictBuyGoldBtn[GoldType.Mid].onClick.RemoveAllListeners();
            m_dictBuyGoldBtn[GoldType.Mid].onClick.AddListener(() => {
                BuyButtonClick(GoldType.Mid);
            });
            m_dictBuyGoldBtn[GoldType.Big] = transform.Find("Frame/GoldList/Gold3/Button").GetComponent<Button>();
            m_dictBuyGoldBtn[GoldType.Big].onClick.RemoveAllListeners();
            m_dictBuyGoldBtn[GoldType.Big].onClick.AddListener(() => {
                BuyButtonClick(GoldType.Big);
            });
            m_watchADBtn = transform.Find("Frame/FreeFrame/Button").GetComponent<Button>();
            m_watchADBtn.onClick.RemoveAllListeners();
            m_watchADBtn.onClick.AddListener(() => {
                WatchADBtnClick();
            });
            // The button's own Image plus its video and text images are the three graphics that
            // SetWatchADBtn tints.
            m_watchADBtnImg = transform.Find("Frame/FreeFrame/Button").GetComponent<Image>();
            m_videoImg = transform.Find("Frame/FreeFrame/Button/Video").GetComponent<Image>();
            m_watchADBtnTxtImg = transform.Find("Frame/FreeFrame/Button/Text").GetComponent<Image>();
            m_AdsBtnRedPoint = transform.Find("Frame/FreeFrame/Button/RedPoint");

            m_closeBtn = transform.Find("Frame/Close").GetComponent<Button>();
            m_closeBtn.onClick.RemoveAllListeners();
            m_closeBtn.onClick.AddListener(() => {
                UIControlManager.Instance.RollBack(this);
                AudioManager.Instance.PlaySound(SoundType.Sound_Close);
            });
        }
        public override void OnPanelShow(){
            base.OnPanelShow();
            // The banner's button is switched off while the shop is up and switched back on in
            // OnPanelHide.
            UIControlManager.Instance.GetPanel<BannerPanel>(PanelType.Banner).SetBtnActive(false);
            // Any count above zero enables the ad button; zero or a negative value leaves it
            // greyed.
            int remainTimes = (int)TimeDataManager.Instance.GetDailyData(ValueType.ShopADTimes);
            bool isFreeDiamond = (remainTimes > 0 ? true : false);

            // Amounts are recomputed on each show because they are products of the current
            // buy-money base. BuyButtonClick computes the same products again at purchase time.
            m_dictGoldNumTxt[GoldType.Small].text = (GameFrameWork.Instance.GetBuyMoney() * s_iSmallGoldNumMulti).ToIntString();
            m_dictGoldNumTxt[GoldType.Mid].text = (GameFrameWork.Instance.GetBuyMoney() * s_iMidGoldNumMulti).ToIntString();
            m_dictGoldNumTxt[GoldType.Big].text = (GameFrameWork.Instance.GetBuyMoney() * s_iBigGoldNumMulti).ToIntString();

            SetWatchADBtn(isFreeDiamond);

            // The red point is read directly here because changes made while the panel was not
            // registered did not reach it. Registering afterwards keeps the dot in step through
            // RedPointSet.
            InitRedPoint();
            TipsManager.Instance.Regist(this);
        }
        
        public override void OnPanelHide(){
            base.OnPanelHide();
            UIControlManager.Instance.GetPanel<BannerPanel>(PanelType.Banner).SetBtnActive(true);
            TipsManager.Instance.Deregist(this);
        }
        /// <summary>
        /// Price and gain are looked up from the static tables at click time. GetBuyMoney is read
        /// again here, so the gold granted follows the current base rather than the label text.
        /// </summary>
        private void BuyButtonClick(GoldType type){
            int iPrice = 0;
            BigValue iGain = 0;
            switch (type){
                case GoldType.Small:
                    iPrice = s_iSmallGoldPrice;
                    iGain = s_iSmallGoldNumMulti * GameFrameWork.Instance.GetBuyMoney();
                    break;
                case GoldType.Mid:
                    iPrice = s_iMidGoldPrice;
                    iGain = s_iMidGoldNumMulti * GameFrameWork.Instance.GetBuyMoney();
                    break;
                case GoldType.Big:
                    iPrice = s_iBigGoldPrice;
                    iGain = s_iBigGoldNumMulti * GameFrameWork.Instance.GetBuyMoney();
                    break;
            }
            // The price may equal the balance. With 10 diamonds the Mid bundle succeeds and leaves
            // 0, while Big fails: it shows a tip, plays the fail sound and reports a failure
            // without touching any balance.
            if (iPrice > DataManager.Instance.GetDiamondNum()){
                MessageUtil.ShowMessageTip("钻石数量不足", 1f);
                AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                ReportManager.Instance.Report(ReportType.ShopBuyItem, (ShopItemCode)type, ResultFlag.Failed);
                return;
            }
            // Diamonds are taken before gold is added. The fly text and gold effect start from the
            // clicked bundle's button position.
            DataManager.Instance.ReduceDiamond(iPrice); 
            DataManager.Instance.AddBigValue(BigValueType.Money, iGain);  
            ReportManager.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(iGain.m_innerValue), GainFlag.Buy);
            AudioManager.Instance.PlaySound(SoundType.Sound_UseDiamond);
            GameFrameWork.Instance.CreateUIFlyText($"+{iGain.ToIntString()}", m_dictBuyGoldBtn[type].transform.position, MoneyType.Coin);
            GameFrameWork.Instance.FlyGoldEffect(m_dictBuyGoldBtn[type].transform.position, 0.5f);
            ReportManager.Instance.Report(ReportType.ShopBuyItem, (ShopItemCode)type, ResultFlag.Success);
        }
        private void WatchADBtnClick(){
            // Only WatchAD shows an ad; in None the click does nothing.
            switch (m_eWatchBtnFunc){
                case WatchADBtnFunc.WatchAD:
                    // The callback grants s_iADReward diamonds, uses up one daily view, greys the
                    // button and tells TipsManager the shop changed.
                    CommonMethod.ShowAds(VideoAdsType.FreeDiamond, () => {
                        DataManager.Instance.AddDiamond(s_iADReward);
                        ReportManager.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(s_iADReward), GainFlag.Adv);
                        AudioManager.Instance.PlaySound(SoundType.Sound_UseDiamond);
                        TimeDataManager.Instance.ReduceDailyData(ValueType.ShopADTimes, 1);
                        GameFrameWork.Instance.CreateUIFlyText(s_iADReward, m_watchADBtn.transform.position, MoneyType.Diamond);
                        // The button is greyed after one reward even if views remain today. The
                        // next OnPanelShow re-reads the daily count and may enable it again.
                        SetWatchADBtn(false);
                        TipsManager.Instance.ShopChange();
                    });
                    break;
                case WatchADBtnFunc.None:
                    break;
                }
        }
        /// <summary>
        /// Keeps the click mode, the interactable flag and the three tints in step. Active means
        /// WatchAD and white; inactive means None and gray.
        /// </summary>
        private void SetWatchADBtn(bool active){
            if (active) {
                m_eWatchBtnFunc = WatchADBtnFunc.WatchAD;
                m_watchADBtn.interactable = true;
                m_watchADBtnImg.color = Color.white;
                m_videoImg.color = Color.white;
                m_watchADBtnTxtImg.color = Color.white;
            } else {
                m_eWatchBtnFunc = WatchADBtnFunc.None;
                m_watchADBtn.interactable = false;
                m_watchADBtnImg.color = Color.gray;
                m_videoImg.color = Color.gray;
                m_watchADBtnTxtImg.color = Color.gray;
            }
        }

        void ITipsCallBack.OnPopUpTipsShow(MainPanel.PopUpTipsType type){
            
        }

        void ITipsCallBack.OnPopUpTipsHide(MainPanel.PopUpTipsType type){
            
        }

        void ITipsCallBack.RedPointSet(RedPointType type, bool active){
            // Other red point types are ignored, since only the ads button's dot lives on this
            // panel.
            if(type != RedPointType.ShopAdsBtn)
                return;
            m_AdsBtnRedPoint.gameObject.SetActive(active);
        }

        private void InitRedPoint() {
            bool state = TipsManager.Instance.GetRedPointState(RedPointType.ShopAdsBtn);
            m_AdsBtnRedPoint.gameObject.SetActive(state);
        }
    }
}
