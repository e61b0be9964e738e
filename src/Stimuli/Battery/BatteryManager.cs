using System.Threading.Tasks;
using BGC.Scripting;
using BGC.Settings;
using BGC.Users;
using Stimuli;
using UnityEngine;

/// <summary>
/// Holds the running battery; task screens advance or abort it.
/// </summary>
public static class BatteryManager
{
    private static IBatteryStageRunner runner;

    public static void StartBattery(Battery battery, GlobalRuntimeContext scriptContext, MenuManager menuManager)
    {
        LogManager.NewBatteryLog();
        runner = new StandardBatteryStageRunner(battery.Stages, scriptContext, menuManager);
        AdvanceBatteryStage();
    }

    /// <summary>
    /// Runs the next stage; when the battery has none left the protocol moves on.
    /// </summary>
    public static async void AdvanceBatteryStage()
    {
        IBatteryStageRunner current = runner;
        if (current == null)
        {
            return;
        }

        if (!await current.RunNextStage() && runner == current)
        {
            runner = null;
            await ProtocolManager.ExecuteNextElement(true);
        }
    }

    public static async void AbortBattery()
    {
        IBatteryStageRunner current = runner;
        if (current != null && await current.Abort(false) && runner == current)
        {
            runner = null;
        }
    }

    /// <summary>
    /// The innermost configuration of type T in the running batteries, else one with the defaults
    /// its display attributes give.
    /// </summary>
    public static T GetConfiguration<T>() where T : class, IBatteryStageConfiguration, new()
    {
        return runner?.GetConfiguration<T>() ?? new T();
    }
}

/// <summary>
/// Runs the batteries of the protocol named by the "Protocol" setting, one after another, sharing
/// one script context. The user's data keeps how many of them have been started, for each protocol.
/// </summary>
public static class ProtocolManager
{
    public static MenuManager MenuManager { get; set; }

    private const string NextElementKey = "ProtocolElement";

    private static GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Starts the next battery when startBattery is set (an aborted battery counts as run); shows the
    /// lockdown once none is left.
    /// </summary>
    public static async Task ExecuteNextElement(bool startBattery)
    {
        string protocolName = BaseSettingsMenu.GetSettingString("Protocol");
        Protocol protocol = ParameterFiles.Load<Protocol>("Protocols", protocolName);
        string nextElementKey = $"{NextElementKey}.{protocolName}";
        int nextElement = PlayerData.UserData.GetInt(nextElementKey);
        if (protocol == null || nextElement >= protocol.Batteries.Count)
        {
            MenuManager.InitiateLockdown("All assessments of this session are done. Thank you.", true);
            return;
        }

        if (!startBattery)
        {
            return;
        }

        string batteryName = protocol.Batteries[nextElement];
        PlayerData.UserData.SetInt(nextElementKey, nextElement + 1);
        Battery battery = ParameterFiles.Load<Battery>("Batteries", batteryName);
        if (battery == null)
        {
            Debug.LogError($"Protocol {protocol.Name}: missing battery \"{batteryName}\"");
            await ExecuteNextElement(true);
            return;
        }

        scriptContext ??= new GlobalRuntimeContext();
        BatteryManager.StartBattery(battery, scriptContext, MenuManager);
    }
}
