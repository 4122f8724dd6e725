/*
 * Appends each Error or Exception log message Unity reports, with local time and stack trace, to
 * error_log.txt in the persistent data path. DontDestroyOnLoad keeps it listening across scene
 * loads.
 */
using System;
using System.IO;
using UnityEngine;

public class ExceptionLogger : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(this);
        Application.logMessageReceived += HandleLog;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            string filePath = Application.persistentDataPath + "/error_log.txt";
            File.AppendAllText(filePath, $"[{DateTime.Now}]\n{logString}\n{stackTrace}\n\n");
        }
    }
}
