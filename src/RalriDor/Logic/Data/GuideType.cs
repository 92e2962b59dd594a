/*
 * Declares guide kinds as powers of two so several fit in one bit field. It also gives each guide
 * a step enum that counts from 1 up to Finished, and declares the guide and step-notification
 * interfaces.
 */
namespace RalriDor
{
    /// <summary>
    /// 引导种类，按位记录在GuideFlag里
    /// </summary>
    public enum GuideType
    {
        None = 0,
        Default = None,
        /// <summary>
        /// Example: BasicGuide | EggGuide gives 9; testing bit 8 finds EggGuide.
        /// </summary>
        BasicGuide = 1,
        RareDollGuide = 2,
        UpgradeClawGuide = 4,
        EggGuide = 8,
        UpgradeMachineGuide = 16,
    }

    //步骤不从0开始：未在引导中时GetCurStep返回默认值0
    public enum BasicGuideStep
    {
        StartGame = 1,
        /// <summary>
        /// Later steps count on by one, so Drag is 2 and Finished is 5.
        /// </summary>
        Drag,
        BuyClaw,
        MoveClaw,
        Finished,
    }

    public enum RareDollGuideStep
    {
        StartGame = 1,
        CatchRareDoll,
        Finished,
    }

    public enum UpgradeClawGuideStep
    {
        StartGame = 1,
        CatchChip,
        ClickEnhancBtn,
        ClickEnhancClaw,
        ShowText,
        UnlockChip,
        Finished,
    }

    public enum UpgradeMachineGuideStep
    {
        OpenMenu = 1,
        ClickMachine,
        ClickUpgrade,
        Finished,
    }

    public enum EggGuideStep
    {
        CatchEgg = 1,
        ClickEgg,
        Finished,
    }

    public enum PlayerGuideFlag
    {
        Started,
        Completed,
    }

    public interface IGuide
    {
        GuideType GetGuideType();
        void Begin();
        void StepNext();
        void End();
    }

    public interface IGuide<T> : IGuide
    {
        T GetStep();
    }

    /// <summary>
    /// 引导步骤变化，GuideBase按方法名通知
    /// </summary>
    public interface IGuideNotify<T>
    {
        /// <summary>
        /// Callers find this method by name, so renaming it breaks notification.
        /// </summary>
        void NotifyStep(T cur);
    }
}
