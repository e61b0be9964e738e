/*
 * Drives a battery of stages. Each call to RunNextStage either forwards to an active child runner
 * or takes the next stage from the subclass's AdvanceToNextStage and dispatches it by runtime
 * type. Stages that open a window through MenuManager end the call with true. Stages with no
 * window, such as configuration, progress increment, script, skipped or unknown stages, recurse at
 * once to the next stage. Sub, conditional and hub batteries nest a new runner in
 * subBatteryRunner, which then gets first say in running, aborting, popping and configuration
 * lookup, so a child's configuration shadows the parent's. A false result means this runner has no
 * stages left and has cleaned up.
 */
using ACT.Base;
using ACT.Base.GFStateless;
using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using ACT.Utility;
using ACT.WordList;
using BGC.MonoUtility;
using BGC.Parameters;
using BGC.Parameters.Definitions;
using BGC.Parameters.UI;
using BGC.Scripting;
using BGC.Scripting.Members;
using BGC.Study;
using BGC.Users;
using SimpleStimulusResponse.PART;
using Stimuli.PL;
using Stimuli.Transforms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Random = System.Random;

namespace Stimuli
{
    /// <summary>
    /// Subclasses supply only the stage order through AdvanceToNextStage; nesting, configuration
    /// and dispatch are shared here.
    /// </summary>
    public abstract class BaseBatteryStageRunner : IBatteryStageRunner
    {
        /// <summary>
        /// The same instance is handed to every child runner this class creates, so all nesting
        /// levels read and write one set of global variables.
        /// </summary>
        protected readonly GlobalRuntimeContext scriptContext;
        /// <summary>
        /// Set to null by Abort once the window state has been popped, which is why it is not
        /// read-only.
        /// </summary>
        protected MenuManager menuManager;

        /// <summary>
        /// Active nested runner, or null. While it is set, RunNextStage, Abort, PopSubBattery,
        /// HasConfiguration and GetConfiguration consult it before this runner's own state.
        /// </summary>
        protected IBatteryStageRunner subBatteryRunner;
        /// <summary>
        /// Non-null only while a conditional sub battery with LoopBattery set is active. It holds
        /// the local context from PrepareScriptContext, so every re-check of ShouldRunBattery after
        /// a pass through the child uses that same context.
        /// </summary>
        private ScriptRuntimeContext loopingScriptContext;

        /// <summary>
        /// Last stage returned by AdvanceToNextStage. It keeps pointing at a conditional sub
        /// battery stage while that child runs, which is what lets RunNextSubBatteryStage re-test
        /// the loop condition; it becomes null once the stages run out.
        /// </summary>
        private BatteryStageInfo currentStage;

        /// <summary>
        /// Configurations keyed by their exact runtime type, so a later configuration of the same
        /// type replaces the earlier one.
        /// </summary>
        private readonly Dictionary<Type, IBatteryStageConfiguration> batteryStageConfigurationMap = new();


        /// <summary>
        /// Only stores the shared context and menu manager; no stage is fetched until RunNextStage
        /// is first called.
        /// </summary>
        public BaseBatteryStageRunner(GlobalRuntimeContext scriptContext, MenuManager menuManager)
        {
            this.scriptContext = scriptContext;
            this.menuManager = menuManager;
        }

        /// <summary>
        /// Returns the next stage in this runner's order, or null when none remain, in which case
        /// RunNextStage cleans up and returns false.
        /// </summary>
        protected abstract Task<BatteryStageInfo> AdvanceToNextStage();

