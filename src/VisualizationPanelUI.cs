/*
 * Drives a visualization stage. ShowVisualization initializes a clone of the assessment and starts
 * building one stimulus. Update polls until every sound is ready, then shows either the error
 * report or the plot. The plotted flag gates all later work: dropdown changes and saving act only
 * on a finished stimulus, and Update acts only once. Plotting and saving always use stimulus index
 * 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.Audio;
using BGC.IO;
using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen of a visualization stage: builds the assessment's stimulus and plots it by type and
/// channel, saves it as WAV, and continues the battery.
/// </summary>
public class VisualizationPanelUI : ModePanel
{
    [SerializeField] private Dropdown plotTypeDropdown;
    [SerializeField] private Dropdown channelDropdown;
    [SerializeField] private Image plotImage;
    [SerializeField] private Text statusText;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button continueButton;

    private AssessmentInfo assessment;
    private StimulusCollectionRenderer renderer;
    private bool plotted;

    private void Awake()
    {
        plotTypeDropdown.ClearOptions();
        plotTypeDropdown.AddOptions(Enum.GetNames(typeof(PlotType)).ToList());
        channelDropdown.ClearOptions();
        channelDropdown.AddOptions(Enum.GetNames(typeof(AudioChannel)).ToList());
        // This is set before the listeners are added, so it does not trigger Plot. The casts in
        // Plot assume each option index equals its enum value.
        channelDropdown.value = (int)AudioChannel.Both;

        plotTypeDropdown.onValueChanged.AddListener(_ => Plot());
        channelDropdown.onValueChanged.AddListener(_ => Plot());
        saveButton.onClick.AddListener(Save);
        continueButton.onClick.AddListener(() => BatteryManager.AdvanceBatteryStage());
    }

    public void ShowVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);
        assessment.PopulateScriptContextOutputs(scriptContext);

        // Reset before the build so that Update and Plot wait for the new stimulus instead of
        // showing the previous one.
        plotted = false;
        plotImage.sprite = null;
        saveButton.interactable = false;
        statusText.text = $"Building {assessment.Name}...";
        // Only one stimulus is built, with a one-element array passed to BuildSet; every later
        // call uses index 0.
        renderer = assessment.StimulusCollection.ConstructSound(1);
        renderer.BuildSet(new[] { true });
    }

    private void Update()
    {
        // Polls every frame; once plotted is set, the outcome is not handled again.
        if (renderer == null || plotted || !renderer.AllSoundsReady) return;

        if (!string.IsNullOrEmpty(renderer.errorReport))
        {
            plotted = true;
            statusText.text = $"Stimulus Error: {renderer.errorReport}";
        }
        else if (renderer.cachedExceptions.Count == 0)
        {
            plotted = true;
            saveButton.interactable = true;
            Plot();
        }
    }

    private void Plot()
    {
        // Dropdown changes made before the build finishes, or after an error, do nothing.
        if (!plotted || !string.IsNullOrEmpty(renderer.errorReport)) return;

        PlotData data = renderer.GenerateGraphic(0, (PlotType)plotTypeDropdown.value, (AudioChannel)channelDropdown.value);
        // The sprite covers the whole texture, with its pivot at the centre.
        plotImage.sprite = Sprite.Create(data.plot, new Rect(0, 0, data.plot.width, data.plot.height), new Vector2(0.5f, 0.5f));
        // Only SimplePlotData carries bounds. E.g. a 2.5 s spectrogram from 100 to 8000 Hz reads
        // "x 0 to 2.5, y 100 to 8000".
        statusText.text = data is SimplePlotData simple
            ? $"{assessment.Name}: x {simple.xBounds.x:0.##} to {simple.xBounds.y:0.##}, y {simple.yBounds.x:0.##} to {simple.yBounds.y:0.##}"
            : $"{assessment.Name}: no stimuli";
    }

    private void Save()
    {
        // The file name is the sanitized assessment name plus the local time to the second, so
        // saves made in different seconds get different files.
        string path = Path.Combine(DataManagement.PathForDataSubDirectory("Stimuli"),
            $"{FilePath.SanitizeForFilename(assessment.Name)}_{DateTime.Now:yyyyMMdd_HHmmss}.wav");
        renderer.Save(0, path);
        statusText.text = $"Saved {path}";
        Debug.Log($"Stimulus saved to {path}");
    }
}
