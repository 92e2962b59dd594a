/*
 * Base config row; ConfigData files rows under key, so Init overrides must set it.
 */
using System;

namespace RalriDor
{
    [Serializable]
    public class GenericClass<T>
    {
        public T id;
        public T key;
        public string name;

        public virtual void Init(params object[] para)
        {
        }
    }
}
