/*
 * Holds one config table per key and item type. AddRow builds an item from a row and files it
 * under item.key, and the constructor makes the newest table the static Instance. ConfigFinder
 * reads a uint-keyed table through that Instance and gives null if no table exists yet or the id
 * is absent.
 */
using System.Collections.Generic;

namespace RalriDor
{
    public interface IConfigData
    {
        void AddRow(object[] para);
    }

    public class ConfigData<TKey, TItem> : IConfigData where TItem : GenericClass<TKey>, new()
    {
        private static ConfigData<TKey, TItem> s_instance;
        private Dictionary<TKey, TItem> m_items = new Dictionary<TKey, TItem>();

        public ConfigData()
        {
            s_instance = this;
        }

        public static ConfigData<TKey, TItem> Instance
        {
            get { return s_instance; }
        }

        public void AddRow(object[] para)
        {
            TItem item = new TItem();
            item.Init(para);
            // A repeated key overwrites, so the last row wins.
            m_items[item.key] = item;
        }

        public TItem Get(TKey key)
        {
            TItem item;
            m_items.TryGetValue(key, out item);
            return item;
        }
    }

    public static class ConfigFinder<T> where T : GenericClass<uint>, new()
    {
        public static T Find(uint id)
        {
            ConfigData<uint, T> data = ConfigData<uint, T>.Instance;
            if (data == null)
            {
                return null;
            }
            return data.Get(id);
        }
    }
}
