/*
 * A singleton base that owns one EnhanceClass of TCallback listeners and forwards Regist, Deregist
 * and Invoke to it, so a subclass notifies listeners by method name and argument list.
 */
namespace RalriDor.SSR
{
    /// <summary>
    /// 带回调注册表的单例
    /// </summary>
    public class EnhanceSingleton<T, TCallback> : Singleton<T> where T : class, new()
    {
        private EnhanceClass<TCallback> m_callbacks = new EnhanceClass<TCallback>();

        public void Regist(TCallback cb)
        {
            m_callbacks.Regist(cb);
        }

        public void Deregist(TCallback cb)
        {
            m_callbacks.Deregist(cb);
        }

        public void Invoke(string methodName, params object[] args)
        {
            m_callbacks.Invoke(methodName, args);
        }
    }
}
