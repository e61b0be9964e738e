/*
 * Connects the pod for a pod initialization stage. StartPodInitialization and the Retry button
 * both call InitializePod, which hides both buttons, awaits PodManager.Initialize and shows the
 * description of its result.
 */
using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;

namespace Pod
{
    /// <summary>
    /// Connects the pod for a pod initialization stage and shows the result; success moves on to
    /// the next stage, a failure offers Retry and Continue.
    /// </summary>
    public class PodInitializationPanelUI : ModePanel
    {
        [SerializeField] private Text statusText;
        [SerializeField] private Button retryButton;
        [SerializeField] private Button continueButton;

        private void Awake()
        {
            retryButton.onClick.AddListener(InitializePod);
            continueButton.onClick.AddListener(BatteryManager.AdvanceBatteryStage);
        }

        public void StartPodInitialization(PodInitializationStageInfo stageInfo, GlobalRuntimeContext scriptContext)
        {
            InitializePod();
        }

        /// <summary>
        /// Being async void, this can serve directly as a button listener, but nothing awaits it,
        /// so an exception from PodManager.Initialize is not returned to any caller.
        /// </summary>
        private async void InitializePod()
        {
            statusText.text = "Connecting to the pod...";
            // Both buttons stay hidden while connecting, so a second attempt cannot start on top
            // of one already in progress.
            retryButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);

            PodManager.InitializeResult result = await PodManager.Initialize();
            statusText.text = PodManager.InitializeResultDescription(result);
            if (result == PodManager.InitializeResult.Success)
            {
                BatteryManager.AdvanceBatteryStage();
                return;
            }

            retryButton.gameObject.SetActive(true);
            continueButton.gameObject.SetActive(true);
        }
    }
}
