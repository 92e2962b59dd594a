/*
 * Static helpers shared by the game. ShowAds plays a rewarded video through the Android SDK on
 * Android, and elsewhere pauses the game and shows an ad panel. The time helpers read game time
 * from VerifyManager or UTC from the system clock. The sprite helpers load atlas sprites by
 * enum-derived names and claw part sprites by table names, and GetMaxLevelClaw picks the claw
 * level the arm sprites show.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;

namespace DaldeTro
{
    /// <summary>
    /// 通用方法
    /// </summary>
    public class CommonMethod
    {
        public enum AtlasType
        {
            UI,
        }

        /// <summary>
        /// 勾爪图片的部件
        /// </summary>
        public enum ClawComponet
        {
            CompleteClaw,
            Behind,
            Mouth,
            Front,
        }

        /// <summary>
        /// 播放激励视频，看完后回调。手机上走SDK，其它平台用假广告，播放时游戏时间暂停
        /// </summary>
        public static void ShowAds(VideoAdsType type, Action action)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Singleton<AndroidSDK>.Instance.ShowVideoAds(type, action);
                return;
            }

            // Game time stops while the ad panel is up; the callback sets timeScale back to 1, not
            // to any earlier value, and does so even when action is null.
            Time.timeScale = 0f;
            Singleton<UIControlManager>.Instance.JumpToPanel<AdverPanel>(PanelType.Adver).SetCallBack(() =>
            {
                Time.timeScale = 1f;
                if (action != null)
                {
                    action();
                }
            });
        }

        public static DateTime GetNow()
        {
            // Game clock from VerifyManager; GetUtcNow below uses the system clock instead.
            return Singleton<RalriDor.VerifyManager>.Instance.GetNowTime();
        }

        public static DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        public static Vector2 GetScreenSize()
        {
            return new Vector2(Screen.width, Screen.height);
        }

        /// <summary>
        /// Squared distance with no square root, to compare with a squared radius. Example: (0,0,0)
        /// and (1,2,2) give 9, a distance of 3.
        /// </summary>
        public static float SqrDistance(Vector3 a, Vector3 b)
        {
            float x = a.x - b.x;
            float y = a.y - b.y;
            float z = a.z - b.z;
            return x * x + y * y + z * z;
        }

        /// <summary>
        /// 展览馆收益是否在多倍时间内
        /// </summary>
        public static bool DoubleEarnCheck()
        {
            // True only strictly before the end time.
            return GetNow() < Singleton<DataManager>.Instance.m_doubleCatEarnEndTime;
        }

        /// <summary>
        /// 当前使用的强化勾爪等级：强化等级，或看广告试用的等级
        /// </summary>
        public static int GetMaxLevelClaw()
        {
            // Example: enhance level 3 and ad trial level 5 give 5.
            return Mathf.Max((int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV), MonoSingleton<DollManager>.Instance.AdsClawLevel);
        }

        public static string IntToBigIntStr(int value)
        {
            return ((BigValue)value).ToIntString();
        }

        /// <summary>
        /// 减益道具：冰冻勾爪、勾爪攻击减半、娃娃变大
        /// </summary>
        public static bool IsDeBuffDoll(DollType type)
        {
            return type == DollType.FrozenHandItem || type == DollType.HandAttackDownItem || type == DollType.EnlargeItem;
        }

        public static Sprite GetSprite(AtlasType type, string name)
        {
            // The atlas path comes from the enum name, so AtlasType.UI loads UIAtlas/UI.
            return Resources.Load<SpriteAtlas>("UIAtlas/" + type.ToString()).GetSprite(name);
        }

        public static Sprite GetRewardIcon(AllRewardType type)
        {
            return GetSprite(AtlasType.UI, type.ToString());
        }

        public static Sprite GetBuffIcon(BuffType type)
        {
            // The sprite name is the member name with a Buff prefix; GetBuffCircle below uses a
            // BuffCircle prefix.
            return GetSprite(AtlasType.UI, "Buff" + type.ToString());
        }

        public static Sprite GetBuffCircle(BuffType type)
        {
            return GetSprite(AtlasType.UI, "BuffCircle" + type.ToString());
        }

        /// <summary>
        /// 整爪按强化等级取；头后、嘴、头前按勾爪等级取，没有则为null
        /// </summary>
        public static Sprite GetComponentSprite(ClawComponet part, int level)
        {
            string name;
            switch (part)
            {
                case ClawComponet.CompleteClaw:
                    // The whole claw reads ClawsDic and returns at once, so it skips the
                    // empty-name check below.
                    return Resources.Load<SpriteAtlas>("UIAtlas/HandSprites").GetSprite(Singleton<JsonConfigManager>.Instance.ClawsDic[level].handBaseIcon);
                case ClawComponet.Behind:
                    name = Singleton<JsonConfigManager>.Instance.HandDic[level].HeadBehind;
                    break;
                case ClawComponet.Mouth:
                    name = Singleton<JsonConfigManager>.Instance.HandDic[level].Features;
                    break;
                // Front and any other value fall here.
                default:
                    name = Singleton<JsonConfigManager>.Instance.HandDic[level].HeadFront;
                    break;
            }
            // An empty name in HandDic means the level has no such part.
            if (name == string.Empty)
            {
                return null;
            }
            return Resources.Load<Sprite>("Sprites/Cloth/" + name);
        }
    }
}
