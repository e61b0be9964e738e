/*
 * Runs a microphone noise check in one of two modes: a main mode where the user picks and orders
 * rooms and each is recorded until one passes, and a followup mode with a single recording. A Show
 * method stores its stage info and starts a coroutine that gets microphone permission and picks a
 * device. Update then polls the stage field to build the room list or the followup prompt, and
 * turns each finished recording into a calibrated PSD, band powers and a score.
 * ContinueButtonPressed moves between stages, and EndBattery writes a PSD log and a summary before
 * advancing the battery. Whether ambientNoiseStageInfo is null decides the mode everywhere.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.Audio.Filters;
using BGC.Audio.Visualization;
using BGC.Mathematics;
using BGC.Parameters;
using BGC.UI.Dialogs;
using BGC.UI.Elements;
using BGC.UI.Panels;
using BGC.Utility;
using BGC.Scripting;
using Stimuli;
using LightJson;
using LightJson.Serialization;

public class AmbientNoiseMonitorPanelUI : ModePanel
{
    [Header("UI Elements")]
    [SerializeField]
    TextMeshProUGUI infoText = null;
    [SerializeField]
    TextMeshProUGUI roomChoiceInfoText = null;
    [SerializeField]
    Button continueButton = null;
    [SerializeField]
    GameObject infoTextPanel = null;
    [SerializeField]
    GameObject roomChoicePanel = null;
    [SerializeField]
    RectTransform roomChoiceContent = null;
    [SerializeField]
    GameObject roomChoiceEntryPrefab = null;

    #region Private Attributes

    AmbientNoiseStageInfo ambientNoiseStageInfo = null;
    AmbientNoiseFollowupStageInfo ambientNoiseFollowupStageInfo = null;
    AudioClip recordingClip = null;

    GlobalRuntimeContext runtimeContext;

    /// <summary>
    /// Starts at positive infinity so the elapsed-time checks in Update stay false until
    /// BeginRecording sets a real deadline.
    /// </summary>
    float progressTime = float.PositiveInfinity;
    /// <summary>
    /// Epoch time taken when a Show method runs, and passed to the battery log as the start of the
    /// task.
    /// </summary>
    double taskStartTime;

    #region Hardcoded experiment values

    /// <summary>
    /// Room names in the order the user numbered them, indexed by currentRoomIndex and
    /// bestRoomIndex.
    /// </summary>
    List<string> chosenRoomNames = null;
    /// <summary>
    /// Holds one result per room that was left; a retried result is removed, so roomInfos[i] always
    /// matches chosenRoomNames[i].
    /// </summary>
    List<RoomInfo> roomInfos = null;
    /// <summary>
    /// Recordings taken so far in the current room, compared against MeasurementsPerRoom.
    /// </summary>
    int currentRoomNumMeasurements = 0;
    
    #endregion


    #region Game State

    /// <summary>
    /// In ContinueButtonPressed, every stage without its own case falls to the default and ends the
    /// battery stage, including ShowingFinalMessage.
    /// </summary>
    enum Stage
    {
        Initial,
        IntitializingMicrophone,
        MicrophoneReady,
        ChoosingRooms,

        MovingToRoom,
        RecordingRoom,
        GoToBestRoom,
        ShowingFinalMessage,

        ContinueToNextStage,

        FollowupRecordingMessage,
        FollowupRecording,
        MicrophoneError,
        WaitingForErrorResponse
    };

    Stage stage = Stage.Initial;


    int currentRoomIndex = -1;
    /// <summary>
    /// Index of the lowest score in roomInfos; while it is -1, LogSelectedRoomPSD skips the PSD
    /// log.
    /// </summary>
    int bestRoomIndex = -1;

    #endregion

    #region Microphone

    string microphone = null;
    /// <summary>
    /// Only a default, replaced in InitializeMicrophone with a rate taken from the device caps.
    /// </summary>
    int microphoneFreq = 44100;

    #endregion

    /// <summary>
    /// Counts every noisy recording, including retries later removed from roomInfos; reset by both
    /// Show methods.
    /// </summary>
    int warningCount = 0;
    /// <summary>
    /// Filename of the PSD log, or null when it was skipped; LogSummary reads it, so
    /// LogSelectedRoomPSD must run first.
    /// </summary>
    string psdLogName = null;

    List<GameObject> frequencyInfoList = new List<GameObject>();
    List<AmbientNoiseMonitorRoomEntry> roomEntries = new List<AmbientNoiseMonitorRoomEntry>();

    #region Followup task stuff

    RoomInfo followupRoomInfo = null;

    #endregion

    #region Private Classes

    /// <summary>
    /// Result of one recording; score is the mean of the positive band scores, and the lowest score
    /// is the best room.
    /// </summary>
    class RoomInfo
    {
        public string name;

        public double[] psd;

        public bool hasWarning;
        public double score;

        public double samplingRate;
        public double timestamp;

        public List<BandInfo> bandInfoList;
        public List<WarningInfo> warningInfoList;
    }

    struct BandInfo
    {
        public double minFrequency;
        public double maxFrequency;
        public double power;
    }

    /// <summary>
    /// Snapshot of all band powers at the moment a recording raised a warning.
    /// </summary>
    struct WarningInfo
    {
        public double timestamp;
        public List<BandInfo> bandInfoList;
    }
    #endregion

    #endregion

    #region Unity Event Functions

    /// <summary>
    /// Both panels and the button stay hidden until a Show method and the microphone coroutine pick
    /// a mode.
    /// </summary>
    void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
        continueButton.gameObject.SetActive(false);

        infoTextPanel.SetActive(false);
        roomChoicePanel.SetActive(false);
    }

    void Update()
    {
        switch (stage)
        {
            // Reached when InitializeMicrophone succeeds; main mode builds the room list, followup
            // mode shows its prompt and button.
            case Stage.MicrophoneReady:
                if (ambientNoiseStageInfo != null)
                {
                    infoTextPanel.SetActive(false);
                    roomChoicePanel.SetActive(true);
                    continueButton.gameObject.SetActive(false);
                    roomChoiceInfoText.text = ambientNoiseStageInfo.RoomChoicesMessage;

                    // Clears any earlier choice so the room selection starts fresh.
                    chosenRoomNames = null;
                    roomInfos = null;

                    CreateRoomEntries();

                    stage = Stage.ChoosingRooms;
                }
                else
                {
                    infoTextPanel.SetActive(true);
                    roomChoicePanel.SetActive(false);
                    continueButton.gameObject.SetActive(true);
                    infoText.text = ambientNoiseFollowupStageInfo.PreRecordingMessage;

                    stage = Stage.FollowupRecordingMessage;
                }
                break;

            case Stage.RecordingRoom:
                // Waits until the whole recording duration set in BeginRecording has passed.
                if (Time.time >= progressTime)
                {
                    // ProcessRecording reads the clip before StopRecording destroys it, so this
                    // order must stay.
                    ProcessRecording();
                    StopRecording();

                    currentRoomNumMeasurements++;

                    continueButton.gameObject.SetActive(true);

                    // ProcessRecording has just appended this room's result, so the last element
                    // is the current room.
                    double bestRoomScore = roomInfos.Min(ri => ri.score);
                    // Ties go to the earliest room: scores [3.2, 1.5, 1.5] give a best score of
                    // 1.5 and index 1.
                    bestRoomIndex = roomInfos.FindIndex(ri => ri.score == bestRoomScore);

                    RoomInfo roomInfo = roomInfos[roomInfos.Count - 1];

                    // A clean room ends the stage at once.
                    if (!roomInfo.hasWarning)
                    {
                        infoText.text = ambientNoiseStageInfo.NoisePassedMessage;
                        stage = Stage.ShowingFinalMessage;
                    }
                    else if (currentRoomNumMeasurements < ambientNoiseStageInfo.MeasurementsPerRoom)
                    {
                        // Noisy, but this room still has attempts left, so the user is asked to
                        // record it again.
                        infoText.text = ambientNoiseStageInfo.NoiseRetryMessage
                            .Replace("[number]", (currentRoomIndex + 1).ToString())
                            .Replace("[name]", chosenRoomNames[currentRoomIndex]);
                        
                        // Dropping the retried result keeps roomInfos aligned with
                        // chosenRoomNames, which bestRoomIndex indexes.
                        roomInfos.RemoveAt(roomInfos.Count - 1);

                        stage = Stage.MovingToRoom;
                    }
                    else if (currentRoomIndex + 1 < ambientNoiseStageInfo.NumberOfRooms)
                    {
                        // All attempts here failed, so the last result stays as this room's entry;
                        // with MeasurementsPerRoom 2, a second noisy recording leaves the count at
                        // 2, and the user moves on.
                        infoText.text = ambientNoiseStageInfo.NoiseFailedMessage
                            .Replace("[number]", (currentRoomIndex + 1).ToString())
                            .Replace("[name]", chosenRoomNames[currentRoomIndex])
                            .Replace("[number_next]", (currentRoomIndex + 2).ToString())
                            .Replace("[name_next]", chosenRoomNames[currentRoomIndex + 1]);

                        currentRoomIndex++;
                        currentRoomNumMeasurements = 0;

                        stage = Stage.MovingToRoom;
                    }
                    else if (bestRoomIndex != currentRoomIndex)
                    {
                        // Every room failed, and the best one was an earlier room, so the user is
                        // sent back there.
                        infoText.text = ambientNoiseStageInfo.NoiseAllFailedMessageMove
                            .Replace("[number]", (bestRoomIndex + 1).ToString())
                            .Replace("[name]", chosenRoomNames[bestRoomIndex]);
                        
                        stage = Stage.ShowingFinalMessage;
                    }
                    else
                    {
                        // Every room failed, but the current room scored best, so the user stays.
                        infoText.text = ambientNoiseStageInfo.NoiseAllFailedMessageStay;
                        
                        stage = Stage.ShowingFinalMessage;
                    }
                }
                break;
            // A followup takes one recording and ends the stage without waiting for the button.
            case Stage.FollowupRecording:
                if (Time.time >= progressTime)
                {
                    ProcessRecording();
                    EndBattery();
                }
                break;
            case Stage.MicrophoneError:
            {
                // The stage changes right after, so the dialog opens only once; pressing OK aborts
                // the battery.
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Ok,
                    "Microphone Error",
                    "This battery stage cannot be performed because no microphone has been dectected!",
                    _ =>
                    {
                        BatteryManager.AbortBattery();
                    });

                stage = Stage.WaitingForErrorResponse;
                break;
            }
        }
    }

    #endregion

    #region Control Functions

    public void ContinueButtonPressed()
    {
        switch (stage)
        {
            case Stage.ChoosingRooms:
                // Rooms are visited in the numbered order the user clicked.
                chosenRoomNames = roomEntries.Where(re => re.Selected).OrderBy(re => int.Parse(re.ChoiceText)).Select(re => re.RoomNameText).ToList();
                // Filled by ProcessRecording, one entry per room left.
                roomInfos = new List<RoomInfo>();

                currentRoomIndex = 0;
                currentRoomNumMeasurements = 0;
                // Shows the prompt and button for the first chosen room.
                MoveToRoom();

                stage = Stage.MovingToRoom;
                break;
            case Stage.MovingToRoom:
                BeginRecording();
                // In main mode BeginRecording shows the button, and hiding it after the call keeps
                // it hidden while recording.
                continueButton.gameObject.SetActive(false);

                stage = Stage.RecordingRoom;
                break;
            case Stage.FollowupRecordingMessage:
                BeginRecording();
                continueButton.gameObject.SetActive(false);

                stage = Stage.FollowupRecording;
                break;
            default:
                EndBattery();
                break;
        }
    }

    /// <summary>
    /// The PSD log is written before the summary because the summary includes psdLogName; the stage
    /// is set before the battery advances.
    /// </summary>
    void EndBattery()
    {
        StopRecording();
        LogSelectedRoomPSD();
        LogSummary();

        stage = Stage.ContinueToNextStage;

        BatteryManager.AdvanceBatteryStage();
    }
    #endregion

    #region UI Functions

    /// <summary>
    /// Placeholders are one-based, so index 0 fills [number] with 1.
    /// </summary>
    void MoveToRoom()
    {
        infoTextPanel.SetActive(true);
        roomChoicePanel.SetActive(false);
        infoText.text = ambientNoiseStageInfo.PreRecordingMessage
            .Replace("[number]", (currentRoomIndex + 1).ToString())
            .Replace("[name]", chosenRoomNames[currentRoomIndex]);

        continueButton.gameObject.SetActive(true);
    }

    #endregion

    #region Audio functions

    void BeginRecording()
    {
        // Releases any clip still open before a new one starts.
        StopRecording();

        // Rounds up to whole seconds for Microphone.Start, so a duration of 2.5 records 3 seconds.
        int duration = (int)Math.Ceiling(ambientNoiseStageInfo != null ? ambientNoiseStageInfo.Duration : ambientNoiseFollowupStageInfo.Duration);

        // A looping clip exactly as long as the recording, at the rate chosen in
        // InitializeMicrophone.
        recordingClip = Microphone.Start(microphone, true, duration, microphoneFreq);

        progressTime = Time.time + duration;

        if (ambientNoiseStageInfo != null)
        {
            infoText.text = ambientNoiseStageInfo.RecordingMessage
                .Replace("[number]", (currentRoomIndex + 1).ToString())
                .Replace("[name]", chosenRoomNames[currentRoomIndex]);

            continueButton.gameObject.SetActive(true);
        }
        else
        {
            infoText.text = ambientNoiseFollowupStageInfo.RecordingMessage;
        }
    }

    /// <summary>
    /// Does nothing when no clip is open, so it can run before every start, in EndBattery and in
    /// FocusLost.
    /// </summary>
    void StopRecording()
    {
        if (recordingClip != null)
        {
            Microphone.End(microphone);

            Destroy(recordingClip);

            recordingClip = null;
        }
    }

    #endregion

    #region Room choices
    /// <summary>
    /// Unsubscribes and destroys the previous entries, then builds one entry per room choice; "_"
    /// marks an entry with no number.
    /// </summary>
    void CreateRoomEntries()
    {
        foreach (AmbientNoiseMonitorRoomEntry roomEntry in roomEntries)
        {
            roomEntry.OnSelected -= RoomEntrySelected;
            Destroy(roomEntry.gameObject);
        }
        roomEntries.Clear();

        foreach (string roomChoice in ambientNoiseStageInfo.GetRoomChoicesList())
        {
            GameObject roomEntryObject = Instantiate(roomChoiceEntryPrefab, roomChoiceContent, false);

            AmbientNoiseMonitorRoomEntry roomEntry = roomEntryObject.GetComponent<AmbientNoiseMonitorRoomEntry>();
            roomEntry.ChoiceText = "_";
            roomEntry.RoomNameText = roomChoice;
            roomEntry.OnSelected += RoomEntrySelected;

            roomEntries.Add(roomEntry);
        }
    }

    /// <summary>
    /// Keeps the numbers 1..n in click order across selecting and deselecting.
    /// </summary>
    void RoomEntrySelected(AmbientNoiseMonitorRoomEntry roomEntry, bool selected)
    {
        if(selected)
        {
            // Counts the entry just toggled, so the third selected entry gets "3".
            int selCount = roomEntries.Count(re => re.Selected);
            roomEntry.ChoiceText = selCount.ToString();

            foreach(AmbientNoiseMonitorRoomEntry r in roomEntries.Where(re => !re.Selected))
            {
                // Once NumberOfRooms entries are chosen, the rest can no longer be clicked.
                r.SetEnabled(r.Selected || selCount < ambientNoiseStageInfo.NumberOfRooms);
            }
        }
        else
        {
            // Entries numbered above the removed one move down: with 1, 2, 3 chosen, removing 2
            // turns 3 into 2.
            int ind = int.Parse(roomEntry.ChoiceText);
            roomEntry.ChoiceText = "_";

            foreach(AmbientNoiseMonitorRoomEntry r in roomEntries.Where(re => re.Selected).OrderBy(re => int.Parse(re.ChoiceText)))
            {
                if(int.Parse(r.ChoiceText) > ind)
                {
                    r.ChoiceText = (int.Parse(r.ChoiceText) - 1).ToString();
                }
            }

            foreach (AmbientNoiseMonitorRoomEntry r in roomEntries)
            {
                r.SetEnabled(true);
            }
        }

        // Continue is offered only when exactly NumberOfRooms rooms are chosen.
        continueButton.gameObject.SetActive(roomEntries.Count(re => re.Selected) == ambientNoiseStageInfo.NumberOfRooms );
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Parameters are initialized before the microphone coroutine, so the durations and messages
    /// are ready when Update uses them.
    /// </summary>
    public void ShowAmbientNoiseMonitoring(AmbientNoiseStageInfo ambientNoiseStageInfo, GlobalRuntimeContext runtimeContext)
    {
        this.ambientNoiseStageInfo = ambientNoiseStageInfo;
        this.runtimeContext = runtimeContext;
        taskStartTime = Epoch.Time;

        ambientNoiseStageInfo.InitializeParameters(runtimeContext);

        infoText.text = "";

        warningCount = 0;

        StartCoroutine(InitializeMicrophone());
    }

    /// <summary>
    /// Also clears any earlier followup result, so the PSD log is skipped unless a new recording
    /// finishes.
    /// </summary>
    public void ShowAmbientNoiseMonitoring(AmbientNoiseFollowupStageInfo ambientNoiseFollowupStageInfo, GlobalRuntimeContext runtimeContext)
    {
        this.ambientNoiseFollowupStageInfo = ambientNoiseFollowupStageInfo;
        this.runtimeContext = runtimeContext;
        taskStartTime = Epoch.Time;

        ambientNoiseFollowupStageInfo.InitializeParameters(runtimeContext);

        infoText.text = ambientNoiseFollowupStageInfo.PreRecordingMessage;

        warningCount = 0;
        followupRoomInfo = null;

        StartCoroutine(InitializeMicrophone());
    }

    #endregion

    private IEnumerator InitializeMicrophone()
    {
        stage = Stage.IntitializingMicrophone;

        // Waits for the permission prompt before checking whether access was granted.
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        bool gotMicAccess = Application.HasUserAuthorization(UserAuthorization.Microphone);
        // A missing permission or no devices leads to MicrophoneError, which Update reports.
        if (!gotMicAccess || Microphone.devices.Length == 0)
        {
            if (!gotMicAccess)
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone permission");
            }
            else if (Microphone.devices.Length == 0)
            {
                Debug.LogError("Unable to monitor ambient noise because of a lack of microphone");
            }
            stage = Stage.MicrophoneError;
            yield break;
        }

        // Takes the first device whose name does not contain the filter text; FirstOrDefault gives
        // null if every device name contains it.
        microphone = Microphone.devices.FirstOrDefault(x => !x.Contains("BRIRIZA_WPOD"));

        Debug.Log($"Using microphone: {microphone}");

        int minFreq, maxFreq;
        Microphone.GetDeviceCaps(microphone, out minFreq, out maxFreq);
        // Records at the highest rate the device reports; zero for both limits means any rate.
        microphoneFreq = minFreq == 0 && maxFreq == 0 ? 44100 : maxFreq;
        Debug.Log($"Microphone frequency range: {minFreq}Hz - {maxFreq}Hz. Using {microphoneFreq}Hz");

        stage = Stage.MicrophoneReady;
    }

    /// <summary>
    /// Returns without adding a result when no clip is open or it holds no samples.
    /// </summary>
    private void ProcessRecording()
    {
        if (recordingClip == null)
        {
            return;
        }

        int sampleFreq = recordingClip.frequency;

        int samples = recordingClip.samples;

        if (samples == 0)
        {
            return;
        }

        // The buffer holds all channels of each frame side by side.
        float[] recordedSamples = new float[samples * recordingClip.channels];

        recordingClip.GetData(recordedSamples, 0);

        // Keeps only even-index samples, the first channel, so a stereo buffer of 2N samples
        // becomes N.
        if (recordingClip.channels == 2)
        {
            float[] recordedSamplesFull = recordedSamples;

            recordedSamples = new float[recordedSamples.Length / 2];

            for (int i = 0; i < recordedSamples.Length; ++i)
            {
                recordedSamples[i] = recordedSamplesFull[i * 2];
            }
        }
        
        double[] psd = PowerSpectralDensity.Decompose(recordedSamples, 12, 50);

        // Calibration is applied to psd before the bands read it.
        AudiometricCalibration.CorrectPSD(psd);

        List<BaseMonitorBand> monitorBands;
        if (ambientNoiseStageInfo != null)
        {
            // Script outputs are filled before MonitorBands is read.
            ambientNoiseStageInfo.PopulateScriptContextOutputs(runtimeContext);
            monitorBands = ambientNoiseStageInfo.MonitorBands;
        }
        else
        {
            ambientNoiseFollowupStageInfo.PopulateScriptContextOutputs(runtimeContext);
            monitorBands = ambientNoiseFollowupStageInfo.MonitorBands;
        }

        // Each result is named "Followup" in both modes, and its timestamp is taken when it is
        // processed.
        RoomInfo roomInfo = new RoomInfo
        {
            name = "Followup",
            psd = psd,
            samplingRate = sampleFreq,
            timestamp = Epoch.Time,
        };
        roomInfo.hasWarning = HasWarning(psd, sampleFreq, monitorBands, out roomInfo.bandInfoList, out roomInfo.warningInfoList, out roomInfo.score);
        if (roomInfo.hasWarning)
        {
            warningCount++;
        }

        // Main mode keeps a list of results; followup mode keeps only the latest one.
        if (ambientNoiseStageInfo != null)
        {
            roomInfos.Add(roomInfo);
        }
        else
        {
            followupRoomInfo = roomInfo;
        }
    }

    /// <summary>
    /// Reads each band's power, writes it back to the band, raises a warning if any band warns, and
    /// averages only positive scores: band scores 2, 0 and 4 give (2+4)/2 = 3, and a score stays 0
    /// when no band is positive.
    /// </summary>
    private static bool HasWarning(double[] psd, double samplingRate,
        List<BaseMonitorBand> monitorBands, out List<BandInfo> bandInfoList, out List<WarningInfo> warningInfoList, out double score)
    {
        bandInfoList = new List<BandInfo>();
        warningInfoList = new List<WarningInfo>();
        score = 0.0;

        double scoreWeights = 0.0;
        bool warning = false;

        foreach (BaseMonitorBand warningBand in monitorBands)
        {
            double power = warningBand.GetPower(psd, samplingRate);

            warningBand.SetPowerOutput(power);
            
            if (warningBand.WarningBehavior.IsWarning(power))
            {
                warning = true;
            }

            if (warningBand.WarningBehavior.GetScore(power) > 0.0)
            {
                score += warningBand.WarningBehavior.GetScore(power);
                scoreWeights++;
            }

            // Band edges are cut to whole hertz before logging.
            BandInfo bandInfo = new BandInfo
            {
                minFrequency = (int)warningBand.FrequencyMin,
                maxFrequency = (int)warningBand.FrequencyMax,

                power = power,
            };

            bandInfoList.Add(bandInfo);
        }

        if(scoreWeights > 0)
        {
            score /= scoreWeights;
        }

        // At most one warning per recording, holding a copy of the band list.
        if (warning)
        {
            WarningInfo warningInfo = new WarningInfo
            {
                timestamp = Epoch.Time,

                bandInfoList = new List<BandInfo>(bandInfoList)
            };

            warningInfoList.Add(warningInfo);
        }

        return warning;
    }
    #region Logging
    /// <summary>
    /// Main mode logs the best room's result, and followup mode logs its single result.
    /// </summary>
    private void LogSummary()
    {
        RoomInfo roomInfo = ambientNoiseStageInfo != null ? roomInfos[bestRoomIndex] : followupRoomInfo;
        JsonObject lData = new JsonObject
        {
            { "SamplingRate", roomInfo.samplingRate },
            { "WarningCount", warningCount },
            { "WarningInfo", SerializeWarningInfoList(roomInfo.warningInfoList) },
            { "PSDTime", roomInfo.timestamp },
            { "BandInfo", SerializeBandInfoList(roomInfo.bandInfoList) },
        };

        if (psdLogName != null)
        {
            lData.Add("PSDLogName", psdLogName);
        }

        lData.Add("Parameters", ambientNoiseStageInfo != null ? ambientNoiseStageInfo.Serialize() : ambientNoiseFollowupStageInfo.Serialize());

        string name = ambientNoiseStageInfo != null ? "AmbientNoiseMonitoring" : "AmbientNoiseFollowup";

        LogManager.GetBatteryLog().LogJsonObject(name, taskStartTime, lData);
    }

    /// <summary>
    /// Skips the log and clears psdLogName when there is no best room or no followup result.
    /// </summary>
    private void LogSelectedRoomPSD()
    {
        if ((ambientNoiseStageInfo != null && (bestRoomIndex < 0 || bestRoomIndex >= roomInfos.Count)) || (ambientNoiseFollowupStageInfo != null && followupRoomInfo == null))
        {
            psdLogName = null;
            return;
        }

        RoomInfo roomInfo = ambientNoiseStageInfo != null ? roomInfos[bestRoomIndex] : followupRoomInfo;

        var log = LogManager.CreateGeneralLog("PowerSpectalDensity", ambientNoiseStageInfo != null ? ambientNoiseStageInfo.Serialize() : ambientNoiseFollowupStageInfo.Serialize(), runtimeContext.Serialize(), null);

        JsonArray frequencyArray = new JsonArray();
        double startFreq = 0.0;
        // Each bin runs from the end of the previous bin to the frequency of the next index, for a
        // transform of twice the PSD length, and its midpoint is logged.
        for (int i = 0; i < roomInfo.psd.Length; ++i)
        {
            double endFreq = FrequencyDomain.GetComplexSampleFrequency(2 * roomInfo.psd.Length, (i + 1), roomInfo.samplingRate);
            double midpoint = (endFreq + startFreq) / 2.0;

            frequencyArray.Add(new JsonValue(midpoint));

            startFreq = endFreq;
        }

        JsonArray psdArray = new JsonArray(roomInfo.psd.Select(v => new JsonValue(v)));

        JsonObject psdData = new JsonObject
        {
            { "Event", "PowerSpectralDensity" },

            { "Time", Epoch.Time },

            { "SamplingRate", roomInfo.samplingRate },
            { "Frequency", frequencyArray },
            { "Power", psdArray },
        };

        log.LogJsonObject(psdData);

        // Stored so LogSummary can refer to this log.
        psdLogName = log.JsonFilename;
    }

    private JsonValue SerializeBandInfo(BandInfo bandInfo)
    {
        JsonObject jsonObject = new JsonObject
        {
            { "MinFrequency", bandInfo.minFrequency },
            { "MaxFrequency", bandInfo.maxFrequency },
            { "Power",        bandInfo.power },
        };

        return jsonObject;
    }

    /// <summary>
    /// One JSON object per band, in band order.
    /// </summary>
    private JsonValue SerializeBandInfoList(List<BandInfo> bandInfoList)
    {
        return new JsonArray(bandInfoList.Select(SerializeBandInfo));
    }

    private JsonValue SerializeWarningInfo(WarningInfo warningInfo)
    {
        JsonObject jsonObject = new JsonObject
        {
            { "Timestamp", warningInfo.timestamp },
            { "BandInfo", SerializeBandInfoList(warningInfo.bandInfoList) }
        };

        return jsonObject;
    }

    private JsonValue SerializeWarningInfoList(List<WarningInfo> warningInfoList)
    {
        return new JsonArray(warningInfoList.Select(SerializeWarningInfo));
    }
    #endregion

    #region ModePanel Implementation

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Releases the microphone when the panel loses focus.
    /// </summary>
    public override void FocusLost()
    {
        StopRecording();
    }

    #endregion
}
