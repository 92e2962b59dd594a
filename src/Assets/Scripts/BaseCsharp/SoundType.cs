/*
 * Audio ids in two enums, effects counting from 0 and music from 100, so a value alone tells which
 * kind it is.
 */
namespace SyviBex
{
    /// <summary>
    /// 音效，数值即Resources/Sound下的文件名
    /// </summary>
    public enum SoundType
    {
        Sound_Start = 0,
        Sound_ButtonClick,
        Sound_ClickFail,
        Sound_Close,
        Sound_Coin,
        Sound_UseDiamond,
        Sound_Drop,
        Sound_DropCoin,
        Sound_Catch,
        Sound_CatchBuff,
        Sound_CatchDebuff,
        Sound_GameBegin,
        Sound_GameWin,
        Sound_GameFailed,
        Sound_WaveWarning,
        Sound_InRandomProcess,
        Sound_InRandomEnd,
        Sound_LotteryStart,
        Sound_LotteryEnd,
        Sound_TaskReward,
        Sound_AllTaskReward,
        Sound_UnlockClaw,
        Sound_UnlockClawChip,
        /// <summary>
        /// Sound_Count is 23, one past Sound_UnlockClawChip, so it equals the number of effects and
        /// is not a sound itself.
        /// </summary>
        Sound_Count,
    }

    /// <summary>
    /// 背景音乐，与音效共用一张路径表，所以数值在音效之后
    /// </summary>
    public enum BGMType
    {
        BGM_Start = 100,
        BGM_Backgroud,
        /// <summary>
        /// BGM_Game has the same value, 101, as BGM_Backgroud, so BGM_Count is 102, not 103.
        /// </summary>
        BGM_Game = BGM_Backgroud,
        BGM_Count,
    }
}
