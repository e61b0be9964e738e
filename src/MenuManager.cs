/*
 * Shows one full-screen window at a time. Each window's Unity scene is loaded additively, slid in
 * over a snapshot of the previous panel, and then its main component receives data through an
 * initialization callback. All requests go through SetWindowState, which starts the SetWindow
 * coroutine or, while one is still running, queues the request so transitions run one at a time in
 * call order. A stack of scene and state pairs lets Push and Pop return to an earlier window
 * without reloading it, because SetWindow keeps a scene loaded while the stack top carries its
 * state. The many Initiate and Push...ToEditor methods only choose a window state and the
 * component call to make once its scene is ready. On start-up it opens Settings, checks the server
 * version and, when online and supported, uploads pending log files with progress shown on the
 * status panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using BGC.Audio;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.Utility;
using BGC.Web;
using BGC.Web.Utility;
using Cognitive.MatrixReasoning;
using Cognitive.CorsiBlocks;
using Lameback;
using PL;
using PL.Periphery;
using PL.LandoltC;
using PL.TL;
using BGC.MonoUtility;
using BGC.Users;
using Cognitive.DogsAndMonkeys;
using KnowledgeBuilder;
using Pod;
using Stimuli;
using Stimuli.PL;
using Stimuli.Pod;
using Vision;
using SimpleStimulusResponse.PART;
using ACT.Drawing;
using ACT.TrailMaking;
using ACT.WordList;
using ACT.Question;
using BGC.UI.Panels;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Names every window the manager can show. GetScene has a scene name for each value except Hub
    /// and MAX, so Hub can only be opened with an explicit scene name, as InitiateHub does. MAX is
    /// never a real window: it is the starting value of currentWindowState and tells SetWindow that
    /// no window has been shown yet.
    /// </summary>
    public enum WindowState
    {
        Title,
        Battery,
        Assessments,
        Hub,
        TestAudio,
        QAAQTask,
        QCCQTask,
        SRTask,
        DSITask,
        DigitSequenceTask,
        DialTask,
        YesNoTask,
        OpenInvervalTask,
        REABXTask,
        Settings,
        Manage,
        ViewReports,
        Break,
        Input,
        Survey,
        Instructions,
        SoundLevelWarning,
        Report,
        Visualization,

        MatrixReasoning,
        DogsAndMonkeys,
        CorsiBlocks,
        DrawingTask,
        TrailMakingTask,
        WordListTask,
        QuestionTask,
        PodInitialization,
        CustomSelectionTask,
        PipesTask,

        // August 2021
        Avdat,
        ReadingSpeed,
        SpaceRace,
        SpaceRaceTutorial,
        CancellationTask,
        LetterNumberTask,
        NBackTask,
        FlankerTask,
        RuleSwitchTask,

        // Pupillometry
        PL_Assessments,
        PL_ABTask,
        PL_YesNoTask,
        PL_PeripheryTask,
        PL_TLTask,
        PL_LandoltCTask,
        PL_Luminance,

        // Pod
        Pod_ViewCalibration,

        PasatPlusTask,
        EFMatHubTask,
        EFMatCancellationTask,
        EFMatCountermandingTask,
        EFMatFlankerTask,
        EFMatRuleSwitchTask,
        EFMatMagnitudeTask,
        EFMatStroopTask,
        EFMatCorsiTask,
        EFMatCorsiDistractorTask,
        EFMatNumberLineTask,
        EFMatPasatTask,
        EFMatFluencyTask,

        // Hidden M15
        SimpleStimulusResponseTask,
        GaborContourTask,
        GaborContourTutorial,
        ER40Task,

        // Pod
        Pod_YesNoTask,
        Pod_DialTask,
        Pod_OpenIntervalTask,
        Pod_CustomSelectionTask,
        Pod_AmbientNoiseMonitoring,
        Pod_AmbientNoiseMonitoringFollowup,
        ControlledEditor,

        // Apr 2024
        SunAndMoonTask,
        UFOTask,
        TriangleTraceTask,

        KnowledgeBuildersTask,
        // don't add to end here without checking
        // IRBCustomization: if WindowState values are directly serialized instead of string values
        MAX,
    }

    /// <summary>
    /// Duration handed to every LerpHandler.Activate call here, for both the outgoing snapshot and
    /// the incoming panel. Both slides are started in the same call with the same duration, so they
    /// finish together.
    /// </summary>
    [SerializeField]
    private float flipTime = 0.3f;

    [Header("Engine References")]
    [SerializeField]
    private DownloadCache downloadCache;

    [Header("Modals")]
    [SerializeField]
    private ModalDialog modalDialog;
    [SerializeField]
    private ModalListDialog modalListDialog;
    [SerializeField]
    private StatusPanel statusPanel;

    [SerializeField]
    private Axis panelAxis;
    [SerializeField]
    private CopyPanel copyPanel;

    /// <summary>
    /// MAX is the marker for "nothing shown yet"; SetWindow reads it as the first window and skips
    /// the slide-in.
    /// </summary>
    private WindowState currentWindowState = MenuManager.WindowState.MAX;
    /// <summary>
    /// Null before the first window, and also inside SetWindow between deactivating the old scene
    /// and assigning the new one. PushCurrentWindowState records nothing while it is null.
    /// </summary>
    private Scene? currentScene;
    /// <summary>
    /// One-shot flag. When set, the next PushCurrentWindowState clears it and skips its push, so
    /// the following PushWindowState replaces the current window instead of stacking it.
    /// </summary>
    private bool subvertNextWindowPush;
    /// <summary>
    /// Windows to return to. A stacked scene stays loaded, because SetWindow unloads the scene it
    /// leaves only when the stack top does not carry the state being left.
    /// </summary>
    private readonly Stack<WindowStackEntry> windowStack = new Stack<WindowStackEntry>();
    private readonly string ACETaskComponents = "StandaloneRequiredComponents";
    /// <summary>
    /// Token from the realtime run-speed request made in StartCopyPanel; -1 until the first
    /// request. It is released when the snapshot's slide completes.
    /// </summary>
    private int framerateChangeRequestToken = -1;
    /// <summary>
    /// First-in, first-out list of SetWindowState requests that arrived while a transition was
    /// running. It is drained one entry at a time from the end of SetWindow.
    /// </summary>
    private readonly Queue<SetWindowParams> pendingSetWindowQueue = new Queue<SetWindowParams>();
    /// <summary>
    /// Wrapper for the SetWindow run started most recently; null before the first request. Its
    /// IsComplete flag decides whether a new request starts now or waits in the queue.
    /// </summary>
    private CoroutineStatus activeSetWindowCoroutine;

    /// <summary>
    /// Modals are set up before any window exists. Settings becomes the first window, and because
    /// currentWindowState is still MAX and currentScene is null, it appears without a snapshot or a
    /// slide.
    /// </summary>
    void Awake()
    {
        modalDialog.Initialize();
        modalListDialog.Initialize();
        SetWindowState(MenuManager.WindowState.Settings);
    }

    void Start()
    {
        // The flag is cleared before the alert so the alert is shown once. The version check then
        // waits until the dialog is closed; without recalibration it runs straight away.
        if (Calibration.RecalibrationNeeded)
        {
            Calibration.RecalibrationNeeded = false;
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Alert, 
                "Recalibration", 
                "The calibration procedures and data have changed. It is recommended you recalibrate.", 
                _ => CheckVersion());
        }
        else
        {
            CheckVersion();
        }
    }

    /// <summary>
    /// Asks the server whether this app version is accepted, with the status panel showing
    /// progress. A supported version with internet starts HandleUploads, which hides the panel when
    /// it finishes. A supported version without internet just hides the panel. An unsupported
    /// version hides the panel and shows an update alert, whatever the internet flag says.
    /// </summary>
    private void CheckVersion()
    {
        statusPanel.gameObject.SetActive(true);
        AWSServer.UsingAcceptedServerVersion(statusPanel, (bool internet, bool validServerVersion) =>
        {
            if (validServerVersion)
            {
                if (internet)
                {
                    HandleUploads();
                }
                else
                {
                    statusPanel.gameObject.SetActive(false);
                }
            }
            else
            {
                statusPanel.gameObject.SetActive(false);
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Alert, 
                    "Please Update", 
                    "App version is no longer supported. Please update.");
            }
        });
    }

    /// <summary>
    /// Entry point for every window change. If the SetWindow run started last has not completed,
    /// the arguments are queued and the method returns at once; otherwise a new SetWindow coroutine
    /// starts. Either way the method returns before the new scene is ready, so any work on that
    /// scene belongs in initializationCallback. Example: requests for A, B and C made while A is
    /// still loading run as A, then B, then C.
    /// </summary>
    public void SetWindowState(WindowState windowState, 
        ShowPanelMode mode = ShowPanelMode.Normal, 
        Scene? scene = null, 
        string sceneName = null, 
        Action<Scene> initializationCallback = null)
    {
        if (activeSetWindowCoroutine != null && !activeSetWindowCoroutine.IsComplete)
        {
            pendingSetWindowQueue.Enqueue(new SetWindowParams {
                windowState = windowState,
                mode = mode,
                scene = scene,
                sceneName = sceneName,
                initializationCallback = initializationCallback
            });
        }
        else
        {
            // The wrapper is kept so that later calls can check whether this run has completed.
            activeSetWindowCoroutine = new CoroutineStatus(SetWindow(windowState, mode, scene, sceneName, initializationCallback));
            StartCoroutine(activeSetWindowCoroutine.RunCoroutine());
        }
    }

    /// <summary>
    /// Records the current window on the stack, unless a subvert is pending, before opening the new
    /// one with INTO. PopWindowState can then come back to it without reloading its scene.
    /// </summary>
    public void PushWindowState(WindowState windowState, Action<Scene> initializationCallback = null)
    {
        PushCurrentWindowState();
        SetWindowState(windowState, ShowPanelMode.INTO, initializationCallback: initializationCallback);
    }

    public void SubvertNextWindowPush()
    {
        // Consumed by the next PushCurrentWindowState, whichever method triggers it.
        subvertNextWindowPush = true;
    }

    public void PushCurrentWindowState()
    {
        if (subvertNextWindowPush)
        {
            subvertNextWindowPush = false;
            return;
        }

        // Only a window that is actually shown can be recorded. Before the first window, or while
        // SetWindow is between scenes, nothing is pushed.
        if (currentScene != null)
        {
            windowStack.Push(new WindowStackEntry(currentScene.Value, currentWindowState));
        }
    }

    /// <summary>
    /// Returns to the most recently stacked window in BACK mode, reusing its still-loaded scene, so
    /// no scene load happens. The window being left is unloaded unless the new stack top carries
    /// the same state. With an empty stack this does nothing.
    /// </summary>
    public void PopWindowState()
    {
        if (windowStack.Count > 0)
        {
            WindowStackEntry windowStackEntry = windowStack.Pop();
            SetWindowState(windowStackEntry.windowState, mode: ShowPanelMode.BACK, scene: windowStackEntry.scene);
        }
    }

    /// <summary>
    /// Only forgets the return path: this method does not unload the scenes of the dropped entries.
    /// </summary>
    public void ClearWindowStack()
    {
        windowStack.Clear();
    }

    /// <summary>
    /// Opens the battery editor on top of the current window. Once its scene is ready and the
    /// editor has been initialized, it selects the named battery.
    /// </summary>
    public void PushBatteryToEditor(string batteryName)
    {
        PushWindowState(WindowState.Battery, (Scene scene) => {
            SceneExtensions.GetMonoBehaviour<BatteryCustomizationUI>(scene).FillSelectedBattery(batteryName);
        });
    }

    /// <summary>
    /// Performs one transition in this order: snapshot the old panel, deactivate the old scene, get
    /// the new scene (given or loaded additively), activate and pre-initialize it, move focus, and
    /// unload the old scene if nothing will return to it. It then starts the slide, runs the
    /// caller's callback, and finally continues with the next queued request.
    /// </summary>
    private IEnumerator SetWindow(WindowState windowState, ShowPanelMode mode, Scene? scene, string sceneName , Action<Scene> initializationCallback)
    {
        // True only on the very first transition, while currentWindowState still holds MAX.
        bool firstWindow = currentWindowState == WindowState.MAX;
        // No snapshot is made for the first window, since there is nothing to copy. Transitioned
        // mode also gets no snapshot, and it skips the slide further down as well.
        bool showCopyPanelForTransition = currentScene != null && mode != ShowPanelMode.Transitioned;

        if (showCopyPanelForTransition)
        {
            StartCopyPanel();
        }

        Scene? oldScene = null;
        bool unloadOldScene = false;

        if (currentScene != null)
        {
            // Keep the old scene only when the stack top carries the state being left, which is
            // what PushCurrentWindowState has just added. Example: pushing from Settings to
            // Battery leaves Settings on top, so the Settings scene stays loaded but inactive.
            // Popping back from Battery removes that entry, the top no longer carries Battery, and
            // the Battery scene is unloaded. Only states are compared, not scenes.
            if (windowStack.Count == 0 || windowStack.Peek().windowState != currentWindowState)
            {
                unloadOldScene = true;
            }

            oldScene = currentScene;
            // Only deactivated here. Unloading waits until the new scene is active and has focus.
            oldScene.Value.SetActive(false);
            currentScene = null;
        }

        currentWindowState = windowState;

        // A scene passed in, as PopWindowState does with a stacked scene, is reused as is without
        // loading.
        if (scene != null)
        {
            currentScene = scene;
        }
        else
        {
            // Find the scene
            if (string.IsNullOrEmpty(sceneName))
            {
                sceneName = GetScene(windowState);
            }

            Scene? loadedScene = null;
            // The async load operation does not hand back the Scene, so the sceneLoaded event is
            // used to capture the scene whose name matches; the handler removes itself on that
            // match.
            void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
            {
                if (scene.name == sceneName)
                {
                    loadedScene = scene;
                    SceneManager.sceneLoaded -= OnSceneLoaded;
                }
            }
            SceneManager.sceneLoaded += OnSceneLoaded;

            // Additive, so this manager's scene and any stacked scenes stay loaded alongside the
            // new one.
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // Throws inside the coroutine when no loaded scene with that name was reported during
            // the load.
            if (loadedScene == null)
            {
                throw new ArgumentException($"Cannot find scene named {sceneName}");
            }

            currentScene = loadedScene;
        }

        

        // Handle transition
        bool goingInto;

        // Direction of travel. Normal, FROM, INTO and Transitioned count as going into a window,
        // BACK and OUTOF as coming out of one. An unrecognized mode is logged and treated as going
        // into.
        switch (mode)
        {
            case ShowPanelMode.Normal:
            case ShowPanelMode.FROM:
            case ShowPanelMode.INTO:
                goingInto = true;
                break;
            case ShowPanelMode.BACK:
            case ShowPanelMode.OUTOF:
                goingInto = false;
                break;
            case ShowPanelMode.Transitioned:
                goingInto = true;
                break;
            default:
                goingInto = true;
                Debug.LogError($"Unrecognized ShowPanelMode: {mode}");
                break;
        }

        if (showCopyPanelForTransition)
        {
            // The snapshot slides with the orientation picked by goingInto, Primary going in and
            // Secondary going back. The new panel below uses the opposite orientation, so the two
            // move as a pair. When the snapshot's slide finishes, it releases the realtime
            // run-speed request and gives up focus.
            copyPanel.LerpHandler.Activate(flipTime,
                new ModePanelTranslator(
                    Direction.ON, panelAxis, goingInto ? Orientation.Primary : Orientation.Secondary, 10f),
                null,
                copy => 
                {
                    FramerateManager.instance.ReleaseRunSpeed(framerateChangeRequestToken);
                    copy.FocusLost();
                });
        }

        // Finish Showing New Window
        currentScene.Value.SetActive(true);
        // Runs right after activation and before FocusAcquired and the caller's callback. Panels
        // that need this manager, the status panel or the download cache have them before anything
        // else touches them.
        PreAwakeSceneInitialization(windowState, currentScene.Value);

        if (oldScene != null)
        {
            // The old panel loses focus before the new panel gains it.
            oldScene.Value.GetMonoBehaviour<ModePanel>().FocusLost();
        }

        ModePanel newPanel = currentScene.Value.GetMonoBehaviour<ModePanel>();
        newPanel.FocusAcquired();

        // Remove Old Scene if it's only due to this transition
        if (unloadOldScene)
        {
            // Waits for the unload to finish, so the initialization callback below runs only after
            // the old scene is gone.
            yield return SceneManager.UnloadSceneAsync(oldScene.Value);
        }
        
        // The new panel slides in, except for the first window or a Transitioned request, where it
        // is simply placed at the origin.
        if (mode != ShowPanelMode.Transitioned && !firstWindow)
        {
            ModePanelTranslator newIntoTranslator = new ModePanelTranslator(
                    Direction.OFF,
                    panelAxis,
                    goingInto ? Orientation.Secondary : Orientation.Primary,
                    10f);
            newPanel.LerpHandler.Activate(flipTime, newIntoTranslator, null);
            // Applies the translator at 0 straight away, putting the panel at the start of its
            // slide before the lerp handler advances it.
            newIntoTranslator.CallAction(0);
        }
        else
        {
            newPanel.RectTransform.localPosition = Vector2.zero;
        }

        // A throwing callback is logged and not propagated, so the coroutine still goes on to any
        // queued requests.
        try
        {
            initializationCallback?.Invoke(currentScene.Value);
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }

        // Only one request is taken here; the nested SetWindow takes the next at its own end, so
        // the queue drains in first-in, first-out order. The outer enumerator yields the nested
        // one, so it does not finish until that one does. This keeps activeSetWindowCoroutine
        // running, and later calls keep queuing instead of starting a second transition.
        if (pendingSetWindowQueue.Count > 0)
        {
            SetWindowParams newSetWindowParams = pendingSetWindowQueue.Dequeue();
            yield return SetWindow(newSetWindowParams.windowState,
                newSetWindowParams.mode,
                newSetWindowParams.scene,
                newSetWindowParams.sceneName,
                newSetWindowParams.initializationCallback);
        }
    }

    /// <summary>
    /// Read-only pair of a loaded scene and the state it was shown for. PopWindowState reuses the
    /// scene, and SetWindow compares the state when deciding whether to unload.
    /// </summary>
    private struct WindowStackEntry
    {
        public readonly Scene scene;
        public readonly WindowState windowState;

        public WindowStackEntry(Scene scene, WindowState windowState)
        {
            this.scene = scene;
            this.windowState = windowState;
        }
    };

    /// <summary>
    /// Opens the hub in the scene named by the caller and returns a task that is completed with
    /// that scene from the initialization callback. That happens after the scene is loaded, active
    /// and focused, and after any unneeded old scene is unloaded. sceneName must be supplied,
    /// because GetScene has no case for Hub.
    /// </summary>
    public Task<Scene> InitiateHub(string sceneName)
    {
        TaskCompletionSource<Scene> tcs = new TaskCompletionSource<Scene>();
        SetWindowState(MenuManager.WindowState.Hub,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                tcs.SetResult(scene);
            },
            sceneName: sceneName);

        return tcs.Task;
    }

    /// <summary>
    /// Like the other Initiate methods below, this only starts or queues the window change. The
    /// panel component is found in the new scene and started from the initialization callback once
    /// the scene is ready; the Instructions panel has already received the status panel during
    /// pre-initialization.
    /// </summary>
    public void InitiateInstructions(InstructionsStageInfo instructionsStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Instructions,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<InstructionsPanelUI>().ShowInstructions(instructionsStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Shows the sound level dialog; no stage info or script context is passed to it.
    /// </summary>
    public void InitiateSoundLevelWarning()
    {
        SetWindowState(MenuManager.WindowState.SoundLevelWarning,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<SoundLevelDialog>().Show();
            });
    }

    /// <summary>
    /// Starts the tutorial engine's instructions rather than a task, in a scene separate from the
    /// SpaceRace task scene.
    /// </summary>
    public void InitiateSpaceRaceTutorial(SpaceRaceTutorialStageInfo tutorialStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.SpaceRaceTutorial,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<SpaceRaceEngineTutorial>().StartSpaceRaceInstructions(tutorialStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The survey panel receives the stage info and script context together, once its scene is
    /// ready.
    /// </summary>
    public void InitiateSurvey(SurveyStageInfo surveyStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Survey,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<SurveyPanelUI>().StartSurvey(surveyStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Opens the audio test window, which GetScene maps to its own scene.
    /// </summary>
    public void InitiateAudioTest(TestAudioStageInfo audioStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.TestAudio,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<TestAudioPanelUI>().TestAudio(audioStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The visualization panel receives a whole AssessmentInfo rather than a stage info type.
    /// </summary>
    public void InitiateVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Visualization,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<VisualizationPanelUI>().ShowVisualization(assessmentInfo, scriptContext);
            });
    }

    /// <summary>
    /// Calls PrepareMRAssessment rather than BeginTask; only the method name differs from the other
    /// task launchers.
    /// </summary>
    public void InitiateMatrixReasoning(MatrixReasoningStageInfo matrixReasoningStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.MatrixReasoning,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<MatrixReasoningEngine>().PrepareMRAssessment(matrixReasoningStageInfo, scriptContext);
            });
    }

    public void InitiateDogsAndMonkeys(DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.DogsAndMonkeys,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<DogsAndMonkeysEngine>().PrepareAssessment(dogsAndMonkeysStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The engine looked up in the Corsi scene is NeoCorsiBlocksEngine.
    /// </summary>
    public void InitiateCorsiBlocks(CorsiBlocksStageInfo corsiBlocksStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.CorsiBlocks,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<NeoCorsiBlocksEngine>().PrepareAssessment(corsiBlocksStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Besides the stage and script context, the drawing engine also gets the shared download
    /// cache.
    /// </summary>
    public void InitiateDrawingTask(DrawingBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.DrawingTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<DrawingTaskEngine>().BeginTask(stageInfo, scriptContext, downloadCache);
            });
    }

    /// <summary>
    /// The trail making engine receives only the stage info and script context.
    /// </summary>
    public void InitiateTrailMakingTask(TrailMakingBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.TrailMakingTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<TrailMakingTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Like the drawing task, the word list engine also gets the shared download cache.
    /// </summary>
    public void InitiateWordListTask(WordListBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.WordListTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<WordListTaskEngine>().BeginTask(stageInfo, scriptContext, downloadCache);
            });
    }

    /// <summary>
    /// The question engine gets this manager itself in addition to the stage and script context.
    /// </summary>
    public void InitiateQuestionTask(QuestionBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.QuestionTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<QuestionTaskEngine>().BeginTask(stageInfo, scriptContext, this);
            });
    }

    public void InitiateAvdatTask(AvdatStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Avdat,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<AvdatTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateReadingSpeedTask(ReadingSpeedStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.ReadingSpeed,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<ReadingSpeedTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }
    /// <summary>
    /// The cancellation window maps to the scene named D2, whose D2Engine component is started.
    /// </summary>
    public void InitiateCancellationTask(CancellationTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.CancellationTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<D2Engine>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateLetterNumberTask(LetterNumberStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.LetterNumberTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<LetterNumberSpanEngine>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateFlankerTask(FlankerStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.FlankerTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<FlankerEngine>().BeginTask(stageInfo, scriptContext);
            });
    }
    /// <summary>
    /// The N-back window maps to the nearTransferTask scene and is started through
    /// LameBackBase.BeginNBackTask.
    /// </summary>
    public void InitiateNBackTask(NBackStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.NBackTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<LameBackBase>().BeginNBackTask(stageInfo, scriptContext);
            });
    }

    public void InitiateRuleSwitchTask(RuleSwitchStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.RuleSwitchTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<RuleSwitchEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiatePasatPlusTask(PasatPlusStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.PasatPlusTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PasatPlusEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The EFMat launchers below all follow one pattern: each opens its own scene and calls
    /// BeginTask on that scene's matching ModePanel subclass.
    /// </summary>
    public void InitiateEFMatHubTask(EFMatHubTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatHubTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatHubTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatFlankerTask(EFMatFlankerTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatFlankerTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatFlankerTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatRuleSwitchTask(EFMatRuleSwitchTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatRuleSwitchTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatRuleSwitchTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatCountermandingTask(EFMatCountermandingTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatCountermandingTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatCountermandingTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatCancellationTask(EFMatCancellationTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatCancellationTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatCancellationTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateEFMatCorsiTask(EFMatCorsiTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatCorsiTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatCorsiTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateEFMatCorsiDistractorTask(EFMatCorsiDistractorTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatCorsiDistractorTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatCorsiDistractorTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateEFMatNumberLineTask(EFMatNumberLineTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatNumberLineTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatNumberLineTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateEFMatPasatTask(EFMatPasatTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatPasatTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatPasatTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }
    public void InitiateEFMatFluencyTask(EFMatFluencyTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatFluencyTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatFluencyTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatMagnitudeTask(EFMatMagnitudeTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatMagnitudeTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatMagnitudeTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateEFMatStroopTask(EFMatStroopTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.EFMatStroopTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<EFMatStroopTaskModePanel>().BeginTask(stageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Like the drawing and word list tasks, this engine also receives the shared download cache.
    /// </summary>
    public void InitiateSimpleStimulusResponseTask(SimpleStimulusResponseTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.SimpleStimulusResponseTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<SimpleStimulusResponseTaskModePanel>().BeginTask(stageInfo, scriptContext, downloadCache);
            });
    }

    /// <summary>
    /// GetScene maps the Gabor contour states to scenes named for vision contours.
    /// </summary>
    public void InitiateGaborContourTask(GaborContourTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.GaborContourTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<GaborContourTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateGaborContourTutorial(GaborContourTutorialStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.GaborContourTutorial,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<GaborContourTutorialEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiateER40Task(ER40StageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.ER40Task,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<ER40Engine>().BeginTask(stageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The Pod task launchers below each open a Pod-specific scene, separate from the non-Pod task
    /// of the same kind.
    /// </summary>
    public void InitiatePodYesNoTask(PodYesNoStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_YesNoTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PodYesNoTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiatePodDialTask(PodDialTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_DialTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PodDialTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiatePodOpenIntervalTask(PodOpenIntervalStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_OpenIntervalTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PodOpenIntervalTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    public void InitiatePodCustomSelectionTask(PodCustomSelectionStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_CustomSelectionTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PodCustomSelectionTaskEngine>().BeginTask(stageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Only the stage info and download cache are passed here; this engine gets no script context.
    /// </summary>
    public void InitiateKnowledgeBuildersTask(KBStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.KnowledgeBuildersTask,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<KBModePanel>().BeginTask(stageInfo, downloadCache);
            });
    }

    /// <summary>
    /// This is the "Main" for the ACE assessment. This method handles all the conditionals to select an HIT to initiate. 
    /// </summary>
    /// <param name="assessment"></param>
    public void InitiateTask(AssessmentInfo assessment, GlobalRuntimeContext scriptContext, bool hideTransition)
    {
        // hideTransition selects Transitioned mode, which skips the snapshot and the slide and
        // places the new panel at the origin. Each supported TaskType maps to one window state and
        // one engine. Error breaks always open with INTO, whatever hideTransition says.
        ShowPanelMode mode = hideTransition ? ShowPanelMode.Transitioned : ShowPanelMode.INTO;

        switch (assessment.TaskType)
        {
            // These two types have no engine here; they fall back to an error break that names the
            // assessment.
            case TaskType._4I2C:
                InitiateErrorBreak("Four Interval Choice Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);
                break;
            case TaskType._3I2A:
                InitiateErrorBreak("Three Interval Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);
                break;
            case TaskType._4I2A:
                SetWindowState(MenuManager.WindowState.QAAQTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<QAAQTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.CRMGrid:
                SetWindowState(MenuManager.WindowState.SRTask, 
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<SpatialReleaseEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.CRMPipes:
                SetWindowState(MenuManager.WindowState.PipesTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<PipesTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.SpaceRacePipes:
                SetWindowState(MenuManager.WindowState.SpaceRace,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<SpaceRaceEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.REABX:
                SetWindowState(MenuManager.WindowState.REABXTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<SwipeTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.DSI:
                SetWindowState(MenuManager.WindowState.DSITask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<DichoticSentencesTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.DigitSequence:
                SetWindowState(MenuManager.WindowState.DigitSequenceTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<DigitSequenceEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.DialTask:
                SetWindowState(MenuManager.WindowState.DialTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<DialTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.YesNo:
                SetWindowState(MenuManager.WindowState.YesNoTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<YesNoTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.OpenInterval:
                // The enum member is spelled OpenInvervalTask; GetScene maps it to
                // OpenIntervalTaskScene.
                SetWindowState(MenuManager.WindowState.OpenInvervalTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<OpenIntervalTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case TaskType.CustomSelection:
                SetWindowState(MenuManager.WindowState.CustomSelectionTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<CustomSelectionTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            // Any other TaskType is logged and turned into an error break, so the run reaches a
            // window instead of stalling.
            default:
                Debug.LogError($"Unexpected TaskType: {assessment.TaskType}");
                InitiateErrorBreak($"Unexpected TaskType ({assessment.TaskType}) for Task: {assessment.Name}", 6, false, true, scriptContext);
                break;
        }
    }

    /// <summary>
    /// Pupillometry variant of InitiateTask. hideTransition and the error-break fallback behave the
    /// same way, and the states and engines come from the PL group.
    /// </summary>
    public void InitiatePLTask(PLAssessmentInfo assessment, GlobalRuntimeContext scriptContext, bool hideTransition)
    {
        ShowPanelMode mode = hideTransition ? ShowPanelMode.Transitioned : ShowPanelMode.INTO;

        switch (assessment.TaskType)
        {
            case PLTaskType.ABTask:
                SetWindowState(MenuManager.WindowState.PL_ABTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<ABTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case PLTaskType.YesNoTask:
                SetWindowState(MenuManager.WindowState.PL_YesNoTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        // Named with its PL namespace, so the engine looked up is the PL one, not
                        // the type written unqualified in InitiateTask.
                        scene.GetMonoBehaviour<PL.YesNoTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case PLTaskType.PeripheryTask:
                SetWindowState(MenuManager.WindowState.PL_PeripheryTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<PeripheryTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case PLTaskType.TLTask:
                SetWindowState(MenuManager.WindowState.PL_TLTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<TLTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            case PLTaskType.LandoltCTask:
                SetWindowState(MenuManager.WindowState.PL_LandoltCTask,
                    mode,
                    initializationCallback: scene =>
                    {
                        scene.GetMonoBehaviour<LandoltCTaskEngine>().BeginTask(assessment, scriptContext);
                    });
                break;
            default:
                Debug.LogError($"Unexpected TaskType: {assessment.TaskType}");
                InitiateErrorBreak($"Unexpected PLTaskType ({assessment.TaskType}) for Task: {assessment.Name}", 6, false, true, scriptContext);
                break;
        }
    }

    /// <summary>
    /// The initial monitoring and the followup share one scene and one panel component; only the
    /// stage info type passed in differs.
    /// </summary>
    public void InitiateAmbientMonitoring(AmbientNoiseStageInfo ambientNoiseStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_AmbientNoiseMonitoring,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<AmbientNoiseMonitorPanelUI>().ShowAmbientNoiseMonitoring(ambientNoiseStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Both ambient noise states map to PodAmbientNoiseMonitoringScene in GetScene.
    /// </summary>
    public void InitiateAmbientMonitoringFollowup(AmbientNoiseFollowupStageInfo ambientNoiseFollowupStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Pod_AmbientNoiseMonitoringFollowup,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<AmbientNoiseMonitorPanelUI>().ShowAmbientNoiseMonitoring(ambientNoiseFollowupStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Reuses the Instructions window with a fixed "Session Completed" title; no script context is
    /// passed.
    /// </summary>
    public void InitiateLockdown(string message, bool showQuitButton)
    {
        SetWindowState(MenuManager.WindowState.Instructions,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<InstructionsPanelUI>().ShowLockdown("Session Completed", message, showQuitButton);
            });
    }

    public void InitiateBreak(BreakStageInfo breakStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Break,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<BreakPanelUI>().StartBreak(breakStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// The log line below runs right away, before the break scene has loaded, because
    /// SetWindowState only starts or queues the change.
    /// </summary>
    public void InitiateErrorBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Break,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<BreakPanelUI>().StartBreak(breakText, breakDuration, automaticallyEnd, allowSkip, scriptContext);
            });
        Debug.LogError($"Error break initiated with message: {breakText}");
    }

    public void InitiatePodInitialization(PodInitializationStageInfo podInitializationStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.PodInitialization,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<PodInitializationPanelUI>().StartPodInitialization(podInitializationStageInfo, scriptContext);
            });
    }

    public void InitiateInput(InputStageInfo inputStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Input,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<InputPanelUI>().StartInput(inputStageInfo, scriptContext);
            });
    }

    public void InitiateReport(ReportStageInfo reportStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(MenuManager.WindowState.Report,
            ShowPanelMode.INTO,
            initializationCallback: scene =>
            {
                scene.GetMonoBehaviour<ReportPanelUI>().ShowReport(reportStageInfo, scriptContext);
            });
    }

    /// <summary>
    /// Takes the copy panel's snapshot, gives it focus and centres it at the origin, where it
    /// stands in for the outgoing panel. It then drops every outstanding run-speed request, not
    /// only this class's, and asks for realtime speed for the slide. The token it stores is
    /// released when the copy's slide ends.
    /// </summary>
    private void StartCopyPanel()
    {
        copyPanel.TakeSnapshot();
        copyPanel.FocusAcquired();
        copyPanel.RectTransform.localPosition = Vector2.zero;

        FramerateManager.instance.ReleaseAllRunSpeedRequests();
        framerateChangeRequestToken = FramerateManager.instance.RequestRunSpeed(FramerateManager.ApplicationRunSpeed.Realtime);
    }

    /// <summary>
    /// Plays the transition slide for a panel that stays in its scene. The snapshot is taken first,
    /// betweenSwipeAction then changes what the panel shows, and the copy and panel slide in
    /// mirrored orientations as in SetWindow. newPanelInferior plays the role of goingInto: true
    /// gives the copy Primary and the panel Secondary. afterSwipeAction is handed to the panel's
    /// lerp handler for when its slide ends.
    /// </summary>
    public void SimulatePanelSwipe(ModePanel panel, Action betweenSwipeAction = null, Action<ModePanel> afterSwipeAction = null, bool newPanelInferior = true)
    {
        StartCopyPanel();

        // Runs after the snapshot, so its changes show only on the panel sliding in, not on the
        // copy sliding out.
        betweenSwipeAction?.Invoke();

        copyPanel.LerpHandler.Activate(flipTime,
                new ModePanelTranslator(
                    Direction.ON, panelAxis, newPanelInferior ? Orientation.Primary : Orientation.Secondary, 10f),
                null,
                copy =>
                {
                    FramerateManager.instance.ReleaseRunSpeed(framerateChangeRequestToken);
                    copy.FocusLost();
                });

        ModePanelTranslator newIntoTranslator = new ModePanelTranslator(
            Direction.OFF,
            panelAxis,
            newPanelInferior ? Orientation.Secondary : Orientation.Primary,
            10f);
        panel.LerpHandler.Activate(flipTime, newIntoTranslator, null, afterSwipeAction);
        // Places the panel at the start of its slide before the lerp handler advances it, as in
        // SetWindow.
        newIntoTranslator.CallAction(0);
    }

    /// <summary>
    /// Each Push...ToEditor method stacks the current window and opens an editor. The editor's own
    /// Initialize(this) runs during pre-initialization, before the data is loaded here from the
    /// initialization callback.
    /// </summary>
    public void PushSharedAssessmentToEditor(AssessmentInfo assessment)
    {
        PushWindowState(WindowState.Assessments, (Scene scene) =>
        {
            scene.GetMonoBehaviour<AssessmentSettingsUI>().LoadAssessmentInfo(assessment);
        });
    }

    public void PushLocalAssessmentToEditor(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        PushWindowState(WindowState.Assessments, (Scene scene) => {
            scene.GetMonoBehaviour<AssessmentSettingsUI>().LoadLocalAssessmentInfo(localAssessmentStageInfo);
        });
    }

    /// <summary>
    /// Same pattern as the other Push...ToEditor methods, using the pupillometry assessment editor
    /// and its settings component.
    /// </summary>
    public void PushLocalPLAssessmentToEditor(LocalPLAssessmentStageInfo localPLAssessmentStageInfo)
    {
        PushWindowState(WindowState.PL_Assessments, (Scene scene) => {
            scene.GetMonoBehaviour<PLAssessmentSettingsUI>().LoadLocalAssessmentInfo(localPLAssessmentStageInfo);
        });
    }

    /// <summary>
    /// Same pattern, with the controlled editor, which PreAwakeSceneInitialization also initializes
    /// with this manager.
    /// </summary>
    public void PushControlledStageInfoToEditor(ControlledStageInfo controlledStageInfo)
    {
        PushWindowState(WindowState.ControlledEditor, (Scene scene) => {
            scene.GetMonoBehaviour<ControlledSettingsUI>().LoadControlledStageInfo(controlledStageInfo);
        });
    }

    /// <summary>
    /// Gives the listed settings, title, editor, report viewer, instructions, calibration and
    /// luminance windows their dependencies. All other windows get no call here and receive their
    /// data only through the initialization callback. Settings also gets the download cache and
    /// status panel, and Instructions gets only the status panel.
    /// </summary>
    private void PreAwakeSceneInitialization(WindowState windowState, Scene scene)
    {
        if (windowState == MenuManager.WindowState.Settings)
        {
            scene.GetMonoBehaviour<SettingsInnerPanel>().Initialize(this, downloadCache, statusPanel);
        }
        else if (windowState == MenuManager.WindowState.Title)
        {
            scene.GetMonoBehaviour<TitleScreenUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.Assessments)
        {
            scene.GetMonoBehaviour<AssessmentSettingsUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.Battery)
        {
            scene.GetMonoBehaviour<BatteryCustomizationUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.Manage)
        {
            scene.GetMonoBehaviour<ManagePanelUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.ViewReports)
        {
            scene.GetMonoBehaviour<ViewReportsPanelUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.Instructions)
        {
            scene.GetMonoBehaviour<InstructionsPanelUI>().Initialize(statusPanel);
        }
        else if (windowState == MenuManager.WindowState.PL_Assessments)
        {
            scene.GetMonoBehaviour<PLAssessmentSettingsUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.PL_Luminance)
        {
            scene.GetMonoBehaviour<LuminanceCalibrationUI>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.Pod_ViewCalibration)
        {
            scene.GetMonoBehaviour<ViewPodCalibrationPanel>().Initialize(this);
        }
        else if (windowState == MenuManager.WindowState.ControlledEditor)
        {
            scene.GetMonoBehaviour<ControlledSettingsUI>().Initialize(this);
        }
    }

    /// <summary>
    /// Maps a state to the name of the scene that is loaded for it. Both ambient noise states share
    /// one scene. The only states without a case are Hub and MAX, and for them this throws, so a
    /// Hub request must pass sceneName.
    /// </summary>
    private string GetScene(WindowState windowState)
    {
        switch (windowState)
        {
            case WindowState.Title:
                return "TitleScene";
            case WindowState.Settings:
                return "SettingsMenuScene";
            case WindowState.Battery:
                return "BatteryEditorScene";
            case WindowState.Assessments:
                return "AssessmentEditorScene";
            case WindowState.Manage:
                return "ManageEditorScene";
            case WindowState.ViewReports:
                return "ViewReportsScene";
            case WindowState.Instructions:
                return "InstructionsScene";
            case WindowState.SoundLevelWarning:
                return "SoundLevelWarningScene";
            case WindowState.Input:
                return "InputScene";
            case WindowState.Break:
                return "BreakScene";
            case WindowState.Report:
                return "ReportScene";
            case WindowState.PodInitialization:
                return "PodInitializationScene";
            case WindowState.Visualization:
                return "VisualizationScene";
            case WindowState.QAAQTask:
                return "QAAQTaskScene";
            case WindowState.QCCQTask:
                return "QCCQTaskScene";
            case WindowState.SRTask:
                return "CRMGridTaskScene";
            case WindowState.REABXTask:
                return "SwipeTaskScene";
            case WindowState.DialTask:
                return "DialTaskScene";
            case WindowState.DSITask:
                return "DichoticSentencesTaskScene";
            case WindowState.DigitSequenceTask:
                return "DigitSequenceTaskScene";
            case WindowState.YesNoTask:
                return "YesNoTaskScene";
            case WindowState.OpenInvervalTask:
                return "OpenIntervalTaskScene";
            case WindowState.CustomSelectionTask:
                return "CustomSelectionTaskScene";
            case WindowState.CorsiBlocks:
                return "CorsiTaskScene";
            case WindowState.MatrixReasoning:
                return "MatrixReasoningTaskScene";
            case WindowState.DogsAndMonkeys:
                return "DogsAndMonkeysTaskScene";
            case WindowState.Survey:
                return "SurveyScene";
            case WindowState.WordListTask:
                return "WordListScene";
            case WindowState.DrawingTask:
                return "DrawingScene";
            case WindowState.TrailMakingTask:
                return "TrailMakingScene";
            case WindowState.QuestionTask:
                return "QuestionScene";
            case WindowState.PipesTask:
                return "PipesScene";
            case WindowState.Avdat:
                return "AvdatScene";
            case WindowState.ReadingSpeed:
                return "ReadingSpeedScene";
            case WindowState.SpaceRace:
                return "SpaceRaceScene";
            case WindowState.SpaceRaceTutorial:
                return "SpaceRaceTutorialScene";
            case WindowState.CancellationTask:
                // Scene names do not follow a single pattern (D2, SAAT, TNT and others), so each
                // entry must match the built scene's name exactly.
                return "D2";
            case WindowState.LetterNumberTask:
                return "LetterNumberSpan";
            case WindowState.FlankerTask:
                return "Flanker";
            case WindowState.NBackTask:
                return "nearTransferTask";
            case WindowState.RuleSwitchTask:
                return "RuleSwitch";
            case WindowState.PL_Assessments:
                return "PLAssessmentEditorScene";
            case WindowState.PL_ABTask:
                return "PLABTaskScene";
            case WindowState.PL_YesNoTask:
                return "PLYesNoTaskScene";
            case WindowState.PL_PeripheryTask:
                return "PLPeripheryTaskScene";
            case WindowState.PL_TLTask:
                return "PLTLTaskScene";
            case WindowState.PL_LandoltCTask:
                return "PLLandoltCTaskScene";
            case WindowState.PL_Luminance:
                return "PLLuminanceScene";
            case WindowState.Pod_ViewCalibration:
                return "PodViewCalibrationScene";
            case WindowState.PasatPlusTask:
                return "PASATPlusScene";
            case WindowState.EFMatHubTask:
                return "EFMatHubTaskScene";
            case WindowState.EFMatFlankerTask:
                return "EFMatFlankerTaskScene";
            case WindowState.EFMatCountermandingTask:
                return "EFMatCountermandingTaskScene";
            case WindowState.EFMatRuleSwitchTask:
                return "EFMatRuleSwitchTaskScene";
            case WindowState.EFMatCancellationTask:
                return "EFMatCancellationTaskScene";
            case WindowState.EFMatMagnitudeTask:
                return "EFMatMagnitudeTaskScene";
            case WindowState.EFMatStroopTask:
                return "EFMatStroopTaskScene";
            case WindowState.EFMatCorsiTask:
                return "EFMatCorsiTaskScene";
            case WindowState.EFMatCorsiDistractorTask:
                return "EFMatCorsiDistractorTaskScene";
            case WindowState.EFMatNumberLineTask:
                return "EFMatNumberLineTaskScene";
            case WindowState.EFMatPasatTask:
                return "EFMatPasatTaskScene";
            case WindowState.EFMatFluencyTask:
                return "EFMatFluencyTaskScene";
            case WindowState.SimpleStimulusResponseTask:
                return "SimpleStimulusResponseTaskScene";
            case WindowState.GaborContourTask:
                return "VisionContourTaskScene";
            case WindowState.GaborContourTutorial:
                return "VisionContourTutorialScene";
            case WindowState.ER40Task:
                return "ER40Scene";
            case WindowState.Pod_YesNoTask:
                return "PodYesNoTaskScene";
            case WindowState.Pod_DialTask:
                return "PodDialTaskScene";
            case WindowState.Pod_OpenIntervalTask:
                return "PodOpenIntervalTaskScene";
            case WindowState.Pod_CustomSelectionTask:
                return "PodCustomSelectionTaskScene";
            case WindowState.Pod_AmbientNoiseMonitoring:
                return "PodAmbientNoiseMonitoringScene";
            case WindowState.Pod_AmbientNoiseMonitoringFollowup:
                return "PodAmbientNoiseMonitoringScene";
            case WindowState.ControlledEditor:
                return "ControlledEditorScene";
            case WindowState.SunAndMoonTask:
                return "TaskSwitch2";
            case WindowState.UFOTask:
                return "SAAT";
            case WindowState.TriangleTraceTask:
                return "TNT";
            case WindowState.KnowledgeBuildersTask:
                return "KnowledgeBuildersScene";
            case WindowState.TestAudio:
                return "TestAudioScene";
            default:
                throw new Exception($"WindowState Unsupported: {windowState}");
        }
    }

    /// <summary>
    /// Prefix put before the user name in the status panel title; HandleUploads sets it before
    /// uploading.
    /// </summary>
    private string uploadStage = "";

    /// <summary>
    /// Progress target: shows how many files are still to be migrated.
    /// </summary>
    private void ReportRemainingFiles(int remainingFiles)
    {
        statusPanel.Status = $"Remaining Files: {remainingFiles}";
    }

    /// <summary>
    /// Progress target: titles the status panel with the current stage and the user being
    /// processed.
    /// </summary>
    private void ReportUserName(string username)
    {
        statusPanel.Title = $"{uploadStage} {username}";
    }

    /// <summary>
    /// Runs only after a successful version check while online. The Progress objects post their
    /// reports to the synchronization context captured when they are created here, so the status
    /// panel updates come back on that context. It polls every 100 ms until no REST posts are
    /// active, then migrates the log files and hides the status panel when migration ends.
    /// </summary>
    private async void HandleUploads()
    {
        IProgress<string> reportUserName = new Progress<string>(ReportUserName);
        IProgress<int> reportRemainingFiles = new Progress<int>(ReportRemainingFiles);
        uploadStage = "Uploading";

        while (Rest.GetNumActivePosts() > 0)
        {
            // The count is read again on each pass, so the message follows the remaining uploads.
            statusPanel.Status = $"Waiting for {Rest.GetNumActivePosts()} pending uploads...";
            await Task.Delay(100);
        }
        await LogFilesToS3.MigrateFiles(PlayerData.GetMigrationData("PushLogs", "Organization", "Study"), reportUserName, reportRemainingFiles, ApplicationData.Name);

        statusPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Snapshot of one queued SetWindowState call's arguments, which SetWindow later passes back
    /// into itself unchanged.
    /// </summary>
    private struct SetWindowParams
    {
        public WindowState windowState;
        public ShowPanelMode mode;
        public Scene? scene;
        public string sceneName;
        public Action<Scene> initializationCallback;
    }
}
