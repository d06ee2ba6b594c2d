/*
 * Writes each Unity log message to log.txt, reopening the file in append mode for every message.
 * The constructor picks the folder by platform and, by default, deletes any earlier file so each
 * run starts with an empty log.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class FileLogger : ILogger
{
    private readonly string path;

    public FileLogger(bool isClear = true)
    {
        // Platforms not listed here write to persistentDataPath too.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                path = Path.Combine(Application.persistentDataPath, "log.txt");
                break;
            // In the editor dataPath is the project's Assets folder, so editor logs land there.
            case RuntimePlatform.WindowsEditor:
                path = Path.Combine(Application.dataPath, "log.txt");
                break;
            case RuntimePlatform.WindowsPlayer:
                path = Path.Combine(Application.dataPath, "log.txt");
                break;
            case RuntimePlatform.Android:
                path = Path.Combine(Application.persistentDataPath, "log.txt");
                break;
            default:
                path = Path.Combine(Application.persistentDataPath, "log.txt");
                break;
        }

        if (isClear && File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public void Log(string condition, string stackTrace, LogType type)
    {
        // Opening and disposing the writer on each call holds no file handle between messages.
        // Each line is flushed to disk by the time Log returns, at the cost of one file open per
        // message.
        using (StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
        {
            string content = string.Format("[{0}] {1}: {2}\n{3}", GetNowTime(), type, condition, stackTrace);
            sw.WriteLine(content);
        }
    }

    private string GetNowTime()
    {
        return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
    }
}
