/*
 * Shows a single reward, as an icon and an amount, on the advert layer; its confirm button rolls
 * the panel back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro{
    public class ShowRewardPanel : PanelBase{
        private Image m_rewardIcon;
        private Text m_text;
        private Button m_confirmBtn;
        public ShowRewardPanel(){
            Init(PanelLayer.Adver, PanelType.ShowReward);
        }
        public override void Init(){
            base.Init();
            m_rewardIcon = transform.Find("ShowFrame/Prize/Image").GetComponent<Image>();
            m_text = transform.Find("ShowFrame/Desc").GetComponent<Text>();
            m_confirmBtn = transform.Find("ShowFrame/Button").GetComponent<Button>();
            m_confirmBtn.onClick.AddListener(()=>{
                UIControlManager.Instance.RollBack(this);
            });
        }
        /// <summary>
        /// Sets the sprite at its native size. Only Gold, Diamond, Power and Piece write the text,
        /// as X followed by the whole amount (e.g. X250); any other type keeps whatever text was
        /// shown before.
        /// </summary>
        public void SetInfo(AllRewardType type, BigValue value) {
            m_rewardIcon.sprite = CommonMethod.GetRewardIcon(type);
            m_rewardIcon.SetNativeSize();
            switch (type) {
                case AllRewardType.Gold:
                case AllRewardType.Diamond:
                case AllRewardType.Power:
                case AllRewardType.Piece:
                    m_text.text = ($"X{value.ToIntString()}");
                    break;
            }
        }
        public override void BeforePanelShow(bool bRollback, params object[] data){
            base.BeforePanelShow(bRollback, data);
        }
    }
}
