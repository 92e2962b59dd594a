/*
 * A slot array sized by s_iMaxCnt as it stands when each instance is built, with a Count that
 * callers keep up themselves.
 */
namespace RalriDor
{
    /// <summary>
    /// 定长的槽位数组，长度由子类的静态构造函数设置s_iMaxCnt
    /// </summary>
    public class Union<T>
    {
        /// <summary>
        /// One per closed generic type; instances built while it is 0 get an empty array, and later
        /// changes leave existing arrays unchanged.
        /// </summary>
        public static int s_iMaxCnt;

        private T[] m_allItems;

        /// <summary>
        /// The indexer never touches Count; only Clear sets it, to 0.
        /// </summary>
        public int Count { get; set; }

        public Union()
        {
            m_allItems = new T[s_iMaxCnt];
        }

        public T this[int index]
        {
            get { return m_allItems[index]; }
            set { m_allItems[index] = value; }
        }

        public void Clear()
        {
            for (int i = 0; i < m_allItems.Length; ++i)
            {
                m_allItems[i] = default(T);
            }
            Count = 0;
        }
    }
}
