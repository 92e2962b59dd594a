/*
 * Holds one hero configuration row, filled from a positional array of column values. Init reads
 * each column by its fixed index and parses numeric columns with int.Parse, which throws on text
 * that is not an integer. Column 4 fills the inherited name and column 0 becomes both id and key.
 */
using System;
using RalriDor;

namespace RalriDor
{
    [Serializable]
    public class ResHeroItem : GenericClass<UInt32>
    {
        public int hero; //指定哪个娃娃
        public string heroName;
        public int pieceID;
        public int quality;
        public string desc;
        /// <summary>
        /// Each ultimate skill below is paired with its own unlock level.
        /// </summary>
        public int passiveSkill;

        public int atkBegin;
        public int ultSkill1;
        public int ultUnlockLv1;
        public int ultSkill2;
        public int ultUnlockLv2;
        public int ultSkill3;
        public int ultUnlockLv3;

        public int levelUpCfg;
        public int redProb;
        public int greenProb;
        public int blueProb;
        public int faith1;
        public int faith2;
        public int faith3;
        public int faith4;
        public int faith5;
        public string animName;
        public int heroScale;

        public override void Init(params object[] para)
        {
            // Indexes are fixed, so the column order in the data source must match this sequence
            // exactly; an array with fewer than 26 entries throws IndexOutOfRangeException.
            id = UInt32.Parse(para[0].ToString());
            hero = int.Parse(para[1].ToString());
            heroName = para[2].ToString();
            pieceID = int.Parse(para[3].ToString());
            // Column 4 goes to the inherited name field, not heroName, which is column 2.
            name = para[4].ToString();
            quality = int.Parse(para[5].ToString());
            desc = para[6].ToString();
            passiveSkill = int.Parse(para[7].ToString());
            atkBegin = int.Parse(para[8].ToString());
            ultSkill1 = int.Parse(para[9].ToString());
            ultUnlockLv1 = int.Parse(para[10].ToString());
            ultSkill2 = int.Parse(para[11].ToString());
            ultUnlockLv2 = int.Parse(para[12].ToString());
            ultSkill3 = int.Parse(para[13].ToString());
            ultUnlockLv3 = int.Parse(para[14].ToString());
            levelUpCfg = int.Parse(para[15].ToString());
            redProb = int.Parse(para[16].ToString());
            greenProb = int.Parse(para[17].ToString());
            blueProb = int.Parse(para[18].ToString());
            faith1 = int.Parse(para[19].ToString());
            faith2 = int.Parse(para[20].ToString());
            faith3 = int.Parse(para[21].ToString());
            faith4 = int.Parse(para[22].ToString());
            faith5 = int.Parse(para[23].ToString());
            animName = para[24].ToString();
            heroScale = int.Parse(para[25].ToString());

            // The key is the same number as id, so rows are looked up by the parsed id.
            key = this.id;
        }
    }
}
