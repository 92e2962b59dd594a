/*
 * Plays a timed reveal of a random coin reward and then closes itself. BeforePanelShow reads the
 * result and the earned text from the show data. After a 300 delay on the game timer manager,
 * StartRandAnim hides the result image and shows the animation. 1500 later, ShowRandResult shows
 * the result sprite. 1000 after that, coins and a "+" text fly from the flyTextPos marker and the
 * panel rolls back. Each stage's timer id has its own field, is set to 0 when its callback fires,
 * and is passed to RemoveTimer in OnPanelHide.
 */
using SyviBex;
using UnityEngine;
using UnityEngine.UI;
using RalriDor;

namespace DaldeTro
{
    /// <summary>
    /// 隨機獎勵金幣面板
    /// </summary>
    public class RandRewardPanel : PanelBase
    {
        private Image m_randResult;                         // 隨機結果
        private GameObject m_randAnim;                      // 隨機動畫

        private int m_iRandomTimer;                         // 隨機定時
        private int m_iResultTimer;                         // 隨機結果定時

        private int m_iGoldEffectTimer;                     // 創建金幣效果定時
        private Vector3 m_flyTextPos = Vector3.zero;        // 飄字位置
        private string m_earn = string.Empty;

        public RandRewardPanel()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            base.Init();
            // The constructor is empty, so this call is where the layer and panel type are set.
            Init(PanelLayer.Adver, PanelType.RandReward);
            m_randResult = transform.Find("result").GetComponent<Image>();
            m_randAnim = transform.Find("anim").gameObject;
            // The marker's world position is read once here and reused for both the fly text and
            // the gold effect.
            m_flyTextPos = transform.Find("flyTextPos").position;

            // 初始化隱藏隨機動畫
            m_randAnim.SetActive(false);
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);

            // Callers must pass a boxed int at index 0 and a string at index 1. Any other type
            // throws InvalidCastException, and a shorter array throws IndexOutOfRangeException.
            int rewardRst = (int)data[0];
            m_earn = (string)data[1];
            // Reward_1 is shown while the first timer is waiting.
            m_randResult.sprite = Resources.Load<Sprite>("Sprites/RandReward/Reward_1");

            m_randAnim.SetActive(false);
            // The previous id is handed to RemoveTimer before the field is overwritten, so showing
            // the panel again does not lose track of an earlier pending timer.
            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iRandomTimer);
            m_iRandomTimer = InnerTimerHelper.AddTimer(
                Singleton<GameTimerManager>.Instance,
                300, 
                (int seq) => 
                {
                    StartRandAnim(rewardRst);
                    m_iRandomTimer = 0;
                }, 
                this
            );
            
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iRandomTimer);
            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iResultTimer);
            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iGoldEffectTimer);
        }

        // 蓋住再翻開式隨機動畫，因為設計不同所以沒有用動態時間軸，直接寫死了
        private void StartRandAnim(int rewardRst)
        {
            m_randResult.enabled = false;
            m_randAnim.SetActive(true);
            AudioManager.Instance.PlaySound(SoundType.Sound_InRandomProcess);

            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iResultTimer);
            m_iResultTimer = InnerTimerHelper.AddTimer(
                Singleton<GameTimerManager>.Instance,
                1500, 
                (int seq) => 
                {
                    m_randAnim.SetActive(false);
                    ShowRandResult(rewardRst);
                    m_iResultTimer = 0;
                }, 
                this
            );
        }

        private void ShowRandResult(int rewardRst)
        {
            m_randResult.enabled = true;
            // The sprite index is the result minus 4, so a result of 6 loads
            // Sprites/RandReward/Reward_2.
            m_randResult.sprite = Resources.Load<Sprite>("Sprites/RandReward/Reward_" + (rewardRst - 4));
            AudioManager.Instance.PlaySound(SoundType.Sound_InRandomEnd);

            InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iGoldEffectTimer);
            m_iGoldEffectTimer = InnerTimerHelper.AddTimer(
                Singleton<GameTimerManager>.Instance,
                1000,
                (int seq) =>
                {
                    AudioManager.Instance.PlaySound(SoundType.Sound_Coin);
                    GameFrameWork.Instance.CreateUIFlyText("+" + m_earn, m_flyTextPos);
                    GameFrameWork.Instance.FlyGoldEffect(m_flyTextPos, 0.5f);
                    m_iGoldEffectTimer = 0;

                    // The panel rolls itself back from the last timer, right after the coin sound,
                    // text and gold effect are started.
                    Singleton<UIControlManager>.Instance.RollBack(this);
                },
                this
            );
        }
    }
}
