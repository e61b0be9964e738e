/*
 * Shows whether each downloadable module is present and starts its download. Availability is
 * re-read whenever the page gains focus and again after every download attempt. Each button routes
 * through Download, which shows the shared status panel, awaits the library call, reports any
 * exception in a modal dialog and then restores the page. Initialize must supply the status panel
 * before any button is pressed.
 */
using System;
using System.Threading.Tasks;
using BGC.UI.Dialogs;
using Stimuli.DichoticSentences;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings page of the downloadable modules: the DSI English and Spanish sentences and the
/// audio-assessment noise, each with its availability and a Download button.
/// </summary>
public class ModulesPanel : SubFrame
{
    [SerializeField] private Text dsiEnglishStatus;
    [SerializeField] private Button dsiEnglishButton;
    [SerializeField] private Text dsiSpanishStatus;
    [SerializeField] private Button dsiSpanishButton;
    [SerializeField] private Text audioAssessmentStatus;
    [SerializeField] private Button audioAssessmentButton;

    /// <summary>
    /// Supplied by Initialize. It is shown only while a download runs.
    /// </summary>
    private StatusPanel statusPanel;

    private void Awake()
    {
        dsiEnglishButton.onClick.AddListener(() => Download("DSI English",
            () => DichoticSentencesLibrary.DownloadDichoticSentences(SentenceLanguage.English)));
        dsiSpanishButton.onClick.AddListener(() => Download("DSI Spanish",
            () => DichoticSentencesLibrary.DownloadDichoticSentences(SentenceLanguage.Spanish)));
        audioAssessmentButton.onClick.AddListener(() => Download("Audio Assessment Noise",
            AudioAssessmentLibrary.DownloadAudioAssessmentStimuli));
    }

    public void Initialize(StatusPanel statusPanel)
    {
        this.statusPanel = statusPanel;
    }

    public override void FocusAcquired()
    {
        ShowAvailability();
    }

    private void ShowAvailability()
    {
        dsiEnglishStatus.text = GetStatus("DSI English", DichoticSentencesLibrary.GetDichoticSentencesAvailable(SentenceLanguage.English));
        dsiSpanishStatus.text = GetStatus("DSI Spanish", DichoticSentencesLibrary.GetDichoticSentencesAvailable(SentenceLanguage.Spanish));
        audioAssessmentStatus.text = GetStatus("Audio Assessment Noise", AudioAssessmentLibrary.GetStimuliAvailable());
    }

    private static string GetStatus(string module, bool available) => $"{module}: {(available ? "Available" : "Not Downloaded")}";

    /// <summary>
    /// This is async void because it is a button handler. The try block catches failures of the
    /// awaited task so they reach the dialog instead of leaving the handler.
    /// </summary>
    private async void Download(string module, Func<Task> download)
    {
        statusPanel.gameObject.SetActive(true);
        statusPanel.Title = "Downloading";
        statusPanel.Status = module;
        try
        {
            await download();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Uses the inner exception's message when there is one and falls back to the outer
            // message otherwise.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Download Failed", $"{module}: {e.InnerException?.Message ?? e.Message}");
        }

        // Runs after both success and failure, so the panel is always hidden again and the status
        // lines are re-read.
        statusPanel.gameObject.SetActive(false);
        ShowAvailability();
    }
}
