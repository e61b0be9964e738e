// Host: registers the main scene and a builder for every scene MenuManager loads.
using System;
using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using ACT.WordList;
using Cognitive.DogsAndMonkeys;
using KnowledgeBuilder;
using Lameback;
using Pod;
using PL;
using PL.LandoltC;
using PL.Periphery;
using PL.TL;
using SimpleStimulusResponse.PART;
using Stimuli;
using Stimuli.Pod;
using UnityEngine;
using Vision;

public static class Scenes
{
    /// <summary>
    /// Registered apart from the table, with a builder of its own.
    /// </summary>
    public const string MainScene = "MainScene";

    /// <summary>Scenes whose root is just their panel, built by HostBuilder ("HubScene" is the hub stages' default).</summary>
    private static readonly (string scene, Type panel)[] panelScenes =
    {
        ("TitleScene", typeof(TitleScreenUI)),
        ("BatteryEditorScene", typeof(BatteryCustomizationUI)),
        ("AssessmentEditorScene", typeof(AssessmentSettingsUI)),
        ("ManageEditorScene", typeof(ManagePanelUI)),
        ("ViewReportsScene", typeof(ViewReportsPanelUI)),
        ("InstructionsScene", typeof(InstructionsPanelUI)),
        ("SoundLevelWarningScene", typeof(SoundLevelDialog)),
        ("InputScene", typeof(InputPanelUI)),
        ("BreakScene", typeof(BreakPanelUI)),
        ("ReportScene", typeof(ReportPanelUI)),
        ("PodInitializationScene", typeof(PodInitializationPanelUI)),
        ("VisualizationScene", typeof(VisualizationPanelUI)),
        ("QAAQTaskScene", typeof(QAAQTaskEngine)),
        ("CRMGridTaskScene", typeof(SpatialReleaseEngine)),
        ("SwipeTaskScene", typeof(SwipeTaskEngine)),
        ("DialTaskScene", typeof(DialTaskEngine)),
        ("DigitSequenceTaskScene", typeof(DigitSequenceEngine)),
        ("YesNoTaskScene", typeof(global::YesNoTaskEngine)),
        ("OpenIntervalTaskScene", typeof(OpenIntervalTaskEngine)),
        ("CustomSelectionTaskScene", typeof(CustomSelectionTaskEngine)),
        ("DogsAndMonkeysTaskScene", typeof(DogsAndMonkeysEngine)),
        ("SurveyScene", typeof(SurveyPanelUI)),
        ("WordListScene", typeof(WordListTaskEngine)),
        ("DrawingScene", typeof(DrawingTaskEngine)),
        ("TrailMakingScene", typeof(TrailMakingTaskEngine)),
        ("QuestionScene", typeof(QuestionTaskEngine)),
        ("PipesScene", typeof(PipesTaskEngine)),
        ("AvdatScene", typeof(AvdatTaskEngine)),
        ("ReadingSpeedScene", typeof(ReadingSpeedTaskEngine)),
        ("SpaceRaceScene", typeof(SpaceRaceEngine)),
        ("SpaceRaceTutorialScene", typeof(SpaceRaceEngineTutorial)),
        ("D2", typeof(D2Engine)),
        ("LetterNumberSpan", typeof(LetterNumberSpanEngine)),
        ("Flanker", typeof(FlankerEngine)),
        ("nearTransferTask", typeof(LameBackBase)),
        ("RuleSwitch", typeof(RuleSwitchEngine)),
        ("PLAssessmentEditorScene", typeof(PLAssessmentSettingsUI)),
        ("PLABTaskScene", typeof(ABTaskEngine)),
        ("PLYesNoTaskScene", typeof(PL.YesNoTaskEngine)),
        ("PLPeripheryTaskScene", typeof(PeripheryTaskEngine)),
        ("PLTLTaskScene", typeof(TLTaskEngine)),
        ("PLLandoltCTaskScene", typeof(LandoltCTaskEngine)),
        ("PLLuminanceScene", typeof(LuminanceCalibrationUI)),
        ("PodViewCalibrationScene", typeof(ViewPodCalibrationPanel)),
        ("PASATPlusScene", typeof(PasatPlusEngine)),
        ("EFMatHubTaskScene", typeof(EFMatHubTaskModePanel)),
        ("EFMatFlankerTaskScene", typeof(EFMatFlankerTaskModePanel)),
        ("EFMatCountermandingTaskScene", typeof(EFMatCountermandingTaskModePanel)),
        ("EFMatRuleSwitchTaskScene", typeof(EFMatRuleSwitchTaskModePanel)),
        ("EFMatCancellationTaskScene", typeof(EFMatCancellationTaskModePanel)),
        ("EFMatMagnitudeTaskScene", typeof(EFMatMagnitudeTaskModePanel)),
        ("EFMatStroopTaskScene", typeof(EFMatStroopTaskModePanel)),
        ("EFMatCorsiTaskScene", typeof(EFMatCorsiTaskModePanel)),
        ("EFMatCorsiDistractorTaskScene", typeof(EFMatCorsiDistractorTaskModePanel)),
        ("EFMatNumberLineTaskScene", typeof(EFMatNumberLineTaskModePanel)),
        ("EFMatPasatTaskScene", typeof(EFMatPasatTaskModePanel)),
        ("EFMatFluencyTaskScene", typeof(EFMatFluencyTaskModePanel)),
        ("SimpleStimulusResponseTaskScene", typeof(SimpleStimulusResponseTaskModePanel)),
        ("VisionContourTaskScene", typeof(GaborContourTaskEngine)),
        ("VisionContourTutorialScene", typeof(GaborContourTutorialEngine)),
        ("ER40Scene", typeof(ER40Engine)),
        ("PodYesNoTaskScene", typeof(PodYesNoTaskEngine)),
        ("PodDialTaskScene", typeof(PodDialTaskEngine)),
        ("PodOpenIntervalTaskScene", typeof(PodOpenIntervalTaskEngine)),
        ("PodCustomSelectionTaskScene", typeof(PodCustomSelectionTaskEngine)),
        ("ControlledEditorScene", typeof(ControlledSettingsUI)),
        ("TaskSwitch2", typeof(SunAndMoonTaskEngine)),
        ("SAAT", typeof(UFOTaskEngine)),
        ("TNT", typeof(TriangleTraceTaskEngine)),
        ("KnowledgeBuildersScene", typeof(KBModePanel)),
        ("TestAudioScene", typeof(TestAudioPanelUI)),
        ("HubScene", typeof(HubPanelUI)),
    };