        /// <summary>
        /// Returns true when something is now active (a child stage, a window, an error break or
        /// the sound level warning), and false only when this runner has run out of stages.
        /// </summary>
        public async Task<bool> RunNextStage()
        {
            // A child that still has stages takes the whole call; its own RunNextStage forwards to
            // deeper children in the same way.
            if (await RunNextSubBatteryStage())
            {
                return true;
            }

            // NOTE: This will be executed at the end of every sub battery stage
            UserAdapter.currentReport?.SaveIfNecessary();
            // This runs on every call that gets past the child, including the recursive calls made
            // for skipped and windowless stages, so saving can happen several times before the
            // next window opens.
            PlayerData.Save();

            // Returning before AdvanceToNextStage leaves the next stage unfetched, so it is
            // fetched on a later call rather than skipped.
            if (SoundLevelDialog.ShouldShow)
            {
                menuManager.InitiateSoundLevelWarning();
                return true;
            }

            currentStage = await AdvanceToNextStage();
            if (currentStage == null)
            {
                // Cleanup drops any child chain before the end is reported to the caller, whose
                // RunNextSubBatteryStage then releases this runner.
                Cleanup();
                return false;
            }

            // A stage whose run condition is false is skipped by recursing, which fetches the
            // stage after it; each skipped stage adds one level to the await chain.
            if (!currentStage.GetShouldRun(scriptContext))
            {
                return await RunNextStage();
            }

            return await RunCurrentBatteryStage();
        }

        /// <summary>
        /// Returns false when the abort is refused at any level of nesting. With fromParent true
        /// only the child chain is consulted; teardown is left to the runner called with fromParent
        /// false, which alone cleans up, leaves fullscreen, pops the window state and moves the
        /// protocol on.
        /// </summary>
        public virtual async Task<bool> Abort(bool fromParent)
        {
            // Always ask sub battery first, regardless of where the abort came from
            if (subBatteryRunner != null)
            {
                // The child is told the request comes from a parent, so it only checks its own
                // children and does not undo UI or advance the protocol.
                if (!await subBatteryRunner.Abort(true))
                {
                    return false;
                }
            }

            if (fromParent)
            {
                return true;
            }

            // Cleanup also tears down the whole child chain below this runner.
            Cleanup();

            if (WindowManager.Instance != null)
            {
                WindowManager.Instance.DesiredFullscreen = false;
            }

            if (menuManager != null)
            {
                menuManager.PopWindowState();
            }

            menuManager = null;

            // The protocol moves to its next element only after the runner state and window state
            // above have been undone.
            await ProtocolManager.ExecuteNextElement(false);
            return true;
        }

