// Host: the Settings screen - SettingsInnerPanel with its pages, plus the content the pages' code expects of the scene.
using System.Collections.Generic;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;

public static class SettingsScene
{
    public static void Build()
    {
        // HostBuilder makes the panel and its pages; the fields read below come from what it
        // built.
        GameObject root = HostBuilder.Build(typeof(SettingsInnerPanel), "SettingsMenuScene");
        SettingsInnerPanel panel = root.GetComponent<SettingsInnerPanel>();

        PodCalibrationPanel calibration = HostBuilder.GetField<PodCalibrationPanel>(panel, "podCalibrationPanel");
        // AddOptions appends, so the order given here sets each option's index, e.g. "Compensate"
        // at 0 and "No Compensate" at 1.
        Options(calibration, "filterBehaviorDropdown", "Compensate", "No Compensate");
        Options(calibration, "micCalibrationTypeDropdown", "Average", "Maximum");

        SoundVerificationPanel verification = HostBuilder.GetField<SoundVerificationPanel>(panel, "soundVerificationPanel");
        Options(verification, "oscillatorLeftFilterTypeDropdown", "Default", "Broadband", "Narrowband", "Puretone");
        Options(verification, "oscillatorRightFilterTypeDropdown", "Default", "Broadband", "Narrowband", "Puretone");
        // Each pair shows and hides through the parent of its first member.
        ShareRow(verification, "oscillatorLeftFilterTypeDropdown", "oscillatorRightFilterTypeDropdown");
        ShareRow(verification, "oscillatorLeftFilterAdjustementField", "oscillatorRightFilterAdjustementField");
        ShareRow(verification, "oscillatorPulsingEnabledToggle", "oscillatorPulsingOnField", "oscillatorPulsingOffField");
        Slider levelSlider = HostBuilder.GetField<Slider>(verification, "levelSlider");
        // The level slider runs from 0 to 100.
        levelSlider.minValue = 0f;
        levelSlider.maxValue = 100f;

        PodStateVisualizer podState = HostBuilder.GetField<PodStateVisualizer>(panel, "podStateVisualizer");
        foreach (string window in new[] { "outputWindowA", "outputWindowB" })
        {
            // A ScrollRect goes on the parent of each output text, not on the text itself.
            HostBuilder.GetField<Text>(podState, window).transform.parent.gameObject.AddComponent<ScrollRect>();
        }

        // Activated only after the pages are filled in.
        root.SetActive(true);
    }

    private static void Options(Component page, string dropdownField, params string[] options)
    {
        HostBuilder.GetField<Dropdown>(page, dropdownField).AddOptions(new List<string>(options));
    }

    /// <summary>
    /// Moves each other field into the first field's parent and destroys the parent it left. The
    /// whole group then shows and hides through that one parent.
    /// </summary>
    private static void ShareRow(Component page, string firstField, params string[] otherFields)
    {
        Transform row = HostBuilder.GetField<Component>(page, firstField).transform.parent;
        foreach (string field in otherFields)
        {
            Transform own = HostBuilder.GetField<Component>(page, field).transform;
            Transform ownRow = own.parent;
            // false keeps the local position, rotation and scale instead of the world ones.
            own.SetParent(row, false);
            // DestroyImmediate removes the emptied row at once rather than at the end of the
            // frame.
            Object.DestroyImmediate(ownRow.gameObject);
        }
    }
}
