using System;
using BGC.Settings;
using BGC.Web;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Asks the app server (setting "AppServerURL") whether this app version is still accepted.
/// </summary>
public static class AWSServer
{
    /// <summary>
    /// callback(internet, validServerVersion) runs on the main thread. An unreachable or failing
    /// server gives internet false and the version counted as valid.
    /// </summary>
    public static void UsingAcceptedServerVersion(StatusPanel statusPanel, Action<bool, bool> callback)
    {
        statusPanel.Title = "Connecting";
        statusPanel.Status = "Checking app version...";

        string url = $"{BaseSettingsMenu.GetSettingString("AppServerURL")}/version" +
            $"?app={Uri.EscapeDataString(ApplicationData.Name)}&version={Uri.EscapeDataString(Application.version)}";
        Rest.GetRequest(url, response =>
        {
            if (response.Result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"App server not reached: {response.Error}");
                callback(false, true);
                return;
            }
            callback(true, response.DownloadAsJsonValue["Accepted"].AsBoolean);
        }, 10);
    }
}
