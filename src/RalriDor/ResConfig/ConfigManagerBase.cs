/*
 * InitConfig looks up a registered header by key, creates an empty table with its factory, loads
 * the text asset at its Resources path and passes each tab-split data row to AddRow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalriDor
{
    public delegate IConfigData CreateDelegate();

    public class TableHeaderItem
    {
        public string pinfoPath;
        public CreateDelegate create;

        public TableHeaderItem(string pinfoPath, CreateDelegate create, List<string> columns)
        {
            this.pinfoPath = pinfoPath;
            this.create = create;
        }
    }

    public class ConfigManagerBase<T> : Singleton<T> where T : class, new()
    {
        public Dictionary<string, TableHeaderItem> TableHeader = new Dictionary<string, TableHeaderItem>();

        /// <summary>
        /// 读表：制表符分隔，第一行为列名，之后每行一条数据，按列的顺序交给Init
        /// </summary>
        public void InitConfig(string key)
        {
            TableHeaderItem header = TableHeader[key];
            IConfigData data = header.create();
            string[] lines = Resources.Load<TextAsset>(header.pinfoPath).text.Split('\n');
            // Starts at 1 to skip the column-name line.
            for (int i = 1; i < lines.Length; i++)
            {
                // Drops the \r that CRLF files leave after splitting on \n; blank lines, such as a
                // trailing one, are skipped.
                string line = lines[i].TrimEnd('\r');
                if (line.Length > 0)
                {
                    data.AddRow(line.Split('\t'));
                }
            }
        }
    }
}
