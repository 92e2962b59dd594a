/*
 * Sends analytics events to the Android SDK wrapper and to the Unity log. Each parameter goes out
 * as a pair: its type name and its ToString text. The wrapper structs give a plain int or string a
 * distinct type name while printing only the inner value.
 */
using UnityEngine;

#region 增加的自定义上报消息类型

/// <summary>
/// 关卡信息
/// </summary>
public struct Level
{
    public int innerValue;

    public Level(int a)
    {
        innerValue = a;
    }

    public override string ToString()
    {
        return innerValue.ToString();
    }
}

/// <summary>
/// 数量信息
/// </summary>
public struct Amount<T>
{
    public T innerValue;

    public Amount(T a)
    {
        innerValue = a;
    }

    /// <summary>
    /// Lets a raw T be passed wherever an Amount&lt;T&gt; is expected.
    /// </summary>
    public static implicit operator Amount<T>(T a)
    {
        return new Amount<T>(a);
    }

    public override string ToString()
    {
        return innerValue.ToString();
    }
}

/// <summary>
/// 关卡信息
/// </summary>
public struct Stage
{
    public int innerValue;

    public Stage(int a)
    {
        innerValue = a;
    }

    public override string ToString()
    {
        return innerValue.ToString();
    }
}

/// <summary>
/// 广告失败信息
/// </summary>
public struct AdvErrorMsg
{
    public string innerValue;

    public AdvErrorMsg(string s)
    {
        innerValue = s;
    }

    public override string ToString()
    {
        return innerValue;
    }
}

#endregion

public class ReportManager:Singleton<ReportManager>
{
    public void Report<T1, T2, T3>(ReportType type, T1 para1, T2 para2, T3 para3)
    {
        Debug.Log("report " + type + " " + para1 + " " + para2 + " " + para3);
        // typeof(...).ToString() gives the full type name, such as Amount`1[System.Int32] for
        // Amount<int>, or the enum type's name for enum arguments. A null reference-type argument
        // makes ToString throw.
        var para1Type = typeof(T1).ToString();
        var para1Val = para1.ToString();
        var para2Type = typeof(T2).ToString();
        var para2Val = para2.ToString();
        var para3Type = typeof(T3).ToString();
        var para3Val = para3.ToString();
        // The event name plus three type/value pairs makes seven strings; the shorter overloads
        // send five strings and three strings.
        Singleton<AndroidSDK>.Instance.ReportDataS7(type.ToString(), para1Type, para1Val, para2Type, para2Val, para3Type, para3Val);
    }

    public void Report<T1, T2>(ReportType type, T1 para1, T2 para2)
    {
        Debug.Log("report " + type + " " + para1 + " " + para2);
        var para1Type = typeof(T1).ToString();
        var para1Val = para1.ToString();
        var para2Type = typeof(T2).ToString();
        var para2Val = para2.ToString();
        Singleton<AndroidSDK>.Instance.ReportDataS5(type.ToString(), para1Type, para1Val, para2Type, para2Val);
    }

    public void Report<T1>(ReportType type, T1 para1)
    {
        Debug.Log("report " + type + " " + para1);
        var para1Type = typeof(T1).ToString();
        var para1Val = para1.ToString();
        Singleton<AndroidSDK>.Instance.ReportDataS3(type.ToString(), para1Type, para1Val);
    }

    /// <summary>
    /// Events without parameters send only their name.
    /// </summary>
    public void Report(ReportType type)
    {
        Debug.Log("report " + type);
        Singleton<AndroidSDK>.Instance.ReportData(type.ToString());

    }
}
