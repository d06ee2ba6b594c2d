/*
 * Contract for receiving a log message, its stack trace and LogType.
 */
using UnityEngine;

public interface ILogger
{
    void Log(string condition, string stackTrace, LogType type);
}
