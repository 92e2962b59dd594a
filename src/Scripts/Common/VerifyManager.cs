/*
 * Time checks with nothing to check against: GetNowTime is the machine's UTC clock, GetState
 * always gives Normal, which State.Success names, and CheckTime and ServerTimeCenter.Update do
 * nothing.
 */
using System;

namespace RalriDor
{
    public enum VerifyState
    {
        Normal,
    }

    /// <summary>
    /// 校验过的当前时间。没有时间服务器：本机时钟即时间，校验即成功
    /// </summary>
    public class VerifyManager : Singleton<VerifyManager>
    {
        public static class State
        {
            public const VerifyState Success = VerifyState.Normal;
        }

        public void CheckTime()
        {
        }

        public DateTime GetNowTime()
        {
            // UTC, so callers comparing days see the change at UTC midnight, not local midnight.
            return DateTime.UtcNow;
        }

        public VerifyState GetState()
        {
            return VerifyState.Normal;
        }
    }

    /// <summary>
    /// 服务器时间同步；没有时间服务器，无事可做
    /// </summary>
    public class ServerTimeCenter : Singleton<ServerTimeCenter>
    {
        public void Update()
        {
        }
    }
}
