/*
 * Describes the per-level configuration table and registers it with the config loader.
 * levelItem.Init fills one row from a positional array of 33 values, in the same order as the
 * column list in TableHeaderInit. That order is the id, the boss flag, the rare and fragment
 * chances and counts, the money count and seven item counts, and the base HP. Then, for each of
 * the three parts, come its HP, count, rate, waves, total HP and doll count. Columns prefixed i_
 * map to int fields, s_ to string fields and ki_ to the uint id. Constructing ConfigManager
 * registers the header and then calls InitConfig for it.
 */
using System;
namespace RalriDor
{
    #region configData
    /// <summary>
    /// One row of the level table, keyed by its uint id.
    /// </summary>
    [Serializable]
    public class levelItem : GenericClass<uint>
    { /// <summary>
      /// 每关配置表
      /// </summary>
        public int isboss = new int();
        public int rarechance = new int();
        public int rarenum = new int();
        public int fragchance = new int();
        public int fragnum = new int();
        public int moneyitemnum = new int();
        public int itemnum1 = new int();
        public int itemnum2 = new int();
        public int itemnum3 = new int();
        public int itemnum4 = new int();
        public int itemnum5 = new int();
        public int itemnum6 = new int();
        public int itemnum7 = new int();
        /// <summary>
        /// The HP columns stay as raw strings and are not parsed here, unlike the int columns.
        /// </summary>
        public string levelbasehp;
        public string part1hp;
        public int part1num = new int();
        public int part1rate = new int();
        public int part1waves = new int();
        public string part1totalhp;
        public int part1dollnum = new int();
        public string part2hp;
        public int part2num = new int();
        public int part2rate = new int();
        public int part2waves = new int();
        public string part2totalhp;
        public int part2dollnum = new int();
        public string part3hp;
        public int part3num = new int();
        public int part3rate = new int();
        public int part3waves = new int();
        public string part3totalhp;
        public int part3dollnum = new int();
        public levelItem()
        { }
        /// <summary>
        /// Each entry goes through ToString before parsing, so boxed numbers and strings both work.
        /// A non-numeric value in an int column makes int.Parse throw FormatException, and fewer
        /// than 33 entries throws IndexOutOfRangeException.
        /// </summary>
        public override void Init(params object[] para)
        {
            id = uint.Parse(para[0].ToString());
            isboss = int.Parse(para[1].ToString());
            rarechance = int.Parse(para[2].ToString());
            rarenum = int.Parse(para[3].ToString());
            fragchance = int.Parse(para[4].ToString());
            fragnum = int.Parse(para[5].ToString());
            moneyitemnum = int.Parse(para[6].ToString());
            itemnum1 = int.Parse(para[7].ToString());
            itemnum2 = int.Parse(para[8].ToString());
            itemnum3 = int.Parse(para[9].ToString());
            itemnum4 = int.Parse(para[10].ToString());
            itemnum5 = int.Parse(para[11].ToString());
            itemnum6 = int.Parse(para[12].ToString());
            itemnum7 = int.Parse(para[13].ToString());
            levelbasehp = para[14].ToString();
            part1hp = para[15].ToString();
            part1num = int.Parse(para[16].ToString());
            part1rate = int.Parse(para[17].ToString());
            part1waves = int.Parse(para[18].ToString());
            part1totalhp = para[19].ToString();
            part1dollnum = int.Parse(para[20].ToString());
            part2hp = para[21].ToString();
            part2num = int.Parse(para[22].ToString());
            part2rate = int.Parse(para[23].ToString());
            part2waves = int.Parse(para[24].ToString());
            part2totalhp = para[25].ToString();
            part2dollnum = int.Parse(para[26].ToString());
            part3hp = para[27].ToString();
            part3num = int.Parse(para[28].ToString());
            part3rate = int.Parse(para[29].ToString());
            part3waves = int.Parse(para[30].ToString());
            part3totalhp = para[31].ToString();
            part3dollnum = int.Parse(para[32].ToString());
            // Copies the parsed id into the inherited key field.
            key = id;
        }
    }
    #endregion

    public class ConfigManager : ConfigManagerBase<ConfigManager>
    {
        private static CreateDelegate fh = null;
        /// <summary>
        /// The headers must exist before the loop, since InitConfig is called once for each
        /// registered header key.
        /// </summary>
        public ConfigManager()
        {
            TableHeaderInit();
            foreach (var item in this.TableHeader)
            {
                this.InitConfig(item.Key);
            }
        }
        #region TableHeaderInit
        private void TableHeaderInit()
        {
            var _TableHeader = this.TableHeader;
            // The config path and the pinfo path are the same string. The config path is also the
            // key passed to TableHeader.Add.
            string _configPath = "level.py.level";
            string _pinfoPath = "level.py.level";
            // Creates an empty uint-keyed container for levelItem rows.
            CreateDelegate _createDelegate = () =>
            {
                return new ConfigData<uint, levelItem>();
            };
            // The nth column lines up with para[n] in levelItem.Init. Inserting a column here
            // without shifting those indices would fill the wrong fields.
            System.Collections.Generic.List<string> _columnList = new System.Collections.Generic.List<string>();
            _columnList.Add("ki_id");
            _columnList.Add("i_isboss");
            _columnList.Add("i_rarechance");
            _columnList.Add("i_rarenum");
            _columnList.Add("i_fragchance");
            _columnList.Add("i_fragnum");
            _columnList.Add("i_moneyitemnum");
            _columnList.Add("i_itemnum1");
            _columnList.Add("i_itemnum2");
            _columnList.Add("i_itemnum3");
            _columnList.Add("i_itemnum4");
            _columnList.Add("i_itemnum5");
            _columnList.Add("i_itemnum6");
            _columnList.Add("i_itemnum7");
            _columnList.Add("s_levelbasehp");
            _columnList.Add("s_part1hp");
            _columnList.Add("i_part1num");
            _columnList.Add("i_part1rate");
            _columnList.Add("i_part1waves");
            _columnList.Add("s_part1totalhp");
            _columnList.Add("i_part1dollnum");
            _columnList.Add("s_part2hp");
            _columnList.Add("i_part2num");
            _columnList.Add("i_part2rate");
            _columnList.Add("i_part2waves");
            _columnList.Add("s_part2totalhp");
            _columnList.Add("i_part2dollnum");
            _columnList.Add("s_part3hp");
            _columnList.Add("i_part3num");
            _columnList.Add("i_part3rate");
            _columnList.Add("i_part3waves");
            _columnList.Add("s_part3totalhp");
            _columnList.Add("i_part3dollnum");
            // Registers the level table under its config path, together with its factory and
            // column list.
            _TableHeader.Add(_configPath, new TableHeaderItem(_pinfoPath, _createDelegate, _columnList));
        }
        #endregion
    }
}