    /// <summary>
    /// Registers the main scene, each table entry, then the scenes with builders of their own. The
    /// table holds two types named YesNoTaskEngine: the global one serves YesNoTaskScene, and PL's
    /// serves PLYesNoTaskScene.
    /// </summary>
    public static void RegisterAll()
    {
        Player.RegisterScene(MainScene, MainSceneBuilder.Build);
        // The tuple is deconstructed into fresh variables each iteration, so every lambda captures
        // its own scene and panel rather than the last pair.
        foreach ((string scene, Type panel) in panelScenes)
        {
            // Nothing is built here. The lambda builds the root from the panel type and then
            // activates it.
            Player.RegisterScene(scene, () => HostBuilder.Build(panel, scene).SetActive(true));
        }

        // Scenes with builders of their own.
        Player.RegisterScene("SettingsMenuScene", SettingsScene.Build);
        // None of these names are in the table, so each scene has exactly one builder in this
        // method.
        Player.RegisterScene("MatrixReasoningTaskScene", MatrixReasoningScene.Build);
        Player.RegisterScene("CorsiTaskScene", CorsiScene.Build);
        Player.RegisterScene("DichoticSentencesTaskScene", DichoticSentencesTaskScene.Build);
        Player.RegisterScene("PodAmbientNoiseMonitoringScene", AmbientNoiseScene.Build);
    }
}
