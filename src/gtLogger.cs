using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's logger. Every message goes straight to the engine log (UnityEngine.Debug) as
/// "[category] text"; while a logger instance is the singleton (gtGameManager.Logger, set in
/// Awake) the messages are also kept, so the console's "dumplog" can print them again
/// (FlushLogs). Formats are filled with string.Format only when arguments are given, so a
/// message holding braces (JSON) is logged as it is.
/// </summary>
public class gtLogger
{
    #region Fields

    /// <summary>At most this many messages are kept; the oldest are dropped first.</summary>
    const int maxStoredLogs = 500;

    static gtLogger instance = null;

    /// <summary>Warnings already given by LogWarningOnce, as "category|message".</summary>
    static readonly HashSet<string> warnedOnce = new HashSet<string>();

    readonly List<string> storedLogs = new List<string>();

    #endregion

    #region Singleton

    public gtLogger()
    {
    }

    /// <summary>
    /// Makes this logger the one that keeps the messages.
    /// </summary>
    public void SetAsSingleton()
    {
        instance = this;
    }

    /// <summary>
    /// Drops the singleton and everything it kept (on application quit).
    /// </summary>
    public static void Destroy()
    {
        if (instance != null)
        {
            instance.storedLogs.Clear();
        }

        instance = null;
        warnedOnce.Clear();
    }

    #endregion

    #region Stored logs

    /// <summary>
    /// Forgets the kept messages.
    /// </summary>
    public static void ClearLogs()
    {
        if (instance != null)
        {
            instance.storedLogs.Clear();
        }
    }

    /// <summary>
    /// Writes every kept message to the engine log again, oldest first, then forgets them.
    /// </summary>
    public static void FlushLogs()
    {
        if (instance == null)
        {
            return;
        }

        List<string> logs = new List<string>(instance.storedLogs);
        instance.storedLogs.Clear();
        for (int i = 0; i < logs.Count; ++i)
        {
            Debug.Log(logs[i]);
        }
    }

    #endregion

    #region Log

    public static void Log(string message)
    {
        Write(LogLevel.Info, null, message, null);
    }

    public static void Log(string category, string format, params object[] args)
    {
        Write(LogLevel.Info, category, format, args);
    }

    #endregion

    #region LogSuccess

    public static void LogSuccess(string message)
    {
        Write(LogLevel.Success, null, message, null);
    }

    public static void LogSuccess(string category, string format, params object[] args)
    {
        Write(LogLevel.Success, category, format, args);
    }

    #endregion

    #region LogWarning

    public static void LogWarning(string message)
    {
        Write(LogLevel.Warning, null, message, null);
    }

    public static void LogWarning(string category, string format, params object[] args)
    {
        Write(LogLevel.Warning, category, format, args);
    }

    /// <summary>
    /// Gives the warning only the first time this category and message are seen.
    /// </summary>
    public static void LogWarningOnce(string category, string message)
    {
        if (!warnedOnce.Add(category + "|" + message))
        {
            return;
        }

        Write(LogLevel.Warning, category, message, null);
    }

    #endregion

    #region LogError

    public static void LogError(string message)
    {
        Write(LogLevel.Error, null, message, null);
    }

    public static void LogError(string category, string format, params object[] args)
    {
        Write(LogLevel.Error, category, format, args);
    }

    /// <summary>
    /// Logs the error code by name ("BadData").
    /// </summary>
    public static void LogError(string category, gtErrorCode errorCode)
    {
        Write(LogLevel.Error, category, errorCode.ToString(), null);
    }

    /// <summary>
    /// Logs the error code by name followed by the message ("BadOperation: No LanguageInfo").
    /// </summary>
    public static void LogError(string category, gtErrorCode errorCode, string format, params object[] args)
    {
        Write(LogLevel.Error, category, errorCode.ToString() + ": " + FormatMessage(format, args), null);
    }

    #endregion

    #region Helpers

    enum LogLevel
    {
        Info,
        Success,
        Warning,
        Error
    }

    static void Write(LogLevel level, string category, string format, object[] args)
    {
        string text = FormatMessage(format, args);
        if (!string.IsNullOrEmpty(category))
        {
            text = "[" + category + "] " + text;
        }

        switch (level)
        {
            case LogLevel.Success:
                text = "SUCCESS " + text;
                Debug.Log(text);
                break;
            case LogLevel.Warning:
                text = "WARNING " + text;
                Debug.Log(text);
                break;
            case LogLevel.Error:
                Debug.LogError(text);
                break;
            default:
                Debug.Log(text);
                break;
        }

        Store(level, text);
    }

    static void Store(LogLevel level, string text)
    {
        if (instance == null)
        {
            return;
        }

        if (level == LogLevel.Error)
        {
            text = "ERROR " + text;
        }

        instance.storedLogs.Add(text);
        if (instance.storedLogs.Count > maxStoredLogs)
        {
            instance.storedLogs.RemoveAt(0);
        }
    }

    /// <summary>
    /// Fills the format when arguments are given. A format that does not fit its arguments is
    /// logged as it is, followed by the arguments.
    /// </summary>
    static string FormatMessage(string format, object[] args)
    {
        if (format == null)
        {
            format = "null";
        }

        if (args == null || args.Length == 0)
        {
            return format;
        }

        try
        {
            return string.Format(format, args);
        }
        catch (FormatException)
        {
            return format + " " + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
        }
    }

    #endregion
}
