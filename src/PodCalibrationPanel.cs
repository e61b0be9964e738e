/*
 * Runs headphone calibration, headphone validation and microphone calibration as a per-frame state
 * machine that measures Pod output with a sound level meter reached by IP address. Button
 * handlers, dialog callbacks and async measurement routines only write the pending newPhase.
 * Update commits it through HandleNewPhase, which sets up the UI for that phase, and then polls
 * the committed phase for the shared completed flag or a stageTimer timeout. Each measurement
 * plays a stimulus, reads the meter, stores a result in AudiometricCalibration and sets completed,
 * so Update can start the next one. One CancellationTokenSource spans each run, and the Ready
 * phase shows summaries of stored profiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.Audio.Visualization;
using BGC.Settings;
using BGC.UI.Dialogs;
using BGC.Utility;
using Integrations.SLM;
using Pod;
using Stimuli;
using Stimuli.Pod;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PodCalibrationPanel : SubFrame
{
    /// <summary>
    /// Chosen in Ready by the button that is pressed: Continue picks Calibration, the cancel button
    /// (labelled Validate there) picks Validation, and the mic button picks MicCalibration. MAX is
    /// the value before any run has started.
    /// </summary>
    private enum CalibrationMode
    {
        Validation,
        Calibration,
        MicCalibration,
        MAX
    }

    /// <summary>
    /// Order of the stimulus families measured for each ear. PrepareNextMeasurement and
    /// PrepareNextValidation walk it from top to bottom with goto case. MAX means no sequence is
    /// active.
    /// </summary>
    private enum CalibrationPhase
    {
        Oscillator,
        PureTone,
        Narrowband,
        Broadband,
        MAX
    }

    /// <summary>
    /// Dropdown positions are cast directly to this enum, so the option order must match. Average
    /// takes the mean of the finite PSD values and Maximum takes their peak.
    /// </summary>
    private enum MicCalibrationType
    {
        Average,
        Maximum,
        MAX
    }

    /// <summary>
    /// Declaration order matters. Finishing an ear sets newPhase to phase + 1, so CalibrateLeft
    /// advances to CalibrationSetupRight and CalibrateRight to CalibrationComplete, and the
    /// Validate phases step the same way. MAX in newPhase means no transition is pending.
    /// </summary>
    private enum Phase
    {
        Ready,
        ConnectPod,
        ConnectingPod,
        ConnectSLM,
        ConnectingSLM,
        CalibrationSetupLeft,
        CalibrationDelayLeft,
        CalibrateLeft,
        CalibrationSetupRight,
        CalibrationDelayRight,
        CalibrateRight,
        CalibrationComplete,
        ValidationSetupLeft,
        ValidationDelayLeft,
        ValidateLeft,
        ValidationSetupRight,
        ValidationDelayRight,
        ValidateRight,
        ValidationComplete,
        MicCalibrationSetup,
        MicCalibrationDelay,
        MicCalibrationReading,
        MicCalibrationRecording,
        MicCalibrationComplete,
        DisplayError,
        MAX
    }

    [Header("Engine References")] [SerializeField]
    private PodAwareClipPlayer clipPlayer;

    [Header("Calibration Panel UI")] [SerializeField]
    private Text calibrationChannelText;

    [SerializeField] private Text instructionsText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button micCalibrateButton;
    [SerializeField] private Text continueButtonText;
    [SerializeField] private Text cancelButtonText;

    [SerializeField] private Dropdown slmChannelDropdown;
    [SerializeField] private InputField ipInputField;
    [SerializeField] private InputField userNameInputField;
    [SerializeField] private InputField passwordInputField;
    [SerializeField] private InputField micCalibrationInputField;
    [SerializeField] private Dropdown micCalibrationTypeDropdown;

    [Header("Calibration Summary UI")] [SerializeField]
    private InputField calibrationErrorInputField;

    [SerializeField] private Dropdown filterBehaviorDropdown;
    [SerializeField] private Dropdown calibrationFileDropdown;
    [SerializeField] private Dropdown calibrationCompareFileDropdown;

    [SerializeField] private Text calibrationErrorText;
    [SerializeField] private Text comparisonErrorText;
    [SerializeField] private Text validationErrorText;

    [SerializeField] private Button viewCalibrationButton, viewComparisonButton, viewValidationButton;

    /// <summary>
    /// Both stimuli and their sounds are built once in Awake. Each measurement rewrites the
    /// stimulus fields (frequency or band edges, channel, target RMS) and then builds a fresh
    /// stream from the matching sound object.
    /// </summary>
    private Stimuli.CustomCalibration.PodCalibrationTone calibrationToneStim;
    private SoundBase calibrationToneSound;
    private Stimuli.CustomCalibration.PodCalibrationBand calibrationBandStim;
    private SoundBase calibrationBandSound;
    /// <summary>
    /// Created in ContinueButtonPressed during ConnectSLM from the entered address and credentials.
    /// After a successful connect its SupportedFrequencies are copied into
    /// soundLevelMeterFrequencies, which sets the frequency list for every per-ear sequence.
    /// </summary>
    private SoundLevelMeter soundLevelMeter;
    private List<double> soundLevelMeterFrequencies;
    private AudioClip recordingClip;
    /// <summary>
    /// Pending transition, written by handlers and async code and applied at the start of the next
    /// Update. Writes overwrite each other, so the last value written before Update runs wins.
    /// </summary>
    private Phase newPhase = Phase.MAX;
    private CalibrationMode calibrationMode = CalibrationMode.MAX;
    /// <summary>
    /// Created when ConnectPod is entered. It is cancelled, disposed and set to null on completion,
    /// on error and in FocusLost, and async code reads a null source as cancelled.
    /// </summary>
    private CancellationTokenSource calibrationCancellationSource;
    /// <summary>
    /// Handshake between the async routines and Update. A routine clears it when it starts and sets
    /// it once its result is stored, and Update only acts after it is true. HandleNewPhase sets it
    /// when an ear begins, so the first measurement starts on the next frame.
    /// </summary>
    private bool completed;
    private Phase phase;
    private CalibrationPhase calibrationPhase = CalibrationPhase.MAX;
    private AudioChannel currentCalibrationChannel;
    /// <summary>
    /// Position in soundLevelMeterFrequencies for the current CalibrationPhase. It is reset to 0 at
    /// each family change and serves as a 0-or-1 done flag for the single broadband step.
    /// </summary>
    private int frequencyIndex;
    /// <summary>
    /// Deadline in Time.time seconds for the current wait. Update reports a timeout once Time.time
    /// passes it.
    /// </summary>
    private double stageTimer;
    /// <summary>
    /// When set, DisplayError shows errorText unchanged and skips the error log. The flag is
    /// cleared once it has been used.
    /// </summary>
    private bool errorIsCancellation;
    private string errorText = "";
    private string[] comPorts;
    private MenuManager menuManager;
    private DateTime compareCalibrationDate = DateTime.UnixEpoch;
    /// <summary>
    /// Maps positions in the calibration file dropdown, which lists only complete historic
    /// profiles, to historic profile indices. The compare dropdown lists every profile, so its
    /// positions already are historic indices and need no map.
    /// </summary>
    private readonly Dictionary<int, int> calibrationIndexToHistoricIndexMap = new Dictionary<int, int>();
    private MicCalibrationType micCalibrationType;
    /// <summary>
    /// Reference level typed by the user. It is reset to MIC_CALIBRATION_LEVEL on each setup and
    /// passed with the measured power to SubmitMicCalibrationOffset.
    /// </summary>
    private double micCalibrationLevel = MIC_CALIBRATION_LEVEL;
    private double micMeasuredPower = double.NaN;
    private string microphoneName;
    /// <summary>
    /// Sample rate passed to Microphone.Start. PrepareMic replaces it using the device capabilities
    /// before recording begins.
    /// </summary>
    private int micFrequency = 44100;

    /// <summary>
    /// Timeouts are in seconds and compared against Time.time. MEASURE_SLM_TIME is how long each
    /// meter reading runs, while MEASURE_SLM_TIMEOUT bounds a whole measurement, including playback
    /// and stopping.
    /// </summary>
    private const double CONNECT_POD_TIMEOUT = 30;
    private const double CONNECT_SLM_TIMEOUT = 60;
    private const double MEASURE_SLM_TIMEOUT = 240;
    private const double MEASURE_SLM_TIME = 5;
    /// <summary>
    /// Every validation step plays at this one level, so each validation point compares the
    /// measured SPL against 70.
    /// </summary>
    private const double VALIDATION_TEST_LEVEL = 70;
    private const double MIC_CALIBRATION_LEVEL = 80;
    /// <summary>
    /// Whole seconds. It sets the clip length, and one second more sets the recording wait.
    /// </summary>
    private const int MIC_RECORD_TIME = 5;
    
    /// <summary>
    /// Epoch.Time value at which a delay phase ends; NaN means no countdown is running. The setup
    /// handlers add 60000 and the countdown divides the remaining difference by 1000 to show
    /// seconds, so each delay lasts one minute.
    /// </summary>
    private double delayStartTimestamp = double.NaN;

    /// <summary>
    /// Builds the two reusable stimuli with empty transform lists and wires every button, dropdown
    /// and field listener once for the life of the component. The SLM channel option text, Channel1
    /// or Channel2, is later passed unchanged to SoundLevelMeter.Connect.
    /// </summary>
    private void Awake()
    {
        calibrationToneStim = new Stimuli.CustomCalibration.PodCalibrationTone()
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection()
            {
                Transforms = new List<TransformBase>()
            }
        };
        calibrationToneSound = calibrationToneStim.ConstructSound();
        calibrationBandStim = new Stimuli.CustomCalibration.PodCalibrationBand()
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection()
            {
                Transforms = new List<TransformBase>()
            }
        };
        calibrationBandSound = calibrationBandStim.ConstructSound();

        cancelButton.onClick.AddListener(CancelButtonPressed);
        continueButton.onClick.AddListener(ContinueButtonPressed);
        micCalibrateButton.onClick.AddListener(MicCalibrateButtonPressed);

        slmChannelDropdown.ClearOptions();
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel1"));
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel2"));
        slmChannelDropdown.value = 0;
        slmChannelDropdown.RefreshShownValue();
        
        calibrationErrorInputField.onEndEdit.AddListener(CalibrationErrorChanged);
        calibrationFileDropdown.onValueChanged.AddListener(CalibrationFileChanged);
        calibrationCompareFileDropdown.onValueChanged.AddListener(CalibrationCompareFileChanged);
        viewCalibrationButton.onClick.AddListener(ViewCalibrationButtonPressed);
        viewComparisonButton.onClick.AddListener(ViewComparisonButtonPressed);
        viewValidationButton.onClick.AddListener(ViewValidationButtonPressed);
    }

    /// <summary>
    /// Must run before any view button is pressed, because those handlers push window states
    /// through menuManager.
    /// </summary>
    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    /// <summary>
    /// Resets to Ready each time the panel gains focus. Setting newPhase as well as phase makes the
    /// next Update still run the Ready setup in HandleNewPhase, which rebuilds the summaries and
    /// decides whether Validate is offered. Pod latency is ignored while the panel has focus, and
    /// FocusLost turns that back off.
    /// </summary>
    public override void FocusAcquired()
    {
        continueButtonText.text = "Calibrate";
        continueButton.interactable = true;
        cancelButtonText.text = "Validate";
        cancelButton.interactable = true;
        phase = Phase.Ready;
        newPhase = Phase.Ready;
        errorText = "";
        errorIsCancellation = false;

        comPorts = PodManager.GetPorts();
        slmChannelDropdown.transform.parent.gameObject.SetActive(false);
        ipInputField.transform.parent.gameObject.SetActive(false);
        userNameInputField.transform.parent.gameObject.SetActive(false);
        passwordInputField.transform.parent.gameObject.SetActive(false);
        calibrationChannelText.transform.parent.gameObject.SetActive(false);
        micCalibrationInputField.transform.parent.gameObject.SetActive(false);
        micCalibrationTypeDropdown.transform.parent.gameObject.SetActive(false);

        clipPlayer.IgnorePodLatency = true;
    }

    /// <summary>
    /// Stops playback and ends any run. Cancelling the token reaches any meter reads still in
    /// progress, and setting the source to null makes every later post-await check treat the run as
    /// cancelled. Calibration results for the MicCalibration source are dropped each time focus is
    /// lost, whether or not a run finished.
    /// </summary>
    public override void FocusLost()
    {
        StopTone();
        clipPlayer.Clear();
        clipPlayer.IgnorePodLatency = false;
        calibrationCancellationSource?.Cancel();
        calibrationCancellationSource?.Dispose();
        calibrationCancellationSource = null;
        AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.MicCalibration);
    }

    /// <summary>
    /// Synchronous stop, used from Update when a measurement times out. The measurement routines
    /// await StopToneAsync instead, so the tone has stopped before their result is checked and
    /// before the next step can start.
    /// </summary>
    private void StopTone()
    {
        clipPlayer.Stop(false);
    }

    private async Task StopToneAsync()
    {
        await clipPlayer.StopAsync();
    }

    /// <summary>
    /// Runs first in Update, so a countdown that ends this frame sets newPhase and HandleNewPhase
    /// commits it in the same frame. Only the left delay phases start a new calibration or
    /// validation record in AudiometricCalibration; the right ear adds to that same record.
    /// </summary>
    private void CheckDelayedStart()
    {
        if (!double.IsNaN(delayStartTimestamp) && Epoch.Time >= delayStartTimestamp)
        {
            switch (phase)
            {
                case Phase.CalibrationDelayLeft:
                    // Dropdown index 0 maps to Compensate and any other index maps to
                    // NoCompensate. The dropdown is hidden by this point, but its value from the
                    // ConnectPod step is still read here.
                    FilterBehavior filterBehavior = filterBehaviorDropdown.value == 0 ? FilterBehavior.Compensate : FilterBehavior.NoCompensate;
                    Debug.Log($"Filter Behavior: {filterBehavior}");
                    AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"), filterBehavior);
                    newPhase = Phase.CalibrateLeft;
                    break;
                case Phase.CalibrationDelayRight:
                    newPhase = Phase.CalibrateRight;
                    break;
                case Phase.ValidationDelayLeft:
                    AudiometricCalibration.InitiateValidation(RETSPLManager.GetRETSPL("DD450"));
                    newPhase = Phase.ValidateLeft;
                    break;
                case Phase.ValidationDelayRight:
                    newPhase = Phase.ValidateRight;
                    break;
                case Phase.MicCalibrationDelay:
                    newPhase = Phase.MicCalibrationReading;
                    break;
            }
                
            // Clearing the timestamp keeps the countdown from firing again on later frames.
            delayStartTimestamp = double.NaN;
        }
    }
    
    /// <summary>
    /// Order matters: a finished delay can produce a transition, HandleNewPhase commits any pending
    /// transition, and only then is the committed phase polled. Each waiting phase checks completed
    /// before its timeout, so a result that arrives on the deadline frame still counts.
    /// </summary>
    private void Update()
    {
        CheckDelayedStart();
        HandleNewPhase ();
        switch (phase)
        {
            case Phase.ConnectingPod:
                if (completed)
                {
                    if (calibrationMode == CalibrationMode.MicCalibration)
                    {
                        newPhase = Phase.MicCalibrationSetup;
                        break;
                    }

                    newPhase = Phase.ConnectSLM;
                    break;
                }

                if (Time.time > stageTimer)
                {
                    errorText = $"Failed to connect to Pod within {CONNECT_POD_TIMEOUT} seconds";
                    newPhase = Phase.DisplayError;
                }

                break;
            case Phase.ConnectingSLM:
                if (completed)
                {
                    switch (calibrationMode)
                    {
                        case CalibrationMode.Validation:
                            newPhase = Phase.ValidationSetupLeft;
                            break;
                        case CalibrationMode.Calibration:
                            newPhase = Phase.CalibrationSetupLeft;
                            break;
                        case CalibrationMode.MicCalibration:
                            newPhase = Phase.CalibrationSetupLeft;
                            break;
                        default:
                            Debug.LogError($"Unexpected CalibrationMode: {calibrationMode}");
                            errorText = "Calibration Procedure Error";
                            newPhase = Phase.DisplayError;
                            break;
                    }

                    break;
                }

                if (Time.time > stageTimer)
                {
                    errorText = $"Failed to connect to SLM within {CONNECT_SLM_TIMEOUT} seconds";
                    newPhase = Phase.DisplayError;
                }

                break;
            case Phase.CalibrationDelayLeft:
            case Phase.CalibrationDelayRight:
            case Phase.ValidationDelayLeft:
            case Phase.ValidationDelayRight:
            case Phase.MicCalibrationDelay:
                // Refreshes the countdown every frame. For example, 42500 remaining units become
                // 42.5 and are shown by Math.Ceiling as 'Starting in 43 seconds...'.
                instructionsText.text = $"Starting in {Math.Ceiling((delayStartTimestamp - Epoch.Time) / 1000)} seconds...";
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // completed is true both when HandleNewPhase opens the ear and after each stored
                // result, and either way the next step starts here. A timeout also stops the tone,
                // because the measurement routine may still be waiting on the meter.
                if (completed)
                {
                    PrepareNextMeasurement();
                    break;
                }

                if (Time.time > stageTimer)
                {
                    errorText = $"Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }

                break;
            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                if (completed)
                {
                    PrepareNextValidation();
                    break;
                }

                if (Time.time > stageTimer)
                {
                    errorText = $"Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }

                break;
            case Phase.MicCalibrationRecording:
                if (Time.time > stageTimer)
                {
                    newPhase = Phase.MicCalibrationComplete;
                }
                break;
            case Phase.Ready:
            case Phase.ConnectPod:
            case Phase.ConnectSLM:
            case Phase.CalibrationSetupLeft:
            case Phase.CalibrationSetupRight:
            case Phase.CalibrationComplete:
            case Phase.ValidationSetupLeft:
            case Phase.ValidationSetupRight:
            case Phase.ValidationComplete:
            case Phase.MicCalibrationSetup:
            case Phase.MicCalibrationReading:
            case Phase.MicCalibrationComplete:
            case Phase.DisplayError:
                break;
            case Phase.MAX:
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// Disables the button at once so a second click cannot run the same step twice. Branches that
    /// need the user again re-enable it, either directly or through the next phase's setup. From
    /// Ready it starts a calibration run.
    /// </summary>
    private void ContinueButtonPressed()
    {
        continueButton.interactable = false;
        switch (phase)
        {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                calibrationMode = CalibrationMode.Calibration;
                break;
            case Phase.ConnectPod:
                newPhase = Phase.ConnectingPod;
                // The deadline is set before the connect call, so it covers the whole Pod
                // initialization.
                stageTimer = Time.time + CONNECT_POD_TIMEOUT;
                ConnectPod();
                break;
            case Phase.ConnectSLM:
                // Only the IP and the user name are trimmed; the password is used exactly as
                // typed.
                string ip = ipInputField.text.Trim();
                string userName = userNameInputField.text.Trim();
                string pass = passwordInputField.text;
                if (!VerifyIPAddress(ip))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesBackground, "IP Parsing Error", "IP Address Not Valid.\nEnter SLM IP Address.");
                    continueButton.interactable = true;
                    break;
                }

                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(pass))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesBackground, "Credentials Not Provided",
                                                 "Sound Level Meter requires the web UserName and Password be provided.\n" +
                                                 "These are set in the device preferences.");
                    continueButton.interactable = true;
                    break;
                }

                // A new meter object is created on every attempt, with logging taken from the
                // SLMLogging setting.
                soundLevelMeter = new SoundLevelMeter(ip, userName, pass, BaseSettingsMenu.GetSettingBool("SLMLogging"));
                newPhase = Phase.ConnectingSLM;
                stageTimer = Time.time + CONNECT_SLM_TIMEOUT;
                ConnectSLM();
                break;
            case Phase.CalibrationSetupLeft:
                // Each setup phase arms the one-minute countdown, and CheckDelayedStart moves on
                // when it passes.
                delayStartTimestamp = Epoch.Time + 60000;
                newPhase = Phase.CalibrationDelayLeft;
                break;
            case Phase.CalibrationSetupRight:
                delayStartTimestamp = Epoch.Time + 60000;
                newPhase = Phase.CalibrationDelayRight;
                break;
            case Phase.MicCalibrationSetup:
                delayStartTimestamp = Epoch.Time + 60000;
                newPhase = Phase.MicCalibrationDelay;
                break;
            case Phase.CalibrationComplete:
            case Phase.ValidationComplete:
            case Phase.MicCalibrationComplete:
                newPhase = Phase.Ready;
                break;
            case Phase.ValidationSetupLeft:
                delayStartTimestamp = Epoch.Time + 60000;
                newPhase = Phase.ValidationDelayLeft;
                break;
            case Phase.ValidationSetupRight:
                delayStartTimestamp = Epoch.Time + 60000;
                newPhase = Phase.ValidationDelayRight;
                break;
            case Phase.DisplayError:
                newPhase = Phase.Ready;
                break;
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// In Ready this button acts as Validate. During a run it asks for confirmation, and YES moves
    /// to DisplayError with a cancellation message. The dialog callbacks run later, so they only
    /// set newPhase and leave the transition to Update. Phases not listed here, such as the
    /// complete, reading and recording phases, fall to the default branch and only log.
    /// </summary>
    private void CancelButtonPressed()
    {
        switch (phase)
        {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                calibrationMode = CalibrationMode.Validation;
                break;
            case Phase.ConnectPod:
            case Phase.ConnectingPod:
            case Phase.ConnectSLM:
            case Phase.ConnectingSLM:
            case Phase.CalibrationSetupLeft:
            case Phase.CalibrationDelayLeft:
            case Phase.CalibrateLeft:
            case Phase.CalibrationSetupRight:
            case Phase.CalibrationDelayRight:
            case Phase.CalibrateRight:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNoBackground, "Cancel Calibration?",
                                        "Are you sure you want to cancel the current calibration procedure?",
                                        response =>
                                        {
                                            switch (response)
                                            {
                                                case ModalDialog.Response.YES:
                                                    errorText = "Calibration cancelled.";
                                                    errorIsCancellation = true;
                                                    newPhase = Phase.DisplayError;
                                                    break;
                                                case ModalDialog.Response.NO:
                                                    break;
                                                default:
                                                    Debug.LogError($"Unexpected Modal Response: {response}");
                                                    break;
                                            }
                                        });
                break;
            case Phase.ValidationSetupLeft:
            case Phase.ValidationDelayLeft:
            case Phase.ValidateLeft:
            case Phase.ValidationSetupRight:
            case Phase.ValidationDelayRight:
            case Phase.ValidateRight:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNoBackground, "Cancel Validation?",
                    "Are you sure you want to cancel the current validation procedure?", response =>
                    {
                        switch (response)
                        {
                            case ModalDialog.Response.YES:
                                errorText = "Validation cancelled.";
                                errorIsCancellation = true;
                                newPhase = Phase.DisplayError;
                                break;
                            case ModalDialog.Response.NO:
                                break;
                            default:
                                Debug.LogError($"Unexpected Modal Response: {response}");
                                break;
                        }
                    });
                break;
            case Phase.MicCalibrationSetup:
            case Phase.MicCalibrationDelay:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNoBackground, "Cancel Mic Calibration?", "Are you sure you want to cancel the current mic calibration procedure?", response =>
                {
                    switch (response)
                    {
                        case ModalDialog.Response.YES:
                            errorText = "Mic Calibration cancelled.";
                            errorIsCancellation = true;
                            newPhase = Phase.DisplayError;
                            break;
                        case ModalDialog.Response.NO:
                            break;
                        default:
                            Debug.LogError($"Unexpected Modal Response: {response}");
                            break;
                    }
                });
                break;
            case Phase.MAX:
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// Each view handler pushes the calibration view window and fills it in the scene callback. The
    /// profile is read at the moment the callback runs.
    /// </summary>
    private void ViewCalibrationButtonPressed()
    {
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            ViewPodCalibrationPanel viewPodCalibrationPanel = scene.GetMonoBehaviour<ViewPodCalibrationPanel>();
            viewPodCalibrationPanel.ViewSingleCalibration(AudiometricCalibration.GetCustomCalibration());
        });
    }

    private void ViewComparisonButtonPressed()
    {
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            CalibrationProfile calibrationA = AudiometricCalibration.GetCustomCalibration();
            // The compare dropdown position is used directly as a historic index, since that
            // dropdown lists every historic profile.
            CalibrationProfile calibrationB = AudiometricCalibration.GetHistoricCalibrationProfile(calibrationCompareFileDropdown.value);
            ViewPodCalibrationPanel viewPodCalibrationPanel = scene.GetMonoBehaviour<ViewPodCalibrationPanel>();
            viewPodCalibrationPanel.ViewCompareCalibration(calibrationA, calibrationB);
        });
    }

    private void ViewValidationButtonPressed()
    {
        menuManager.PushWindowState(MenuManager.WindowState.Pod_ViewCalibration, scene =>
        {
            ViewPodCalibrationPanel viewPodCalibrationPanel = scene.GetMonoBehaviour<ViewPodCalibrationPanel>();
            viewPodCalibrationPanel.ViewValidation(AudiometricCalibration.GetValidationResults());
        });
    }

    /// <summary>
    /// The Ready setup enables this button and the ConnectPod setup disables it. The mic path skips
    /// the meter: ConnectingPod goes straight to MicCalibrationSetup when completed is set.
    /// </summary>
    private void MicCalibrateButtonPressed()
    {
        newPhase = Phase.ConnectPod;
        calibrationMode = CalibrationMode.MicCalibration;
    }

    /// <summary>
    /// Because this is async void, Update learns the outcome only through completed and newPhase.
    /// completed is cleared first, so the ConnectingPod poll waits for this result.
    /// </summary>
    private async void ConnectPod()
    {
        completed = false;
        PodManager.InitializeResult result = await PodManager.Initialize();
        // This runs after the await. If the run ended in the meantime (cancel, timeout or lost
        // focus), the source has been disposed and set to null, which counts as cancelled.
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Calibration cancelled.";
            errorIsCancellation = true;
        }
        else if (result == PodManager.InitializeResult.Success)
        {
            completed = true;
        }
        else
        {
            errorText = PodManager.InitializeResultDescription(result);
        }

        if (!completed)
        {
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Reports an error on a false connect result or on a cancellation seen after the await. The
    /// frequency list is copied only on success; Update then sees completed and moves to the first
    /// setup phase.
    /// </summary>
    private async void ConnectSLM()
    {
        completed = false;

        string channel = slmChannelDropdown.options[slmChannelDropdown.value].text;
        completed = await soundLevelMeter.Connect(channel, calibrationCancellationSource.Token);
        if (!completed || (calibrationCancellationSource?.IsCancellationRequested ?? true))
        {
            errorText = "Failed to connect to SLM";
            newPhase = Phase.DisplayError;
        }
        else
        {
            soundLevelMeterFrequencies = soundLevelMeter.SupportedFrequencies;
        }
    }

    /// <summary>
    /// Each call starts one measurement or advances the phase, walking Oscillator, PureTone,
    /// Narrowband and Broadband over the meter's frequency list. Example with three frequencies:
    /// calls 1–3 play oscillator tones, calls 4–6 pure tones, calls 7–9 narrowbands, call 10 the
    /// broadband band, and call 11 sets newPhase = phase + 1. An empty list falls straight through
    /// the goto chain to the broadband step.
    /// </summary>
    private void PrepareNextMeasurement()
    {
        switch (calibrationPhase)
        {
            case CalibrationPhase.Oscillator:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.PureTone;
                    goto case CalibrationPhase.PureTone;
                }

                MeasureOscillatorToneLevel(soundLevelMeterFrequencies[frequencyIndex]);
                frequencyIndex++;

                break;
            case CalibrationPhase.PureTone:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Narrowband;
                    goto case CalibrationPhase.Narrowband;
                }

                MeasureToneLevel(soundLevelMeterFrequencies[frequencyIndex]);
                frequencyIndex++;

                break;
            case CalibrationPhase.Narrowband:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Broadband;
                    goto case CalibrationPhase.Broadband;
                }

                MeasureNarrowbandLevel(soundLevelMeterFrequencies[frequencyIndex]);
                frequencyIndex++;

                break;
            case CalibrationPhase.Broadband:
                // frequencyIndex acts as a flag here: 0 means the broadband band has not been
                // measured yet.
                if (frequencyIndex == 0)
                {
                    MeasureBroadbandLevel();
                    frequencyIndex++;
                    break;
                }
                // Relies on the Phase enum order to reach the next ear's setup or the completion
                // phase.
                newPhase = phase + 1;
                break;
            default:
                Debug.LogError($"Unexpected Stimulus Phase: {phase}");
                errorText = $"Unexpected Stimulus Phase: {phase}";
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Same walk as PrepareNextMeasurement, but every step plays at VALIDATION_TEST_LEVEL. The
    /// broadband step runs once, guarded by frequencyIndex &gt;= 1.
    /// </summary>
    private void PrepareNextValidation()
    {
        switch (calibrationPhase)
        {
            case CalibrationPhase.Oscillator:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.PureTone;
                    goto case CalibrationPhase.PureTone;
                }
                ValidateOscillatorToneLevel(soundLevelMeterFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex++;
                break;
            case CalibrationPhase.PureTone:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Narrowband;
                    goto case CalibrationPhase.Narrowband;
                }

                ValidateToneLevel(soundLevelMeterFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex++;

                break;
            case CalibrationPhase.Narrowband:
                if (frequencyIndex >= soundLevelMeterFrequencies.Count)
                {
                    frequencyIndex = 0;
                    calibrationPhase = CalibrationPhase.Broadband;
                    goto case CalibrationPhase.Broadband;
                }

                ValidateNarrowbandLevel(soundLevelMeterFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex++;

                break;
            case CalibrationPhase.Broadband:
                if (frequencyIndex >= 1)
                {
                    newPhase = phase + 1;
                    break;
                }

                ValidateBroadbandLevel(VALIDATION_TEST_LEVEL);
                frequencyIndex++;

                break;
            default:
                Debug.LogError($"Unexpected Stimulus Phase: {phase}");
                errorText = $"Unexpected Stimulus Phase: {phase}";
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Builds a 30-second oscillator presentation with the given attenuation on the current
    /// channel. That is far longer than the 5-second meter reading, and the routines stop it as
    /// soon as the reading returns.
    /// </summary>
    private OscillatorPresentation GetOscillatorPresentation(double frequency, double attenuation)
    {
        return new OscillatorPresentation.Builder(frequency).DurationMS(30000).Attenuation(currentCalibrationChannel, attenuation).Build();
    }
    
    /// <summary>
    /// Looks up the reference target level and starting attenuation for the frequency rounded to an
    /// integer, plays at that attenuation and reads the tone level from the meter.
    /// </summary>
    private async void MeasureOscillatorToneLevel(double frequency)
    {
        PodReferenceCalibration.AttenuatorSetting attenuatorSetting = PodReferenceCalibration.GetOscillatorAttenuatorSettingForRefLevel((int) Math.Round(frequency));
        double targetLevelSPL = attenuatorSetting.refLevelSPL;
        double referenceAttenuation = attenuatorSetting.attenuation;
        instructionsText.text = $"Measuring Osc. {frequency}Hz, {targetLevelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        Debug.Log($"Calibrating {currentCalibrationChannel} Oscillator Tone {frequency}Hz, {targetLevelSPL}dB SPL, {referenceAttenuation}dB Starting Attenuation");

        await clipPlayer.PlayOscillatorStimulusAsync(GetOscillatorPresentation(frequency, referenceAttenuation), false);

        double measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        // Checked after the tone has stopped, so a cancelled run leaves no tone playing and
        // nothing is pushed for this frequency.
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        // The stored attenuation corrects the reference by the measured error. Example: reference
        // attenuation 20 dB, target 70 dB SPL and measured 73 dB SPL give an error of +3 and a new
        // attenuation of 23 dB, taking off the 3 dB surplus.
        double levelError = measuredLevelSPL - targetLevelSPL;
        double adjustedAttenuation = referenceAttenuation + levelError;
        Debug.Log($"Osc {frequency}Hz, {targetLevelSPL}db SPL -> Measured {measuredLevelSPL}dB SPL, Attenuation = {adjustedAttenuation}");

        AudiometricCalibration.PushOscillatorCalibrationValue(targetLevelSPL, frequency, currentCalibrationChannel, adjustedAttenuation);

        completed = true;
    }
    
    /// <summary>
    /// Uses the same measure-and-correct scheme as the oscillator path. Here it plays the
    /// calibration tone stimulus at the 0 dBFS RMS target through the clip player, with equal start
    /// and end attenuation, and stores the result in the PT set.
    /// </summary>
    private async void MeasureToneLevel(double frequency)
    {
        PodReferenceCalibration.AttenuatorSetting attenuatorSetting = PodReferenceCalibration.GetPureToneAttenuatorSettingForRefLevel((int) Math.Round(frequency));
        double targetLevelSPL = attenuatorSetting.refLevelSPL;
        double referenceAttenuation = attenuatorSetting.attenuation;
        instructionsText.text = $"Measuring {frequency}Hz, {targetLevelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        calibrationToneStim.Frequency = frequency;
        calibrationToneStim.PresentationChannel = currentCalibrationChannel;
        calibrationToneStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;
        Debug.Log($"Calibrating {currentCalibrationChannel} Tone {frequency}Hz, {targetLevelSPL}dB SPL, {referenceAttenuation}dB Starting Attenuation");

        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationToneSound.BuildStream(true), referenceAttenuation, referenceAttenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        double levelError = measuredLevelSPL - targetLevelSPL;
        double adjustedAttenuation = referenceAttenuation + levelError;
        Debug.Log($"Pure Tone {frequency}Hz, {targetLevelSPL}db SPL -> Measured {measuredLevelSPL}dB SPL, Attenuation = {adjustedAttenuation}");
        AudiometricCalibration.PushCalibrationValue(targetLevelSPL, AudiometricCalibration.CalibrationSet.PT, frequency, currentCalibrationChannel, adjustedAttenuation);

        completed = true;
    }

    private async void MeasureNarrowbandLevel(double frequency)
    {
        PodReferenceCalibration.AttenuatorSetting attenuatorSetting = PodReferenceCalibration.GetNarrowbandAttenuatorSettingForRefLevel((int) Math.Round(frequency));
        double targetLevelSPL = attenuatorSetting.refLevelSPL;
        double referenceAttenuation = attenuatorSetting.attenuation;
        instructionsText.text = $"Measuring Narrowband {frequency}Hz, {targetLevelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;


        // Below 8000 Hz the band reaches a sixth of an octave on each side (factor 2^(1/6) ≈
        // 1.1225); from 8000 Hz up it reaches a twelfth (≈ 1.0595). Example: 1000 Hz gives
        // 890.9–1122.5 Hz, and 8000 Hz gives 7551–8476 Hz. The meter then reads the same edges
        // used to shape the band.
        double octaveBand = frequency < 8000 ? Math.Pow(2, 1.0 / 6.0) : Math.Pow(2, 1.0 / 12.0);

        double lowerFrequency = frequency / octaveBand;
        double upperFrequency = frequency * octaveBand;

        calibrationBandStim.CenterFrequency = frequency;
        calibrationBandStim.LowerFrequency = lowerFrequency;
        calibrationBandStim.UpperFrequency = upperFrequency;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        Debug.Log($"Calibrating {frequency}Hz, {targetLevelSPL}dB SPL, {referenceAttenuation}dB Starting Attenuation");

        calibrationBandStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;
        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationBandSound.BuildStream(true), referenceAttenuation, referenceAttenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        double levelError = measuredLevelSPL - targetLevelSPL;
        double adjustedAttenuation = referenceAttenuation + levelError;

        Debug.Log($"Narrowband {frequency}Hz, {targetLevelSPL}db SPL -> Measured {measuredLevelSPL}dB SPL, Attenuation = {adjustedAttenuation}");

        AudiometricCalibration.PushCalibrationValue(targetLevelSPL, AudiometricCalibration.CalibrationSet.NB, frequency, currentCalibrationChannel, adjustedAttenuation);

        completed = true;
    }
     
    /// <summary>
    /// Plays a 2000–14000 Hz band with no center frequency. The result is stored in the BB set
    /// under a frequency of 2000, and ValidateBroadbandLevel uses the same band and key.
    /// </summary>
    private async void MeasureBroadbandLevel()
    {
        PodReferenceCalibration.AttenuatorSetting attenuatorSetting = PodReferenceCalibration.GetBroadbandAttenuatorSettingForRefLevel();
        double targetLevelSPL = attenuatorSetting.refLevelSPL;
        double referenceAttenuation = attenuatorSetting.attenuation;
        double frequency = 2000;
        instructionsText.text = $"Measuring Broadband {targetLevelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        calibrationBandStim.CenterFrequency = double.NaN;
        calibrationBandStim.LowerFrequency = 2000;
        calibrationBandStim.UpperFrequency = 14000;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        calibrationBandStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;
        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationBandSound.BuildStream(true), referenceAttenuation, referenceAttenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        double levelError = measuredLevelSPL - targetLevelSPL;
        double adjustedAttenuation = referenceAttenuation + levelError;
        Debug.Log($"Broadband {targetLevelSPL}db SPL -> Measured {measuredLevelSPL}dB SPL, Attenuation = {adjustedAttenuation}");

        AudiometricCalibration.PushCalibrationValue(targetLevelSPL, AudiometricCalibration.CalibrationSet.BB, frequency, currentCalibrationChannel, adjustedAttenuation);

        completed = true;
    }

    /// <summary>
    /// Checks the stored calibration without changing it. It asks AudiometricCalibration for the
    /// attenuation expected to reach levelSPL, plays at that attenuation and records the measured
    /// level beside it. A negative estimate skips the point but still sets completed, so the
    /// sequence moves on; a NaN reading records nothing.
    /// </summary>
    private async void ValidateOscillatorToneLevel(double frequency, double levelSPL)
    {
        instructionsText.text = $"Validating Osc {frequency}Hz, {levelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        calibrationToneStim.Frequency = frequency;
        calibrationToneStim.PresentationChannel = currentCalibrationChannel;
        Debug.Log($"Validating {currentCalibrationChannel} Tone {frequency}Hz, {levelSPL}dB SPL");

        const AudiometricCalibration.Source audiometerSource = AudiometricCalibration.Source.ThirdParty;
        AudioChannel presentationChannel = currentCalibrationChannel;
        const int expectedLevelSPL = -1;
        double expectedAttenuation = AudiometricCalibration.EstimateOscillatorAttenuation(
                                            audiometerSource,
                                            frequency,
                                            levelSPL,
                                            presentationChannel,
                                            expectedLevelSPL);

        if (expectedAttenuation < 0)
        {
            completed = true;
            Debug.LogWarning($"Skipping validation of {frequency}Hz, {levelSPL}dB SPL because it exceeds output");
            return;
        }

        await clipPlayer.PlayOscillatorStimulusAsync(GetOscillatorPresentation(frequency, expectedAttenuation), false);

        double measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            Debug.Log($"Osc {frequency}Hz, {levelSPL}dB HL, Expected Attenuation = {expectedAttenuation} -> {measuredLevelSPL}dB SPL");
            AudiometricCalibration.PushOscillatorValidationValue(levelSPL, frequency, currentCalibrationChannel, expectedAttenuation, measuredLevelSPL);
        }

        completed = true;
    }
    
    /// <summary>
    /// Pure-tone counterpart of the oscillator check. It estimates attenuation from the PT set for
    /// the ThirdParty source, plays the tone stimulus at that value and stores the reading only
    /// when it is a number.
    /// </summary>
    private async void ValidateToneLevel(double frequency, double levelSPL)
    {
        instructionsText.text = $"Validating {frequency}Hz, {levelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        calibrationToneStim.Frequency = frequency;
        calibrationToneStim.PresentationChannel = currentCalibrationChannel;
        Debug.Log($"Validating {currentCalibrationChannel} Tone {frequency}Hz, {levelSPL}dB SPL");

        calibrationToneStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;

        const AudiometricCalibration.Source source = AudiometricCalibration.Source.ThirdParty;
        const AudiometricCalibration.CalibrationSet calibrationSet = AudiometricCalibration.CalibrationSet.PT;
        AudioChannel presentationChannel = currentCalibrationChannel;
        const int expectedLevelSPL = -1;
        double attenuation = AudiometricCalibration.EstimateAttenuation(
                                            source,
                                            calibrationSet,
                                            frequency,
                                            levelSPL,
                                            presentationChannel,
                                            expectedLevelSPL);

        
        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationToneSound.BuildStream(true), attenuation, attenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            Debug.Log($"{frequency}Hz, {levelSPL}dB HL, Attenuation = {attenuation} -> {measuredLevelSPL}dB SPL");
            AudiometricCalibration.PushValidationValue(levelSPL, AudiometricCalibration.CalibrationSet.PT, frequency, currentCalibrationChannel, attenuation, measuredLevelSPL);
        }

        completed = true;
    }

    /// <summary>
    /// Uses the same band edges as MeasureNarrowbandLevel, so validation plays and reads exactly
    /// the band that was calibrated.
    /// </summary>
    private async void ValidateNarrowbandLevel(double frequency, double levelSPL)
    {
        instructionsText.text = $"Validating Narrowband {frequency}Hz, {levelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        double octaveBand = frequency < 8000 ? Math.Pow(2, 1.0 / 6.0) : Math.Pow(2, 1.0 / 12.0);

        double lowerFrequency = frequency / octaveBand;
        double upperFrequency = frequency * octaveBand;

        calibrationBandStim.CenterFrequency = frequency;
        calibrationBandStim.LowerFrequency = lowerFrequency;
        calibrationBandStim.UpperFrequency = upperFrequency;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        Debug.Log($"Validating {frequency}Hz, {levelSPL}dB SPL");

        const AudiometricCalibration.Source source = AudiometricCalibration.Source.ThirdParty;
        const AudiometricCalibration.CalibrationSet calibrationSet = AudiometricCalibration.CalibrationSet.NB;
        AudioChannel presentationChannel = currentCalibrationChannel;
        const int expectedLevelSPL = -1;
        double attenuation = AudiometricCalibration.EstimateAttenuation(
                                            source,
                                            calibrationSet,
                                            frequency,
                                            levelSPL,
                                            presentationChannel,
                                            expectedLevelSPL);
        
        calibrationBandStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;
        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationBandSound.BuildStream(true), attenuation, attenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            Debug.Log($"{frequency}Hz, {levelSPL}dB HL, Attenuation = {attenuation} -> {measuredLevelSPL}dB SPL");
            AudiometricCalibration.PushValidationValue(levelSPL, AudiometricCalibration.CalibrationSet.NB, frequency, currentCalibrationChannel, attenuation, measuredLevelSPL);
        }

        completed = true;
    }
    
    /// <summary>
    /// Checks the broadband entry stored under 2000 Hz by playing the same 2000–14000 Hz band at
    /// the estimated attenuation.
    /// </summary>
    private async void ValidateBroadbandLevel(double levelSPL)
    {
        instructionsText.text = $"Validating Broadband {levelSPL}dB";

        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;

        calibrationBandStim.CenterFrequency = double.NaN;
        calibrationBandStim.LowerFrequency = 2000;
        calibrationBandStim.UpperFrequency = 14000;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        Debug.Log($"Validating Broadband, {levelSPL}dB SPL");

        const AudiometricCalibration.Source source = AudiometricCalibration.Source.ThirdParty;
        const AudiometricCalibration.CalibrationSet calibrationSet = AudiometricCalibration.CalibrationSet.BB;
        const double frequency = 2000;
        AudioChannel presentationChannel = currentCalibrationChannel;
        const int expectedLevelSPL = -1;
        double attenuation = AudiometricCalibration.EstimateAttenuation(
                                            source,
                                            calibrationSet,
                                            frequency,
                                            levelSPL,
                                            presentationChannel,
                                            expectedLevelSPL);
        
        calibrationBandStim.TargetRMS = Stimuli.Audio.WaveUtility.ZeroDBFSRMS;
        await clipPlayer.PlayStreamWithAttenuationAsync(calibrationBandSound.BuildStream(true), attenuation, attenuation, false);

        double measuredLevelSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        await StopToneAsync();
        if (calibrationCancellationSource?.IsCancellationRequested ?? true)
        {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        }

        if (!double.IsNaN(measuredLevelSPL))
        {
            Debug.Log($"Broadband, {levelSPL}dB HL, Attenuation = {attenuation} -> {measuredLevelSPL}dB SPL");
            AudiometricCalibration.PushValidationValue(levelSPL, AudiometricCalibration.CalibrationSet.BB, frequency, currentCalibrationChannel, attenuation, measuredLevelSPL);
        }

        completed = true;
    }

    /// <summary>
    /// Applies a pending transition once. It sets up the UI and state for newPhase, then commits
    /// newPhase to phase and resets newPhase to MAX. Branches that return early skip the commit, so
    /// whatever newPhase then holds is applied on the next frame.
    /// </summary>
    private void HandleNewPhase()
    {
        if (newPhase == Phase.MAX) return;
        switch (newPhase)
        {
            case Phase.Ready:
                instructionsText.text = "Press a button to initiate calibration";
                continueButton.interactable = true;
                continueButtonText.text = "Calibrate";
                // Validate is offered only when a calibration profile exists to validate.
                cancelButton.interactable = AudiometricCalibration.HasCalibrationProfile();
                cancelButtonText.text = "Validate";
                micCalibrateButton.interactable = true;
                slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                ipInputField.transform.parent.gameObject.SetActive(false);
                userNameInputField.transform.parent.gameObject.SetActive(false);
                passwordInputField.transform.parent.gameObject.SetActive(false);
                InitializeCalibrationSummaryUI();
                break;
            case Phase.ConnectPod:
                // Every run gets a fresh token source here, since calibration, validation and mic
                // runs all pass through ConnectPod.
                calibrationCancellationSource = new CancellationTokenSource();
                instructionsText.text = "Connect Pod";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                cancelButton.interactable = true;
                cancelButtonText.text = "Cancel";
                micCalibrateButton.interactable = false;
                ShowCalibrationSummaryControls(false);
                // The filter dropdown is shown only during ConnectPod and is hidden once
                // connecting starts. CheckDelayedStart reads it later, so the choice made here
                // applies to the whole run.
                filterBehaviorDropdown.transform.parent.gameObject.SetActive(true);
                break;
            case Phase.ConnectSLM:
                slmChannelDropdown.transform.parent.gameObject.SetActive(true);
                ipInputField.transform.parent.gameObject.SetActive(true);
                userNameInputField.transform.parent.gameObject.SetActive(true);
                passwordInputField.transform.parent.gameObject.SetActive(true);
                instructionsText.text = "Connect SLM and enter IP Address";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                ShowCalibrationSummaryControls(false);
                break;
            case Phase.ConnectingPod:
                instructionsText.text = "Connecting to Pod";
                filterBehaviorDropdown.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.ConnectingSLM:
                instructionsText.text = "Connecting to SLM";
                slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                ipInputField.transform.parent.gameObject.SetActive(false);
                userNameInputField.transform.parent.gameObject.SetActive(false);
                passwordInputField.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.CalibrationSetupLeft:
            case Phase.ValidationSetupLeft:
                instructionsText.text = $"Prepare Left (Black) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Left";
                break;
            case Phase.CalibrationDelayLeft:
            case Phase.CalibrationDelayRight:
            case Phase.ValidationDelayLeft:
            case Phase.ValidationDelayRight:
            case Phase.MicCalibrationDelay:
                instructionsText.text = $"Starting in {Math.Ceiling((delayStartTimestamp - Epoch.Time) / 1000)} seconds...";
                continueButton.interactable = false;
                continueButtonText.text = "Continue";
                break;
                
            case Phase.CalibrationSetupRight:
            case Phase.ValidationSetupRight:
                instructionsText.text = $"Prepare Right (Red) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Right";
                break;
            case Phase.CalibrationComplete:
                // Finalizes the stored results before cancelling the token. The dialog callback
                // returns the panel to Ready.
                AudiometricCalibration.FinalizeCalibrationResults();
                instructionsText.text = $"Complete";
                calibrationChannelText.transform.parent.gameObject.SetActive(false);
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                ModalDialog.ShowCustomSimpleModal("Calibration Complete", "Calibration completed successfully.", "OK", "", "",
                                           response => { newPhase = Phase.Ready; });
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // Entering an ear sets completed, so the next Update poll calls
                // PrepareNextMeasurement at once. The channel chosen here is used by every routine
                // for this ear.
                currentCalibrationChannel = (newPhase == Phase.CalibrateLeft) ? AudioChannel.Left : AudioChannel.Right;
                calibrationPhase = CalibrationPhase.Oscillator;
                frequencyIndex = 0;
                completed = true;
                break;
            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                currentCalibrationChannel = (newPhase == Phase.ValidateLeft) ? AudioChannel.Left : AudioChannel.Right;
                calibrationPhase = CalibrationPhase.Oscillator;
                frequencyIndex = 0;
                completed = true;
                break;
            case Phase.ValidationComplete:
                instructionsText.text = $"Complete";
                calibrationChannelText.transform.parent.gameObject.SetActive(false);
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                // HandleValidationResults shows the summary dialog, and its callback returns the
                // panel to Ready.
                HandleValidationResults(AudiometricCalibration.FinalizeValidationResults());
                break;
            case Phase.MicCalibrationSetup:
                instructionsText.text = $"Prepare Mic Calibration";
                micCalibrationLevel = MIC_CALIBRATION_LEVEL;
                micCalibrationInputField.transform.parent.gameObject.SetActive(true);
                // The field is refilled with the default level on every setup, so each mic run
                // starts from 80 unless the user edits it.
                micCalibrationInputField.text = micCalibrationLevel.ToString();
                micCalibrationTypeDropdown.transform.parent.gameObject.SetActive(true);
                micCalibrationTypeDropdown.value =(int)MicCalibrationType.Average;
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                cancelButton.interactable = true;
                break;
            case Phase.MicCalibrationReading:
                instructionsText.text = $"Recording";
                micCalibrationInputField.transform.parent.gameObject.SetActive(false);
                micCalibrationTypeDropdown.transform.parent.gameObject.SetActive(false);
                // The field is initialized to the default level in MicCalibrationSetup. Text that is
                // not numeric ends the run with an error; the phase is not committed, so the next
                // frame shows it.
                if (!double.TryParse(micCalibrationInputField.text, out micCalibrationLevel))
                {
                    errorText = "Mic level is not a number";
                    newPhase = Phase.DisplayError;
                    return;
                }
                // The dropdown position is cast straight to the enum, so the option order must
                // match MicCalibrationType.
                micCalibrationType = (MicCalibrationType)micCalibrationTypeDropdown.value;
                // PrepareMic sets newPhase to MicCalibrationRecording or DisplayError when it
                // finishes. Both buttons are locked, so the run cannot be cancelled from this
                // point on.
                StartCoroutine(PrepareMic());
                continueButton.interactable = false;
                cancelButton.interactable = false;
                break;
            case Phase.MicCalibrationRecording:
                
                instructionsText.text = $"Recording";
                // Waits one second longer than the clip, for example 6 s for a 5 s clip, before
                // Update moves to MicCalibrationComplete.
                stageTimer = Time.time + MIC_RECORD_TIME + 1;
                continueButton.interactable = false;
                cancelButton.interactable = false;
                // The loop flag is false, so the clip holds exactly MIC_RECORD_TIME seconds at the
                // device's highest rate, or 44100 Hz when it takes any rate.
                recordingClip = Microphone.Start(microphoneName, false, MIC_RECORD_TIME, micFrequency);
                break;
            case Phase.MicCalibrationComplete:
                instructionsText.text = $"Complete";
                continueButton.interactable = true;
                continueButtonText.text = "Finish";
                cancelButton.interactable = false;
                // The samples are read and the microphone is stopped here. Clipped audio submits
                // no offset, but the phase still becomes MicCalibrationComplete, because the break
                // leaves the switch before the commit.
                float[] samples = GetRecordingSamples();
                if (PowerSpectralDensity.IsClipped(samples, 0.95f, 0.25f))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesBackground, "Clipping Detected", "Clipping was detected in the microphone audio.\nThe calibration cannot be used.");
                    break;
                }

                // Passes the measured power, in the units of the PSD, together with the reference
                // level the user typed.
                micMeasuredPower = GetBroadbandPower(samples);
                AudiometricCalibration.SubmitMicCalibrationOffset(micMeasuredPower, micCalibrationLevel);
               
                break;
            // Shows a cancellation as plain text, and any other error with a prefix and an error
            // log. It cancels the token passed to pending meter reads. Validation mode drops
            // validation results, calibration mode drops calibration results, and all modes fall
            // through to hide the entry fields. An unknown mode returns before the commit.
            case Phase.DisplayError:
                if (errorIsCancellation)
                {
                    instructionsText.text = errorText;
                    errorIsCancellation = false;
                }
                else
                {
                    Debug.LogError("Unexpected Calibration Error: " + errorText);
                    instructionsText.text = "Calibration Error: " + errorText;
                }
                continueButton.interactable = true;
                continueButtonText.text = "Finish";
                cancelButton.interactable = false;
                cancelButtonText.text = "Cancel";
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                switch (calibrationMode)
                {
                    case CalibrationMode.Validation:
                        AudiometricCalibration.DropValidationResults();
                        goto case CalibrationMode.MicCalibration;
                    case CalibrationMode.Calibration:
                        AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.MicCalibration);
                        goto case CalibrationMode.MicCalibration;
                    case CalibrationMode.MicCalibration:
                        slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                        ipInputField.transform.parent.gameObject.SetActive(false);
                        userNameInputField.transform.parent.gameObject.SetActive(false);
                        passwordInputField.transform.parent.gameObject.SetActive(false);
                        calibrationChannelText.transform.parent.gameObject.SetActive(false);
                        micCalibrationInputField.transform.parent.gameObject.SetActive(false);
                        micCalibrationTypeDropdown.transform.parent.gameObject.SetActive(false);
                        break;
                    default:
                        Debug.LogError($"Unexpected CalibrationMode: {calibrationMode}");
                        return;
                }
                break;
            default:
                Debug.LogError($"Unexpected New Calibration Phase: {newPhase}");
                return;
        }
        phase = newPhase;
        newPhase = Phase.MAX;
    }

    /// <summary>
    /// Coroutine that requests microphone permission, then picks the first device whose name does
    /// not contain the excluded substring. There is no yield after newPhase is set, so micFrequency
    /// is final before a later Update starts recording with it.
    /// </summary>
    private IEnumerator PrepareMic()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        bool permitted = Application.HasUserAuthorization(UserAuthorization.Microphone);
        if (!permitted || Microphone.devices.Length == 0)
        {
            if (!permitted)
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone permission");
                errorText = "Unable to monitor ambient noise because of a lack of microphone permission";
            }
            else
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone");
                errorText = "Unable to monitor ambient noise because of a lack of microphone";
            }

            newPhase = Phase.DisplayError;
            yield break;
        }

        microphoneName = Microphone.devices.FirstOrDefault(x => !x.Contains("BRIRIZA_WPOD"));
        Debug.Log($"Using microphone: {microphoneName}");

        newPhase = Phase.MicCalibrationRecording;
        Microphone.GetDeviceCaps(microphoneName, out int minFrequency, out int maxFrequency);
        // Zero for both limits means the device takes any rate.
        micFrequency = minFrequency == 0 && maxFrequency == 0 ? 44100 : maxFrequency;
        Debug.Log($"Microphone frequency range: {minFrequency}Hz - {maxFrequency}Hz. Using {micFrequency}Hz");
        
    }

    private float[] GetRecordingSamples()
    {
        // AudioClip.samples counts frames per channel, so the buffer holds that many values for
        // each channel.
        float[] samples = new float[recordingClip.samples * recordingClip.channels];
        recordingClip.GetData(samples, 0);

        // Keep only the first channel of a stereo recording.
        if (recordingClip.channels == 2)
        {
            float[] interleavedSamples = samples;
            samples = new float[interleavedSamples.Length / 2];
            // Example: 5 s at 44100 Hz in stereo reads 441000 interleaved values and keeps the
            // 220500 values at even indices.
            for (int i = 0; i < samples.Length; ++i)
            {
                samples[i] = interleavedSamples[i * 2];
            }
        }

        // Recording stops and the clip is destroyed after reading, so each call uses up the
        // recording and leaves recordingClip null.
        Microphone.End(null);
        Destroy(recordingClip);
        recordingClip = null;
        return samples;
    }

    /// <summary>
    /// Decomposes the samples into a power spectral density, drops NaN and infinite bins, and
    /// returns the peak for Maximum or the mean otherwise. Example: finite bins 10, 20 and 30 give
    /// 30 for Maximum and 20 for Average.
    /// </summary>
    private double GetBroadbandPower(float[] samples)
    {
        double[] psd = PowerSpectralDensity.Decompose(samples, 12, 50);
        if (micCalibrationType == MicCalibrationType.Maximum)
        {
            return psd.Where(power => double.IsFinite(power)).Max();
        }
        return psd.Where(power => double.IsFinite(power)).Average();

    }

    /// <summary>
    /// For each family it averages |attempted − measured| over every ear reading that is not NaN,
    /// and keeps the single largest error with its ear, frequency and level. Broadband gets only an
    /// average. Example: left errors of 1 and 3 dB and a right error of 2 dB average 2 dB, and the
    /// 3 dB left point is reported as worst. The dialog's OK returns to Ready.
    /// </summary>
    private void HandleValidationResults(ValidationResults validationResults)
    {
        string worstOscillator = "";
        string avgOscillator = "";
        string worstPureTone = "";
        string avgPureTone = "";
        string worstNarrowband = "";
        string avgNarrowband = "";
        string avgBroadband = "";

        double largestError = 0;
        double totalError = 0;
        int count = 0;

        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in validationResults.Oscillator.Points)
        {
            foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint level in point.Levels.Points)
            {
                if (!double.IsNaN(level.LeftLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.LeftLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstOscillator = $"Left {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB HL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
                if (!double.IsNaN(level.RightLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.RightLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstOscillator = $"Right {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB HL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
            }
        }
        avgOscillator = $"{totalError / count:0.##}dB";
        // The totals are reset between families so each average covers only its own points.
        totalError = 0;
        count = 0;
        largestError = 0;

        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in validationResults.PureTone.Points)
        {
            foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint level in point.Levels.Points)
            {
                if (!double.IsNaN(level.LeftLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.LeftLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstPureTone = $"Left {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB HL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
                if (!double.IsNaN(level.RightLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.RightLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstPureTone = $"Right {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB HL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
            }
        }
        avgPureTone = $"{totalError / count:0.##}dB";
        totalError = 0;
        count = 0;
        largestError = 0;

        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in validationResults.Narrowband.Points)
        {
            foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint level in point.Levels.Points)
            {
                if (!double.IsNaN(level.LeftLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.LeftLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstNarrowband = $"Left {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB SPL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
                if (!double.IsNaN(level.RightLevelSPL))
                {
                    double error = Math.Abs(level.AttemptedLevelSPL - level.RightLevelSPL);
                    if (error > largestError)
                    {
                        largestError = error;
                        worstNarrowband = $"Right {point.Frequency} Hz {level.AttemptedLevelSPL:0.##}dB SPL. {largestError:0.##}dB Delta";
                    }
                    totalError += error;
                    count++;
                }
            }
        }
        avgNarrowband = $"{totalError / count:0.##}dB";
        totalError = 0;
        count = 0;
        foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint level in validationResults.Broadband.Points)
        {
            if (!double.IsNaN(level.LeftLevelSPL))
            {
                totalError += Math.Abs(level.AttemptedLevelSPL - level.LeftLevelSPL);
                count++;
            }
            if (!double.IsNaN(level.RightLevelSPL))
            {
                totalError += Math.Abs(level.AttemptedLevelSPL - level.RightLevelSPL);
                count++;
            }
        }
        avgBroadband = $"{totalError / count:0.##}dB";

        ModalDialog.ShowCustomSimpleModal("Validation Complete", $"Average Oscillator Delta: {avgOscillator}\nAverage Puretone Delta: {avgPureTone}\nAverage Narrowband Delta: {avgNarrowband}\nAverage Broadband Delta: {avgBroadband}\nWorst Oscillator: {worstOscillator}\nWorst Puretone: {worstPureTone}\nWorst Narrowband: {worstNarrowband}", "OK", "", "", response => { newPhase = Phase.Ready; });
    }

    private static bool VerifyIPAddress(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
            return false;

        string[] parts = ipAddress.Split('.');
        if (parts.Length != 4)
            return false;

        foreach (string part in parts)
        {
            if (!int.TryParse(part, out int value))
                return false;

            if (value < 0 || value > 255)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Runs on each entry to Ready. The summaries are refreshed after the dropdowns are rebuilt, so
    /// they reflect the selected profiles.
    /// </summary>
    private void InitializeCalibrationSummaryUI()
    {
        UpdateCalibrationError();
        InitializeCalibrationFileDropdown();
        UpdateCalibrationSummaries();
        ShowCalibrationSummaryControls(true);
    }

    private void UpdateCalibrationError()
    {
        calibrationErrorInputField.text = AudiometricCalibration.GetCalibrationErrorThreshold().ToString("0.##");
        UpdateCalibrationSummaries();
    }

    private void ShowCalibrationSummaryControls(bool show)
    {
        calibrationErrorInputField.transform.parent.gameObject.SetActive(show);
        calibrationFileDropdown.transform.parent.gameObject.SetActive(show);
        calibrationCompareFileDropdown.transform.parent.gameObject.SetActive(show);
        calibrationErrorText.transform.parent.gameObject.SetActive(show);
        comparisonErrorText.transform.parent.gameObject.SetActive(show);
        validationErrorText.transform.parent.gameObject.SetActive(show);
    }
    
    /// <summary>
    /// Rounds to two decimals after a 0.0001 nudge, so midpoints round up rather than to even and
    /// small binary shortfalls are absorbed. For example, 0.125 scales to 12.5001 and rounds to
    /// 0.13, and 1.005, stored as 100.49999… after scaling, becomes 1.01. Empty or non-numeric text
    /// leaves the threshold unchanged, but the field is still rewritten from the stored value.
    /// </summary>
    private void CalibrationErrorChanged(string text)
    {
        if (text != null && text.Length > 0 && double.TryParse(text, out double error))
        {
            error = (Math.Round(error * 100.0 + .0001)) / 100.0;
            AudiometricCalibration.SetCalibrationErrorThreshold(error);
        }
        UpdateCalibrationError();
    }

    /// <summary>
    /// Lists complete profiles in the calibration dropdown and every profile in the compare
    /// dropdown, both in historic order. The compare selection keeps the earlier chosen date if it
    /// is still present; otherwise it takes the profile right after the selected one. For example,
    /// selected historic index 2 of 5 gives compare index 3, and the last one wraps to 0. With no
    /// profiles both dropdowns stay empty.
    /// </summary>
    private void InitializeCalibrationFileDropdown()
    {
        calibrationFileDropdown.ClearOptions();
        calibrationCompareFileDropdown.ClearOptions();
        calibrationIndexToHistoricIndexMap.Clear();
        
        int historicCalibrationCount = AudiometricCalibration.NumHistoricCalibrationProfiles();
        if (historicCalibrationCount == 0)
        {
            return;
        }
        
        int newCalibrationIndex = -1;
        int compareIndex = -1;
        for (int i = 0; i < historicCalibrationCount; ++i)
        {
            DateTime date = AudiometricCalibration.GetHistoricCalibrationDate(i);
            if (AudiometricCalibration.IsHistoricCalibrationComplete(i))
            {
                // The key is the next dropdown position, taken before the option is added.
                calibrationIndexToHistoricIndexMap[calibrationFileDropdown.options.Count] = i;
                calibrationFileDropdown.options.Add(new Dropdown.OptionData($"{date}"));
            }
            calibrationCompareFileDropdown.options.Add(new Dropdown.OptionData($"{date}"));
            if (AudiometricCalibration.IsSelectedHistoricCalibrationProfile(i))
            {
                // When the selected profile is complete, this is its position in the calibration
                // dropdown.
                newCalibrationIndex = calibrationFileDropdown.options.Count - 1;
            }
            if (date == compareCalibrationDate)
            {
                compareIndex = i;
            }
        }

        if (newCalibrationIndex >= 0 && newCalibrationIndex < calibrationFileDropdown.options.Count)
        {
            // Assigning value raises onValueChanged when it differs from the current value, so
            // CalibrationFileChanged and CalibrationCompareFileChanged can run during this
            // rebuild.
            calibrationFileDropdown.value = newCalibrationIndex;
        }
        else
        {
            calibrationFileDropdown.value = 0;
        }
        calibrationFileDropdown.RefreshShownValue();

        if (compareIndex >= 0 && compareIndex < calibrationCompareFileDropdown.options.Count)
        {
            calibrationCompareFileDropdown.value = compareIndex;
        }
        else if (newCalibrationIndex >= 0 && newCalibrationIndex < calibrationFileDropdown.options.Count)
        {
            int historicIndex = calibrationIndexToHistoricIndexMap[newCalibrationIndex];
            if (historicIndex + 1 < calibrationCompareFileDropdown.options.Count)
            {
                calibrationCompareFileDropdown.value = historicIndex + 1;
            }
            else
            {
                calibrationCompareFileDropdown.value = 0;
            }
        }
        else
        {
            calibrationCompareFileDropdown.value = 0;
        }

        calibrationCompareFileDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Turns the dropdown position into a historic index before selecting that profile as the
    /// custom calibration, then refreshes all the summaries.
    /// </summary>
    private void CalibrationFileChanged(int newIndex)
    {
        // convert to historic index
        AudiometricCalibration.SetCustomCalibration(calibrationIndexToHistoricIndexMap[newIndex]);
        UpdateCalibrationSummaries();
    }
    
    private void CalibrationCompareFileChanged(int newIndex)
    {
        // The date is kept so InitializeCalibrationFileDropdown can restore this choice after a
        // rebuild.
        compareCalibrationDate = AudiometricCalibration.GetHistoricCalibrationDate(newIndex);
        UpdateHistoricCompareCalibrationSummary();
    }

    private void UpdateCalibrationSummaries()
    {
        UpdateCurrentCalibrationSummary();
        UpdateHistoricCompareCalibrationSummary();
        UpdateValidationSummary();
    }

    private void UpdateCurrentCalibrationSummary()
    {
        // Shows n/a when no custom calibration is selected.
        calibrationErrorText.text = "n/a";
        CalibrationProfile calibration = AudiometricCalibration.GetCustomCalibration();
        if (calibration == null)
        {
            return;
        }
        ViewPodSingleCalibration viewPodSingleCalibration = new ViewPodSingleCalibration(calibration);
        calibrationErrorText.text = GetErrorString(viewPodSingleCalibration);
    }
    
    private void UpdateHistoricCompareCalibrationSummary()
    {
        // Shows n/a when the compare list is empty or either profile is missing.
        comparisonErrorText.text = "n/a";
        if (calibrationCompareFileDropdown.options.Count == 0)
        {
            return;
        }
        CalibrationProfile calibrationA = AudiometricCalibration.GetCustomCalibration();
        CalibrationProfile calibrationB = AudiometricCalibration.GetHistoricCalibrationProfile(calibrationCompareFileDropdown.value);
        if (calibrationA == null || calibrationB == null)
        {
            return;
        }
        ViewPodCompareCalibration viewPodCompareCalibration = new ViewPodCompareCalibration(calibrationA, calibrationB);
        comparisonErrorText.text = GetErrorString(viewPodCompareCalibration);
    }

    private void UpdateValidationSummary()
    {
        validationErrorText.text = "n/a";
        ValidationResults validationResults = AudiometricCalibration.GetValidationResults();
        if (validationResults == null)
        {
            return;
        }

        ViewPodValidation viewPodValidation = new ViewPodValidation(validationResults);
        validationErrorText.text = GetErrorString(viewPodValidation);
    }

    /// <summary>
    /// Lists every frequency whose largest error reaches the threshold (&gt;=, so an error equal to
    /// it fails), in the order pure tone, narrowband, oscillator, broadband. Example: with a
    /// threshold of 2 dB, PT 1000 Hz at 2.5 dB and broadband at 2 dB give 'PT 1000Hz, Broadband'.
    /// When nothing fails the result is 'None'. Broadband is queried once, with frequency 0.
    /// </summary>
    private static string GetErrorString(IViewPodCalibration viewPodCalibration)
    {
        double calibrationErrorThreshold = AudiometricCalibration.GetCalibrationErrorThreshold();
        List<string> failedFrequencies = new List<string>();
        foreach (double frequency in viewPodCalibration.GetFrequencies(FrequencySource.PureTone))
        {
            if (viewPodCalibration.GetLargestError(FrequencySource.PureTone, frequency) >= calibrationErrorThreshold)
            {
                failedFrequencies.Add($"PT {frequency}Hz");
            }
        }
        foreach (double frequency in viewPodCalibration.GetFrequencies(FrequencySource.NarrowBand))
        {
            if (viewPodCalibration.GetLargestError(FrequencySource.NarrowBand, frequency) >= calibrationErrorThreshold)
            {
                failedFrequencies.Add($"NB {frequency}Hz");
            }
        }
        foreach (double frequency in viewPodCalibration.GetFrequencies(FrequencySource.Oscillator))
        {
            if (viewPodCalibration.GetLargestError(FrequencySource.Oscillator, frequency) >= calibrationErrorThreshold)
            {
                failedFrequencies.Add($"Osc {frequency}Hz");
            }
        }
        if (viewPodCalibration.GetLargestError(FrequencySource.BroadBand, 0) >= calibrationErrorThreshold)
        {
            failedFrequencies.Add("Broadband");
        }
        return failedFrequencies.Count <= 0 ? "None" : string.Join(", ", failedFrequencies);
    }
}
