/*
 * Static front over Unity's default logger: Init switches logging on or off and, given an ILogger,
 * subscribes its Log to Application.logMessageReceived. Disable removes that subscription.
 */
using UnityEngine;

public class LogSys
{
    private static ILogger logger;

    public static ILogger Logger => logger;

    public bool IsOpen => Debug.unityLogger.logEnabled;

    private LogSys()
    {
    }

    public static void Init(ILogger _logger, bool isOpen = true)
    {
        Init(isOpen);
        logger = _logger;
        Enable();
    }

    public static void Init(bool isOpen = true)
    {
        Debug.unityLogger.logEnabled = isOpen;
    }

    public static void Filter(LogType logType=LogType.Log)
    {
        Debug.unityLogger.filterLogType = logType;
    }

    public static void Enable()
    {
        if (logger != null)
        {
            // Each call adds one more subscription, so calling Enable twice without Disable writes
            // every message twice.
            Application.logMessageReceived += logger.Log;
        }
    }

    public static void Disable()
    {
        if (logger != null)
        {
            Application.logMessageReceived -= logger.Log;
        }
    }
}
