/*
 * Keeps an ordered list of callback objects with no duplicates, and calls one method of TCallback
 * on each in registration order, looking the method up by name through reflection.
 */
using System.Collections.Generic;
using System.Reflection;

namespace RalriDor
{
    /// <summary>
    /// 回调注册表：按接口上的方法名通知所有注册者（实现可以是显式接口实现）
    /// </summary>
    public class EnhanceClass<TCallback>
    {
        private List<TCallback> m_allCallbacks = new List<TCallback>();

        public void Regist(TCallback cb)
        {
            if (!m_allCallbacks.Contains(cb))
            {
                m_allCallbacks.Add(cb);
            }
        }

        public void Deregist(TCallback cb)
        {
            m_allCallbacks.Remove(cb);
        }

        public void Invoke(string methodName, params object[] args)
        {
            MethodInfo method = typeof(TCallback).GetMethod(methodName);
            HDebug.Assert(method != null, typeof(TCallback).Name + " has no " + methodName);
            // Iterates a copy, so callbacks may Regist or Deregist during the call; one removed
            // mid-loop is still called this round.
            foreach (TCallback cb in m_allCallbacks.ToArray())
            {
                // Exceptions from a callback propagate unwrapped, not as
                // TargetInvocationException, and stop the remaining callbacks.
                method.Invoke(cb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}