        /// <summary>
        /// Removes the innermost child. Each level asks its child first, and the level whose child
        /// has no child of its own cleans that child up and drops it with any loop context. Example
        /// with A holding B holding C: A asks B, B asks C, C has no child and returns false, so B
        /// cleans up and drops C and returns true, and A keeps B. Returns false only when this
        /// runner has no child.
        /// </summary>
        public virtual bool PopSubBattery()
        {
            if (subBatteryRunner != null)
            {
                if (!subBatteryRunner.PopSubBattery())
                {
                    subBatteryRunner.Cleanup();
                    subBatteryRunner = null;
                    loopingScriptContext = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when a child or this runner holds one, matching what GetConfiguration returns.
        /// </summary>
        public bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration
        {
            // The child check short-circuits the map lookup. The map is keyed with typeof(T)
            // exactly, so a configuration stored under a derived type is not found through its
            // base type.
            return (subBatteryRunner?.HasConfiguration<T>() ?? false) || batteryStageConfigurationMap.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Resolves the nearest configuration: the deepest child that holds one wins, then this
        /// runner's map. For example, if both this runner and a child sub battery applied a
        /// ProgressConfigurationOptions, stages inside the child see the child's. Returns null when
        /// no level has one.
        /// </summary>
        public T GetConfiguration<T>() where T : class, IBatteryStageConfiguration
        {
            var configuration = subBatteryRunner?.GetConfiguration<T>();
            if (configuration == null)
            {
                if (!batteryStageConfigurationMap.TryGetValue(typeof(T), out var configurationFromMap))
                {
                    return null;
                }

                // The value stored under typeof(T) has runtime type T because keys come from
                // GetType, so this cast returns it rather than null.
                configuration = configurationFromMap as T;
            }

            return configuration;
        }

        /// <summary>
        /// Parameters are initialized from the script context before the configuration is stored,
        /// and outputs are written back to the context only after that, so the outputs come from
        /// the initialized parameters. A stage without a configuration changes nothing.
        /// </summary>
        protected void ApplyConfiguration(ConfigurationStageInfo configurationStageInfo)
        {
            if (configurationStageInfo.BatteryStageConfiguration != null)
            {
                configurationStageInfo.BatteryStageConfiguration.InitializeParameters(scriptContext);
                ApplyConfiguration(configurationStageInfo.BatteryStageConfiguration);
                configurationStageInfo.BatteryStageConfiguration.PopulateScriptContextOutputs(scriptContext);
            }
        }

        /// <summary>
        /// Keyed by runtime type, so applying a second configuration of the same type replaces the
        /// first for this runner.
        /// </summary>
        protected void ApplyConfiguration(IBatteryStageConfiguration batteryStageConfiguration)
        {
            batteryStageConfigurationMap[batteryStageConfiguration.GetType()] = batteryStageConfiguration;
        }

        /// <summary>
        /// Empties only this runner's map; configurations held by a child runner are untouched.
        /// </summary>
        protected void ClearConfiguration()
        {
            batteryStageConfigurationMap.Clear();
        }

        /// <summary>
        /// Tears down the child chain recursively and forgets any loop context; this runner's
        /// configuration map and current stage are left as they are.
        /// </summary>
        public virtual void Cleanup()
        {
            if (subBatteryRunner != null)
            {
                subBatteryRunner.Cleanup();
                subBatteryRunner = null;
                loopingScriptContext = null;
            }
        }

        /// <summary>
        /// Returns true when the call was handled at the child level: the child ran a stage, or an
        /// error break was shown. After a looping child finishes, it returns whatever the recursive
        /// RunNextStage returns. Returns false when there is no child, or when the child ran out
        /// and no loop is pending, so RunNextStage moves on to this runner's next stage.
        /// </summary>
        protected virtual async Task<bool> RunNextSubBatteryStage()
        {
            if (subBatteryRunner != null)
            {
                if (await subBatteryRunner.RunNextStage())
                {
                    return true;
                }

                // The exhausted child is dropped here; without a loop context the method falls
                // through to return false and the caller advances.
                subBatteryRunner = null;

                // A loop context means the finished child came from a looping conditional stage,
                // so its condition is re-tested against that same context; while it holds, a fresh
                // runner over the battery's stages runs it again.
                if (loopingScriptContext != null)
                {
                    try
                    {
                        if (currentStage is ConditionalSubBatteryStageInfo condSubBatteryInfo &&
                            condSubBatteryInfo.ShouldRunBattery(loopingScriptContext))
                        {
                            subBatteryRunner = new StandardBatteryStageRunner(condSubBatteryInfo.GetBattery().Stages,
                                scriptContext, menuManager);
                        }
                        else
                        {
                            loopingScriptContext = null;
                        }

                        // Recursing runs the new child's first stage, or, once the loop has ended,
                        // advances to this runner's next stage.
                        return await RunNextStage();
                    }
                    catch (ScriptRuntimeException e)
                    {
                        // Errors from the condition, from building the new runner or from any
                        // stage the recursive call starts are all reported under the conditional
                        // stage's name, and true is returned so the error break counts as the
                        // active stage.
                        var stageName = "(Unknown)";
                        if (currentStage is ConditionalSubBatteryStageInfo condSubBatteryInfo)
                        {
                            stageName = condSubBatteryInfo.DisplayName;
                        }

                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Error: Battery stage \"{stageName}\" failed with error: {e.Message}.", 30,
                            false, true, scriptContext);
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Non-script exceptions are logged together with any inner exception
                        // before the same kind of error break is shown.
                        Debug.LogError(e);
                        if (e.InnerException != null)
                        {
                            Debug.LogError(e.InnerException);
                        }

                        var stageName = "(Unknown)";
                        if (currentStage is ConditionalSubBatteryStageInfo condSubBatteryInfo)
                        {
                            stageName = condSubBatteryInfo.DisplayName;
                        }

                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Error: Battery stage \"{stageName}\" failed with exception: {e.Message}.",
                            30, false, true, scriptContext);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches currentStage by runtime type. Cases that open a window break out to the final
        /// return true; cases that need no window recurse into RunNextStage, so the caller gets the
        /// result of the next stage that does something. A switch on types takes the first matching
        /// case, so a new stage type deriving from a listed one has to go before its base.
        /// </summary>
        protected virtual async Task<bool> RunCurrentBatteryStage()
        {
            switch (currentStage)
            {
                case SubBatteryStageInfo subBatteryInfo:
                {
                    var battery = subBatteryInfo.GetBattery();
                    if (battery == null)
                    {
                        // A missing battery shows an error break and returns true with
                        // currentStage unchanged, so the next RunNextStage call moves past it.
                        menuManager.InitiateErrorBreak($"Missing SubBattery: {subBatteryInfo.DisplayText}",
                            6,
                            false, true,
                            scriptContext);
                        
                        return true;
                    }

                    // The child shares this runner's script context and menu manager; clearing
                    // loopingScriptContext makes the child run only once.
                    subBatteryRunner = new StandardBatteryStageRunner(battery.Stages, scriptContext, menuManager);
                    loopingScriptContext = null;

                    // Recursing lets RunNextSubBatteryStage start the child's first stage within
                    // this same call.
                    return await RunNextStage();
                }
                case ConditionalSubBatteryStageInfo condSubBatteryInfo:
                {
                    try
                    {
                        // PrepareScriptContext builds a local context from the global one; the
                        // condition is evaluated against it, and it is kept as the loop context
                        // only when LoopBattery is set.
                        var localScriptContext = condSubBatteryInfo.PrepareScriptContext(scriptContext);
                        if (condSubBatteryInfo.ShouldRunBattery(localScriptContext))
                        {
                            var battery = condSubBatteryInfo.GetBattery();
                            if (battery == null)
                            {
                                menuManager.InitiateErrorBreak($"Missing SubBattery: {condSubBatteryInfo.DisplayText}",
                                    6, false, true,
                                    scriptContext);
                                return true;
                            }

                            subBatteryRunner = new StandardBatteryStageRunner(battery.Stages, scriptContext, menuManager);
                            loopingScriptContext = condSubBatteryInfo.LoopBattery ? localScriptContext : null;
                        }

                        // When the condition is false no child was created, so this advances
                        // straight to the next stage; when it is true, this starts the child.
                        return await RunNextStage();
                    }
                    catch (ScriptRuntimeException e)
                    {
                        // The try also covers the recursive RunNextStage, so an exception from any
                        // stage started by that call is reported under this conditional stage's
                        // name.
                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Error: Battery stage \"{condSubBatteryInfo.DisplayName}\" failed with error: {e.Message}.",
                            30, false, true, scriptContext);
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Non-script exceptions are logged with any inner exception before the
                        // error break.
                        Debug.LogError(e);
                        if (e.InnerException != null)
                        {
                            Debug.LogError(e.InnerException);
                        }

                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Error: Battery stage \"{condSubBatteryInfo.DisplayName}\" failed with exception: {e.Message}.",
                            30, false, true, scriptContext);
                        return true;
                    }
                }
                case HubBatteryStageInfo hubBatteryInfo:
                {
                    var battery = hubBatteryInfo.GetBattery();
                    if (battery == null)
                    {
                        menuManager.InitiateErrorBreak($"Missing HubBattery: {hubBatteryInfo.DisplayText}",
                            6, false, true,
                            scriptContext);
                        return true;
                    }

                    // The hub runner receives the stage info itself as well as its stages, and it
                    // runs once because loopingScriptContext is cleared.
                    subBatteryRunner = new HubBatteryStageRunner(hubBatteryInfo, battery.Stages, scriptContext, menuManager);
                    loopingScriptContext = null;
                    return await RunNextStage();
                }
                case LocalAssessmentStageInfo assessmentInfoStandard:
                {
                    var assessment = assessmentInfoStandard.AssessmentInfo;
                    if (assessment == null)
                    {
                        menuManager.InitiateErrorBreak($"Missing Assessment: {assessmentInfoStandard.DisplayText}",
                            6,
                            false, true,
                            scriptContext);
                        return true;
                    }

                    // The level regulation transform is added to the result of Clone, and that
                    // result is what runs.
                    if (!assessment.HasLevelRegulation())
                    {
                        assessment = CloneAndAddLevelRegulation(assessment);
                    }

                    // RunAssessment may show an error break instead when modules are missing; true
                    // is returned either way.
                    RunAssessment(assessment);

                    return true;
                }
                case SharedAssessmentStageInfo sharedAssessmentInfo:
                {
                    var assessment = sharedAssessmentInfo.GetAssessment();
                    if (assessment == null)
                    {
                        menuManager.InitiateErrorBreak($"Missing Assessment: {sharedAssessmentInfo.DisplayText}",
                            6, false, true,
                            scriptContext);
                        return true;
                    }

                    // Same level regulation step as for local assessments, but the assessment
                    // comes from GetAssessment rather than being held inline.
                    if (!assessment.HasLevelRegulation())
                    {
                        assessment = CloneAndAddLevelRegulation(assessment);
                    }

                    RunAssessment(assessment);

                    return true;
                }
                case LocalPLAssessmentStageInfo assessmentInfoPl:
                {
                    var assessment = assessmentInfoPl.PLAssessmentInfo;
                    if (assessment == null)
                    {
                        menuManager.InitiateErrorBreak($"Missing Assessment: {assessmentInfoPl.DisplayText}",
                            6,
                            false, true,
                            scriptContext);
                        return true;
                    }

                    // PL assessments get neither the level regulation step nor the module check
                    // that standard assessments get.
                    RunPLAssessment(assessment);
                    return true;
                }
                case BreakStageInfo breakInfo:
                {
                    // Window-opening cases break to the final return true, so this call does not
                    // advance any further.
                    menuManager.InitiateBreak(breakInfo, scriptContext);
                    break;
                }
                case InputStageInfo inputConfig:
                {
                    menuManager.InitiateInput(inputConfig, scriptContext);
                    break;
                }
                case ReportStageInfo reportConfig:
                {
                    menuManager.InitiateReport(reportConfig, scriptContext);
                    break;
                }
                case ConfigurationStageInfo configConfig:
                {
                    // Configuration stages open nothing, so the next stage runs within the same
                    // call.
                    ApplyConfiguration(configConfig);
                    return await RunNextStage();
                }
                case IncrementProgressStageInfo incrementProgressStageInfo:
                {
                    // Adds IncrementBy to the global double named by the effective progress
                    // configuration's CurProgressKey; for example, a variable at 2.0 with
                    // IncrementBy 0.5 becomes 2.5. A blank key, a missing variable or a missing
                    // configuration is only logged, and the battery continues either way.
                    if (HasConfiguration<ProgressConfigurationOptions>())
                    {
                        // GetConfiguration returns the nearest level's options, so a child
                        // runner's progress key wins over this runner's.
                        var progressKey = GetConfiguration<ProgressConfigurationOptions>().CurProgressKey;
                        if (!string.IsNullOrWhiteSpace(progressKey) && scriptContext.VariableExists(progressKey))
                        {
                            var updatedProgress =
                                scriptContext.GetExistingValue<double>(progressKey) +
                                incrementProgressStageInfo.IncrementBy;
                            scriptContext.SetExistingValue(progressKey, updatedProgress);
                        }
                        else
                        {
                            Debug.LogError(incrementProgressStageInfo.DisplayName +
                                           ": Global variable \"" + progressKey + "\" does not exist");
                        }
                    }
                    else
                    {
                        Debug.LogError(incrementProgressStageInfo.DisplayName +
                                       ": Attempting to increment progress when no progress configuration is present.");
                    }

                    return await RunNextStage();
                }
                case ScriptStageInfo scriptInfo:
                {
                    try
                    {
                        // The script runs against the global context and then the battery
                        // advances; on error the break is shown and control falls through to the
                        // final return true.
                        scriptInfo.Execute(scriptContext);
                        return await RunNextStage();
                    }
                    catch (ScriptRuntimeException e)
                    {
                        // As with conditional stages, the try covers the recursive RunNextStage
                        // too, so failures in stages it starts are reported under this script
                        // stage's name.
                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Error: Battery stage \"{scriptInfo.DisplayName}\" failed with error: {e.Message}.",
                            30, false, true, scriptContext);
                    }

                    catch (Exception e)
                    {
                        menuManager.InitiateErrorBreak(
                            $"Script Runtime Exception: Battery stage \"{scriptInfo.DisplayName}\" failed with error: {e.Message}.",
                            30, false, true, scriptContext);
                    }

                    break;
                }
                case InstructionsStageInfo instructionsConfig:
                {
                    menuManager.InitiateInstructions(instructionsConfig, scriptContext);
                    break;
                }
                case TestAudioStageInfo testAudioStageInfo:
                    menuManager.InitiateAudioTest(testAudioStageInfo, scriptContext);
                    break;
                case SurveyStageInfo surveyConfig:
                {
                    menuManager.InitiateSurvey(surveyConfig, scriptContext);
                    break;
                }
                case VisualizationStageInfo visualizeConfig:
                {
                    // Returns true in both branches, whether the visualization or the error break
                    // was shown; the level regulation step matches the assessment cases.
                    var assessment = visualizeConfig.AssessmentInfo;
                    if (assessment != null)
                    {
                        if (!assessment.HasLevelRegulation())
                        {
                            assessment = CloneAndAddLevelRegulation(assessment);
                        }

                        menuManager.InitiateVisualization(assessment, scriptContext);
                    }
                    else
                    {
                        menuManager.InitiateErrorBreak($"Missing Assessment: {visualizeConfig.DisplayText}",
                            6, false, true,
                            scriptContext);
                    }

                    return true;
                }
                case MatrixReasoningStageInfo matrixReasoningConfig:
                {
                    menuManager.InitiateMatrixReasoning(matrixReasoningConfig, scriptContext);
                    break;
                }
                case DogsAndMonkeysStageInfo dogsAndMonkeysConfig:
                {
                    menuManager.InitiateDogsAndMonkeys(dogsAndMonkeysConfig, scriptContext);
                    break;
                }
                case CorsiBlocksStageInfo corsiBlocksConfig:
                {
                    menuManager.InitiateCorsiBlocks(corsiBlocksConfig, scriptContext);
                    break;
                }
                case TrailMakingBaseStageInfo trailMakingTaskConfig:
                {
                    menuManager.InitiateTrailMakingTask(trailMakingTaskConfig, scriptContext);
                    break;
                }
                case WordListBaseStageInfo wordListTaskConfig:
                {
                    menuManager.InitiateWordListTask(wordListTaskConfig, scriptContext);
                    break;
                }
                case QuestionBaseStageInfo questionTaskConfig:
                {
                    menuManager.InitiateQuestionTask(questionTaskConfig, scriptContext);
                    break;
                }
                case DrawingBaseStageInfo drawingTaskConfig:
                {
                    menuManager.InitiateDrawingTask(drawingTaskConfig, scriptContext);
                    break;
                }
                case AvdatStageInfo avdatTaskConfig:
                {
                    menuManager.InitiateAvdatTask(avdatTaskConfig, scriptContext);
                    break;
                }
                case ReadingSpeedStageInfo readingTaskConfig:
                {
                    menuManager.InitiateReadingSpeedTask(readingTaskConfig, scriptContext);
                    break;
                }
                case SpaceRaceTutorialStageInfo srTutorialTaskConfig:
                {
                    menuManager.InitiateSpaceRaceTutorial(srTutorialTaskConfig, scriptContext);
                    break;
                }
                case CancellationTaskStageInfo cancellationTaskStageInfo:
                {
                    menuManager.InitiateCancellationTask(cancellationTaskStageInfo, scriptContext);
                    break;
                }
                case LetterNumberStageInfo letterNumberTaskStageInfo:
                {
                    menuManager.InitiateLetterNumberTask(letterNumberTaskStageInfo, scriptContext);
                    break;
                }
                case FlankerStageInfo flankerTaskConfig:
                {
                    menuManager.InitiateFlankerTask(flankerTaskConfig, scriptContext);
                    break;
                }
                case NBackStageInfo nBackTaskConfig:
                {
                    menuManager.InitiateNBackTask(nBackTaskConfig, scriptContext);
                    break;
                }
                case RuleSwitchStageInfo ruleSwitchTaskConfig:
                {
                    menuManager.InitiateRuleSwitchTask(ruleSwitchTaskConfig, scriptContext);
                    break;
                }
                case Pod.PodInitializationStageInfo podInitializationStageConfig:
                {
                    // When the pod manager is already initialized, the stage opens nothing and the
                    // battery moves straight on.
                    if (Pod.PodManager.Initialized)
                    {
                        return await RunNextStage();
                    }

                    menuManager.InitiatePodInitialization(podInitializationStageConfig, scriptContext);
                    break;
                }
                case PasatPlusStageInfo pasatPlusTaskConfig:
                {
                    menuManager.InitiatePasatPlusTask(pasatPlusTaskConfig, scriptContext);
                    break;
                }
                case EFMatHubTaskStageInfo efMatHubTaskStageInfo:
                {
                    menuManager.InitiateEFMatHubTask(efMatHubTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatFlankerTaskStageInfo efMatFlankerTaskStageInfo:
                {
                    menuManager.InitiateEFMatFlankerTask(efMatFlankerTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatCountermandingTaskStageInfo efMatCountermandingTaskStageInfo:
                {
                    menuManager.InitiateEFMatCountermandingTask(efMatCountermandingTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatRuleSwitchTaskStageInfo efMatRuleSwitchTaskStageInfo:
                {
                    menuManager.InitiateEFMatRuleSwitchTask(efMatRuleSwitchTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatCancellationTaskStageInfo efMatCancellationTaskStageInfo:
                {
                    menuManager.InitiateEFMatCancellationTask(efMatCancellationTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatMagnitudeTaskStageInfo efMatMagnitudeTaskStageInfo:
                {
                    menuManager.InitiateEFMatMagnitudeTask(efMatMagnitudeTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatStroopTaskStageInfo efMatStroopTaskStageInfo:
                {
                    menuManager.InitiateEFMatStroopTask(efMatStroopTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatCorsiTaskStageInfo efMatCorsiTaskStageInfo:
                {
                    menuManager.InitiateEFMatCorsiTask(efMatCorsiTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatCorsiDistractorTaskStageInfo efMatCorsiDistractorTaskStageInfo:
                {
                    menuManager.InitiateEFMatCorsiDistractorTask(
                        efMatCorsiDistractorTaskStageInfo,
                        scriptContext);
                    break;
                }
                case EFMatNumberLineTaskStageInfo efMatNumberLineTaskStageInfo:
                {
                    menuManager.InitiateEFMatNumberLineTask(efMatNumberLineTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatPasatTaskStageInfo efMatPasatTaskStageInfo:
                {
                    menuManager.InitiateEFMatPasatTask(efMatPasatTaskStageInfo, scriptContext);
                    break;
                }
                case EFMatFluencyTaskStageInfo efMatFluencyTaskStageInfo:
                {
                    menuManager.InitiateEFMatFluencyTask(efMatFluencyTaskStageInfo, scriptContext);
                    break;
                }
                case SimpleStimulusResponseTaskStageInfo ssrTaskStageInfo:
                {
                    menuManager.InitiateSimpleStimulusResponseTask(ssrTaskStageInfo, scriptContext);
                    break;
                }
                case GaborContourTaskStageInfo gaborContourTaskStageInfo:
                {
                    menuManager.InitiateGaborContourTask(gaborContourTaskStageInfo, scriptContext);
                    break;
                }
                case GaborContourTutorialStageInfo gaborContourTutorialStageInfo:
                {
                    menuManager.InitiateGaborContourTutorial(gaborContourTutorialStageInfo, scriptContext);
                    break;
                }
                case ER40StageInfo er40StageInfo:
                {
                    menuManager.InitiateER40Task(er40StageInfo, scriptContext);
                    break;
                }
                case Pod.PodYesNoStageInfo yesNoStageConfig:
                {
                    menuManager.InitiatePodYesNoTask(yesNoStageConfig, scriptContext);
                    break;
                }
                case Pod.PodDialTaskStageInfo dialTaskStageConfig:
                {
                    menuManager.InitiatePodDialTask(dialTaskStageConfig, scriptContext);
                    break;
                }
                case Pod.PodOpenIntervalStageInfo openIntervalStageConfig:
                {
                    menuManager.InitiatePodOpenIntervalTask(openIntervalStageConfig, scriptContext);
                    break;
                }
                case Pod.PodCustomSelectionStageInfo podCustomSelectionStageConfig:
                {
                    menuManager.InitiatePodCustomSelectionTask(podCustomSelectionStageConfig, scriptContext);
                    break;
                }
                case AmbientNoiseStageInfo ambientNoiseStageInfo:
                {
                    menuManager.InitiateAmbientMonitoring(ambientNoiseStageInfo, scriptContext);
                    break;
                }
                case AmbientNoiseFollowupStageInfo ambientNoiseFollowupStageInfo:
                {
                    menuManager.InitiateAmbientMonitoringFollowup(ambientNoiseFollowupStageInfo, scriptContext);
                    break;
                }
                case KBStageInfo kbStageInfo:
                {
                    menuManager.InitiateKnowledgeBuildersTask(kbStageInfo, scriptContext);
                    break;
                }
                default:
                {
                    // Unknown stage types are logged and skipped, so the battery keeps running
                    // instead of stopping.
                    Debug.LogError(String.Format("Unimplemented BatteryStageInfo Support: {0}", currentStage));
                    return await RunNextStage();
                }
            }

            // Reached by the window-opening cases and by the script stage error path; true tells
            // the caller a stage is active.
            return true;
        }

        /// <summary>
        /// Checks required modules before launching; when one is missing, an error break naming the
        /// assessment is shown instead. The hide-incoming-transition flag comes from the
        /// assessment's testing features.
        /// </summary>
        private void RunAssessment(AssessmentInfo assessment)
        {
            if (!assessment.GetHasRequiredModules())
            {
                menuManager.InitiateErrorBreak("Missing Module for assessment: " + assessment.Name, 30, false, true,
                    scriptContext);
                return;
            }

            menuManager.InitiateTask(assessment, scriptContext,
                assessment.TestingFeatures.GetHideIncomingTransition());
        }

        /// <summary>
        /// Launches with no module check, passing the flag from the PL testing features.
        /// </summary>
        private void RunPLAssessment(PLAssessmentInfo assessment)
        {
            menuManager.InitiatePLTask(assessment, scriptContext,
                assessment.PLTestingFeatures.GetHideIncomingTransition());
        }

        /// <summary>
        /// Works on the result of Clone: it appends a LevelRegulatorTransform titled "Level
        /// Regulation" to that assessment's stimulus transform list and parents it to that
        /// collection.
        /// </summary>
        private static AssessmentInfo CloneAndAddLevelRegulation(AssessmentInfo assessment)
        {
            assessment = assessment.Clone();
            var levelRegulatorTransform = new LevelRegulatorTransform();
            // Add places the transform after any transforms already in the list.
            assessment.StimulusCollection.TransformCollection.Transforms.Add(levelRegulatorTransform);
            levelRegulatorTransform.ItemTitle = "Level Regulation";

            // Adding to the list and setting the parent are separate steps, and both are done so
            // the transform sits in the collection and refers back to it.
            levelRegulatorTransform.SetParent(assessment.StimulusCollection.TransformCollection);

            return assessment;
        }
    }
}
