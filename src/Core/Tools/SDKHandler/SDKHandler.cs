/*
 * Receives ad events from the native SDK as strings and reacts per ad kind. Banner and interaction
 * events carry only a numeric event code and just show a tip and log it. Video events also carry
 * the video type and are forwarded to the matching AndroidSDK handler, which runs or drops the
 * pending reward callback.
 */
using RalriDor;
using DaldeTro;
using UnityEngine;

public class SDKHandler : MonoBehaviour
{
    /// <summary>
    /// 横幅
    /// </summary>
    public void OnBannerAdsEvent(string s)
    {
        // int.Parse throws on a non-numeric string; a number matching no handled event falls to
        // the default branch and is ignored.
        switch ((SDKAdsEvent) int.Parse(s))
        {
            case SDKAdsEvent.OnClicked:
                // Each case shows a tip and logs the same text at error level.
                MessageUtil.ShowMessageTip("Banner广告被点击了", 1.0f);
                Debug.LogError("Banner广告被点击了");
                break;
            case SDKAdsEvent.OnShow:
                MessageUtil.ShowMessageTip("Banner广告被显示了", 1.0f);
                Debug.LogError("Banner广告被显示了");
                break;
            case SDKAdsEvent.OnCancel:
                MessageUtil.ShowMessageTip("Banner广告被取消了", 1.0f);
                Debug.LogError("Banner广告被取消了");
                break;
            case SDKAdsEvent.OnDismiss:
                MessageUtil.ShowMessageTip("Banner广告结束了", 1.0f);
                Debug.LogError("Banner广告结束了");
                break;
            case SDKAdsEvent.OnError:
                MessageUtil.ShowMessageTip("Banner广告出错了", 1.0f);
                Debug.LogError("Banner广告出错了");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 插屏
    /// </summary>
    public void OnInteractionAdsEvent(string s)
    {
        // Same parsing and handling as the banner events, with the text naming the interaction ad.
        switch ((SDKAdsEvent) int.Parse(s))
        {
            case SDKAdsEvent.OnClicked:
                MessageUtil.ShowMessageTip("Interaction广告被点击了", 1.0f);
                Debug.LogError("Interaction广告被点击了");
                break;
            case SDKAdsEvent.OnShow:
                MessageUtil.ShowMessageTip("Interaction广告被显示了", 1.0f);
                Debug.LogError("Interaction广告被显示了");
                break;
            case SDKAdsEvent.OnCancel:
                MessageUtil.ShowMessageTip("Interaction广告被取消了", 1.0f);
                Debug.LogError("Interaction广告被取消了");
                break;
            case SDKAdsEvent.OnDismiss:
                MessageUtil.ShowMessageTip("Interaction广告结束了", 1.0f);
                Debug.LogError("Interaction广告结束了");
                break;
            case SDKAdsEvent.OnError:
                MessageUtil.ShowMessageTip("Interaction广告出错了", 1.0f);
                Debug.LogError("Interaction广告出错了");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 视频
    /// </summary>
    public void OnVideoAdsEvent(string s)
    {
        // Expects underscore-separated parts: event code, video type, then a message for errors;
        // for a payload "E_T_text", ss[0] is E, ss[1] is T and ss[2] is "text".
        var ss = s.Split('_');
        // The type is parsed before the event, so a payload without a second part throws before
        // any handler runs.
        VideoAdsType videoType = (VideoAdsType) int.Parse(ss[1]);
        
        switch ((SDKAdsEvent) int.Parse(ss[0]))
        {
            case SDKAdsEvent.OnClicked:
                Singleton<AndroidSDK>.Instance.OnVideoClicked(videoType);
                break;
            case SDKAdsEvent.OnShow:
                Singleton<AndroidSDK>.Instance.OnVideoShow(videoType);
                break;
            case SDKAdsEvent.OnCancel:
                Singleton<AndroidSDK>.Instance.OnVideoCancel(videoType);
                break;
            case SDKAdsEvent.OnDismiss:
                Singleton<AndroidSDK>.Instance.OnVideoDismiss(videoType);
                break;
            case SDKAdsEvent.OnError:
                // Only the error case reads a third part; a message that itself contains
                // underscores arrives cut at its first underscore.
                Singleton<AndroidSDK>.Instance.OnVideoError(videoType,ss[2]);
                break;
            default:
                break;
        }
    }
}
