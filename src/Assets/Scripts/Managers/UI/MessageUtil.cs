/*
 * Opens the message tip panel with the given text, shown for one second unless another time is
 * passed.
 */
namespace DaldeTro
{
    public static class MessageUtil
    {
        public const float m_fTipShowTimer = 1f;
        public static void ShowMessageTip(string Str, float time = m_fTipShowTimer)
        {
            UIControlManager.Instance.JumpToPanel(PanelType.MessageTip, Str, time);
        }
    }
}
