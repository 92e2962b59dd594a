/*
 * Writes timestamped, tagged log lines to one file per hour in the Log folder under the persistent
 * data path. Init must run first. It builds the file name, deletes log files that its name check
 * rejects, and opens the file for appending with AutoFlush. If any of these steps throws, the
 * writer stays null and LogToFile quietly does nothing.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using DaldeTro;

public class HDebugLogger
{
	public static string LogFileName = string.Empty;
	public static string LogFilePath = string.Empty;
	public static StreamWriter LogFileWriter;

	public static void Init()
	{
		LogFilePath = UnityEngine.Application.persistentDataPath + "/Log/";
		// The sortable format is yyyy-MM-ddTHH:mm:ss. Cutting six characters drops :mm:ss, and
		// dashes become underscores, so the name takes the shape yyyy_MM_ddTHH.log.
		LogFileName = CommonMethod.GetNow().GetDateTimeFormats('s')[0].ToString();
		LogFileName = LogFileName.Substring(0, LogFileName.Length - 6);
		LogFileName = LogFileName.Replace("-", "_");
		LogFileName = LogFileName.Replace(" ", string.Empty);
		LogFileName += ".log";

		string fullPath = LogFilePath + LogFileName;
		try
		{
			if (!Directory.Exists(LogFilePath))
			{
				Directory.CreateDirectory(LogFilePath);
			}
			else
			{
				string[] files = Directory.GetFiles(LogFilePath);
				for (int i = 0; i < files.Length; ++i)
				{
					if (LogFileValid(files[i]) == false)
					{
						HDebug.Log("Delete file: " + files[i]);
						FileInfo file = new FileInfo(files[i]);
						file.Delete();
					}
					else
					{
						HDebug.Log("Keep file: " + files[i]);
					}
				}
			}

			FileInfo fileInfo = new FileInfo(fullPath);
			if (fileInfo.Exists)
				LogFileWriter = fileInfo.AppendText();
			else
				LogFileWriter = fileInfo.CreateText();

			LogFileWriter.AutoFlush = true;
		}
		catch (Exception exp)
		{
			LogFileWriter = null;
			HDebug.Log("exception: " + exp.ToString());
		}
	}

	public static void OnDestroy()
	{
		if (LogFileWriter != null)
		{
			LogFileWriter.Close();
			LogFileWriter.Dispose();
		}
	}

	static string GetLogText(string tag, string message)
	{
		DateTime now = CommonMethod.GetNow();
		// The time is followed directly by the tag, so tag "UI" and message "x" give something
		// like 12:00:00.000UI::x.
		return string.Format("{0}{1}::{2}", now.ToString("HH:mm:ss.fff"), tag, message);
	}

	static bool LogFileValid(string fileName)
	{
		try
		{
			// The last 17 characters match the yyyy_MM_ddTHH.log shape, and their first 10 parse
			// as midnight of that day. Only files dated today pass the 24-hour test. Names that
			// are too short or shaped differently throw here and are deleted as well.
			string timeString = fileName.Substring(fileName.Length - 17, 10);
			DateTime logDateTime = DateTime.ParseExact(timeString, "yyyy_MM_dd", CultureInfo.CurrentCulture);
			DateTime now = CommonMethod.GetNow();
			TimeSpan timeSpace = now - logDateTime;

			return timeSpace.TotalHours < 24;
		}
		catch (Exception)
		{
			HDebug.Log("Exception fileName: "+fileName);
			return false;
		}
	}

	/// <summary>
	/// Calls to this method are compiled away unless FILE_LOG is defined.
	/// </summary>
	[Conditional("FILE_LOG")]
	public static void LogToFile(string tag, string message, bool stack)
	{
		if (LogFileWriter == null)
			return;

		LogFileWriter.WriteLine(GetLogText(tag, message));
		if (stack == true)
			LogFileWriter.WriteLine(StackTraceUtility.ExtractStackTrace());
	}
}
