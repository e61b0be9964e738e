/*
 * Walks the migration records in order and skips users who turned PushLogs off or have no pending
 * files. Each remaining file is uploaded with a PUT, one at a time, with each upload awaited
 * before the next starts. Two reporters carry progress: the user name once per user with files,
 * and the number of files left before each upload, ending with 0. The server address is read once
 * per call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BGC.Settings;
using BGC.Users;
using BGC.Web;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Uploads the pending log files of every user to the app server (setting "AppServerURL").
/// </summary>
public static class LogFilesToS3
{
    /// <summary>
    /// Users whose "PushLogs" value is false are skipped. Each file the server accepts is moved
    /// to the user's Logs/Uploaded folder; a failed file stays pending for the next run.
    /// </summary>
    public static async Task MigrateFiles(
        List<MigrationData> migrationData,
        IProgress<string> reportUserName,
        IProgress<int> reportRemainingFiles,
        string applicationName)
    {
        string server = BaseSettingsMenu.GetSettingString("AppServerURL");
        foreach (MigrationData user in migrationData)
        {
            // A null PushLogs value counts as allowed, so only an explicit false skips the user.
            if (!user.Values["PushLogs"].IsNull && !user.Values["PushLogs"].AsBoolean)
            {
                continue;
            }

            string logsDirectory = LogManager.LogsDirectory(user.UserName);
            if (!Directory.Exists(logsDirectory))
            {
                continue;
            }
            // GetFiles lists only the top folder, so files already moved into the Uploaded
            // subfolder are not sent again.
            string[] files = Directory.GetFiles(logsDirectory);
            if (files.Length == 0)
            {
                continue;
            }

            reportUserName.Report(user.UserName);
            string uploadedDirectory = Path.Combine(logsDirectory, "Uploaded");
            Directory.CreateDirectory(uploadedDirectory);

            for (int i = 0; i < files.Length; i++)
            {
                // This counts the files still to go, including this one. For three files it
                // reports 3, 2 and 1, and then 0 after the loop.
                reportRemainingFiles.Report(files.Length - i);
                string fileName = Path.GetFileName(files[i]);
                string url = $"{server}/upload?app={Uri.EscapeDataString(applicationName)}" +
                    $"&organization={Uri.EscapeDataString(user.Values["Organization"].AsString ?? "")}" +
                    $"&study={Uri.EscapeDataString(user.Values["Study"].AsString ?? "")}" +
                    $"&user={Uri.EscapeDataString(user.UserName)}&file={Uri.EscapeDataString(fileName)}";

                WebRequestResponse response = await Rest.PutRequestAsync(url, null, File.ReadAllText(files[i]), 0, CancellationToken.None);
                if (response.Result == UnityWebRequest.Result.Success)
                {
                    // Overwrite is true, so a same-named file already in Uploaded is replaced
                    // instead of making the move throw.
                    File.Move(files[i], Path.Combine(uploadedDirectory, fileName), true);
                }
                else
                {
                    Debug.LogWarning($"Upload of {fileName} failed: {response.Error}");
                }
            }
            reportRemainingFiles.Report(0);
        }
    }
}
