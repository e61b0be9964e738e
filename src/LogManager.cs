using System;
using System.IO;
using BGC.Users;
using BGC.Utility;
using LightJson;
using Stimuli;
using UnityEngine;

/// <summary>
/// Creates the app's JSON log files. Each goes to the current user's Logs folder, where it stays
/// pending until LogFilesToS3 uploads it.
/// </summary>
public static class LogManager
{
    private static GeneralPartLog batteryLog;

    /// <summary>The folder of a user's pending log files.</summary>
    public static string LogsDirectory(string userName) => Path.Combine(PlayerData.UserDirectory(userName), "Logs");

    /// <summary>Begins the log of a battery that starts; GetBatteryLog creates it at its first entry.</summary>
    public static void NewBatteryLog() => batteryLog = null;

    /// <summary>The log of the running battery: one entry per task summary.</summary>
    public static GeneralPartLog GetBatteryLog()
    {
        return batteryLog ?? (batteryLog = CreateGeneralLog("Battery", null, null, null));
    }

    public static GeneralPartLog CreateGeneralLog(
        string logName,
        JsonObject parameters,
        JsonObject runtimeContext,
        JsonObject additionalHeader)
    {
        JsonObject header = new JsonObject
        {
            { "LogName", logName },
            { "UserName", PlayerData.UserName },
            { "Application", ApplicationData.Name },
            { "Version", Application.version },
            { "StartTime", Epoch.Time },
            { "Parameters", parameters },
            { "RuntimeContext", runtimeContext }
        };
        if (additionalHeader != null)
        {
            foreach (var pair in additionalHeader)
            {
                header[pair.Key] = pair.Value;
            }
        }

        string fileName = Path.Combine(LogsDirectory(PlayerData.UserName), $"{logName}_{DateTime.Now:yyyyMMdd_HHmmss_fff}");
        string path = fileName + ".json";
        for (int i = 1; File.Exists(path); i++)
        {
            path = $"{fileName}_{i}.json";
        }
        return new GeneralPartLog(path, header);
    }

    /// <summary>The trial log of an assessment run.</summary>
    public static GeneralPartLog CreateNewAssessmentLogFile(
        string assessmentName,
        TaskType taskType,
        AssessmentInfo assessment,
        JsonObject scriptContext)
    {
        return CreateGeneralLog(assessmentName, assessment.Serialize(), scriptContext,
            new JsonObject { { "TaskType", taskType.ToString() } });
    }

    /// <summary>An assessment's summary, logged to the battery log.</summary>
    public static void LogAssessment(
        string assessmentName,
        double startTime,
        JsonObject outputs,
        JsonObject scriptContext,
        JsonObject logData)
    {
        GetBatteryLog().LogJsonObject(assessmentName, startTime, new JsonObject
        {
            { "Outputs", outputs },
            { "ScriptContext", scriptContext },
            { "Results", logData }
        });
    }
}
