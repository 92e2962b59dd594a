/*
 * Enums naming the panels, the layers they stack on and whether each needs the top currency bar.
 */
namespace DaldeTro
{
    /// <summary>
    /// 界面类型，名字即预制体名；Rank及之后的界面打开时暂停游戏
    /// </summary>
    public enum PanelType
    {
        None,
        Main,
        Banner,
        Bubble,
        GlobalGuide,
        Warning,
        TaskTip,
        MessageTip,
        RandReward,
        RareDollShow,
        /// <summary>
        /// Rank is 10, and the pausing panels are this one and every one after it, so where a new
        /// member is inserted decides whether it pauses.
        /// </summary>
        Rank,
        Menu,
        Setting,
        Shop,
        BuyResource,
        Task,
        ShowReward,
        Lottery,
        EggReward,
        Collection,
        EarnPopUp,
        Enhance,
        EnhanceSelect,
        MachineEnhance,
        GetPiece,
        NewClaw,
        UnlockReward,
        Relive,
        Settle,
        MessageBox,
        Adver,
    }

    /// <summary>
    /// 界面层级，每层一个界面栈
    /// </summary>
    public enum PanelLayer
    {
        Background,
        Banner,
        Mid,
        Foreground,
        Tip,
        Guide,
        Warning,
        Adver,
        Announce,

        /// <summary>
        /// These four are aliases carrying the values of layers above, so Main and Background, for
        /// example, are one stack; ToString of such a value may give either name.
        /// </summary>
        Main = Background,
        Second = Foreground,
        SystemTips = Tip,
        Message = Announce,
    }

    /// <summary>
    /// 界面是否需要顶部货币栏
    /// </summary>
    public enum BannerAttr
    {
        /// <summary>
        /// DontCare is 0, the value of an unset BannerAttr.
        /// </summary>
        DontCare,
        DontNeed,
        Need,
    }
}
