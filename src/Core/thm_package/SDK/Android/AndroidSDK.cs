/*
 * Bridges to the current Android activity through Unity's Java interop: Init fetches the activity
 * from UnityPlayer, and every other call invokes a same-named method on it, so Init must run
 * first. It also holds a single pending callback for video ads, which runs only when the SDK
 * reports the video dismissed.
 */
using RalriDor;
using UnityEngine;

public class AndroidSDK : Singleton<AndroidSDK>
{
    private AndroidJavaObject mJavaObject;

    private AndroidJavaClass mJavaClass;

    public override void Init()
    {
        mJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        mJavaObject = mJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
    }

    public void ReportData(string s)
    {
        mJavaObject.Call("ReportData", s);
    }

    public void ReportDataS3(string s1, string s2, string s3)
    {
        mJavaObject.Call("ReportDataS3", s1, s2, s3);
    }

    public void ReportDataS5(string s1, string s2, string s3, string s4, string s5)
    {
        mJavaObject.Call("ReportDataS5", s1, s2, s3, s4, s5);
    }

    public void ReportDataS7(string s1, string s2, string s3, string s4, string s5, string s6, string s7)
    {
        mJavaObject.Call("ReportDataS7", s1, s2, s3, s4, s5, s6, s7);
    }

    private System.Action m_action;
    /// <summary>
    /// Only one callback is pending at a time, so a second call replaces the first; the Java method
    /// receives the type as its integer in text form.
    /// </summary>
    public bool ShowVideoAds(VideoAdsType type, System.Action action)
    {
        m_action = action;
        return mJavaObject.Call<bool>("ShowVideoAds",((int)type).ToString());
    }

    public void OnVideoClicked(VideoAdsType type)
    {
        
    }

    public void OnVideoShow(VideoAdsType type)
    {

    }

    public void OnVideoCancel(VideoAdsType type)
    {
        // Cancel and error drop the callback without running it.
        m_action = null;
        Debug.LogError("VideoCanceled");
        Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv,type,AdvResult.Cancel);
    }

    public void OnVideoDismiss(VideoAdsType type)
    {
        // Runs the callback at most once and then clears it, so a repeated dismiss does not run it
        // again.
        if (m_action != null)
        {
            m_action();
            m_action = null;
        }

        Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv,type,AdvResult.Success);
    }

    public void OnVideoError(VideoAdsType type, string msg)
    {
        m_action = null;
        Debug.LogError("VideoError");
        Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv,type,AdvResult.Invalid,new AdvErrorMsg(msg));
    }

    public void ShowBannerAds()
    {
        mJavaObject.Call("ShowBannerAds");
    }

    public void CloseBannerAds()
    {
        mJavaObject.Call("CloseBannerAds");
    }

    public void ShowInteractionAds()
    {
        mJavaObject.Call("ShowInteractionAds");
    }
}
