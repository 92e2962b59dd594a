/*
 * Log helpers: each message goes to Unity's console and, tagged [Log] or [Error], to
 * HDebugLogger's file; Assert logs an error only when its condition is false.
 */
using UnityEngine;

/// <summary>
/// 日志：输出到控制台，并交给HDebugLogger写文件
/// </summary>
public static class HDebug
{
	public static void Log(object message, bool stack = false)
	{
		Debug.Log(message);
		// A null message reaches Debug.Log, then throws on ToString before the file write.
		HDebugLogger.LogToFile("[Log]", message.ToString(), stack);
	}

	public static void LogError(object message, bool stack = false)
	{
		Debug.LogError(message);
		HDebugLogger.LogToFile("[Error]", message.ToString(), stack);
	}

	public static void Assert(bool condition, string message, bool stack = false)
	{
		if (!condition)
		{
			LogError("Assert: " + message, stack);
		}
	}
}
