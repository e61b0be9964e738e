/*
 * A Unity panel that lets an operator play test stimuli at a chosen level, frequency and channel,
 * and manage which calibration profile is in effect. When a calibration profile exists,
 * FocusAcquired tries to connect to a Pod. On success the calibration controls are hidden and an
 * extra "Oscillator" stimulus type exposes the Pod's oscillator settings; otherwise the panel
 * shows the calibration source and recommended limits. Play and stop both go through
 * ApplyAdjustmentsAndPlay, which builds either an oscillator presentation or a stream from the
 * shared VerificationStimulus. Oscillator edits are only queued by the change handlers as a value
 * plus an apply time, and Update calls ApplyOscillatorAdjustment every frame to send the due
 * values to the Pod while it is muted.
 */
using Stimuli.CustomCalibration;

using UnityEngine;
using UnityEngine.UI;

using System.Threading.Tasks;
using System.Collections.Generic;

using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.UI.Dialogs;
using Stimuli.Pod;

/// <summary>
/// Relies on FocusAcquired and FocusLost being called in pairs. FocusAcquired adds PlaybackEnded to
/// the player's notifier and turns on IgnorePodLatency, and FocusLost undoes both, so two acquires
/// in a row would register the handler twice.
/// </summary>
public class SoundVerificationPanel : SubFrame
{
    [Header("Engine References")]
    [SerializeField]
    private Stimuli.Pod.PodAwareClipPlayer clipPlayer = null;

    [Header("Sound Verification Panel UI")]
    [SerializeField]
    private Slider levelSlider = null;
    [SerializeField]
    private Dropdown stimTypeDropdown = null;
    [SerializeField]
    private Dropdown stimFrequencyDropdown = null;
    [SerializeField]
    private Dropdown stimChannelDropdown = null;
    [SerializeField]
    private Text calibrationSourceText = null;
    [SerializeField]
    private Button playButton = null;
    [SerializeField]
    private Button saveCalibrationButton = null;
    [SerializeField]
    private Button clearCalibrationButton = null;

    [SerializeField]
    private Text recommendedLimitText = null;
    [SerializeField]
    private Text pureToneCeilingText = null;
    [SerializeField]
    private GameObject pleaseWaitPanel = null;

    [Header("Pod Oscillator UI")]
    [SerializeField]
    private Button oscillatorAdjustmentHelpButton = null;
    [SerializeField]
    private InputField oscillatorFrequencyAdjustementField = null;
    [SerializeField]
    private Toggle oscillatorPulsingEnabledToggle = null;
    [SerializeField]
    private InputField oscillatorPulsingOnField = null;
    [SerializeField]
    private InputField oscillatorPulsingOffField = null;
    [SerializeField]
    private Dropdown oscillatorLeftFilterTypeDropdown = null;
    [SerializeField]
    private Dropdown oscillatorRightFilterTypeDropdown = null;
    [SerializeField]
    private InputField oscillatorLeftFilterAdjustementField = null;
    [SerializeField]
    private InputField oscillatorRightFilterAdjustementField = null;

    /// <summary>
    /// Holds the settings for every non-oscillator play. ApplyAdjustmentsAndPlay overwrites its pod
    /// flag, level, type, frequency, channel and calibration source before each play, so no value
    /// from an earlier play carries over.
    /// </summary>
    private VerificationStimulus verificationStim;
    /// <summary>
    /// Built once from verificationStim in Awake and then reused; each play calls BuildStream on it
    /// after the stim's fields have been set.
    /// </summary>
    private SoundBase calibrationSound;
    /// <summary>
    /// True only after HandlePodInit connects successfully, and reset to false on every
    /// FocusAcquired. It selects attenuation-based Pod playback over plain stream playback, and it
    /// gates every oscillator change handler.
    /// </summary>
    private bool usingPod;

    /// <summary>
    /// Playing is set after a play call returns, Ending is set by PlaybackEnded, and Update turns
    /// Ending back into None and restores the button label. The panel never assigns MAX, so Update
    /// logs it as unexpected.
    /// </summary>
    private enum PlaybackStatus
    {
        None,
        Playing,
        Ending,
        MAX
    }

    private PlaybackStatus status;

    /// <summary>
    /// Oscillator is appended after the calibration sets, so this index equals the number of
    /// CalibrationSet entries, CalibrationSet.MAX.
    /// </summary>
    private bool IsOscillatorSelected => stimTypeDropdown.value == (int)AudiometricCalibration.CalibrationSet.MAX;
    /// <summary>
    /// Each of these properties returns the parent of one oscillator control, so SetActive on it
    /// shows or hides everything under that parent as one group.
    /// </summary>
    private GameObject oscillatorFrequencyAdjustementParent => oscillatorFrequencyAdjustementField.gameObject.transform.parent.gameObject;
    private GameObject oscillatorFilterTypeDropdownParent => oscillatorLeftFilterTypeDropdown.gameObject.transform.parent.gameObject;
    private GameObject oscillatorFilterAdjustementParent => oscillatorLeftFilterAdjustementField.gameObject.transform.parent.gameObject;
    private GameObject oscillatorPulsingParent => oscillatorPulsingEnabledToggle.gameObject.transform.parent.gameObject;

#pragma warning disable 0414  // "The private field is assigned but it's value is never used"  
    /// <summary>
    /// Each pending oscillator edit is a value plus an apply time. int.MaxValue, or
    /// OscillatorFilterType.MAX for filter types, means nothing is pending, and an apply time of 0
    /// means nothing is scheduled. The Have* checks need both to be set and the time to have been
    /// reached.
    /// </summary>
    private int oscillatorFrequencyAdjustementApplyValue = int.MaxValue;
    private double oscillatorFrequencyAdjustementApplyTime;
    /// <summary>
    /// Guards the Pod send sequence, so the per-frame call from Update cannot start a second
    /// sequence that overlaps the first.
    /// </summary>
    private bool oscillatorAdjustementIsActive= false;

    private int oscillatorLeftFilterAdjustementApplyValue = int.MaxValue;
    private double oscillatorLeftFilterAdjustementApplyTime;

    private int oscillatorRightFilterAdjustementApplyValue = int.MaxValue;
    private double oscillatorRightFilterAdjustementApplyTime;

    private OscillatorFilterType oscillatorLeftFilterTypeApplyValue = OscillatorFilterType.MAX;
    private double oscillatorLeftFilterTypeApplyTime;

    private OscillatorFilterType oscillatorRightFilterTypeApplyValue = OscillatorFilterType.MAX;
    private double oscillatorRightFilterTypeApplyTime;

    /// <summary>
    /// Set by the left and right filter adjustment handlers. It is cleared when the operator
    /// confirms the dialog in PlayButtonClicked, or on a new Pod connection. While it is set,
    /// starting playback asks for confirmation first.
    /// </summary>
    private bool adjustedOscillatorFilter;
#pragma warning restore

    /// <summary>
    /// Builds the dropdown options so that each option's index equals the enum value it stands for.
    /// ApplyAdjustmentsAndPlay and GetOscillatorPresentation cast dropdown values straight back to
    /// CalibrationSet, Tone and AudioChannel, so the order here must match the enums.
    /// </summary>
    private void Awake()
    {
        this.verificationStim = new VerificationStimulus
        {
            ApplyToTargetInterval = true,
            TransformCollection = new Stimuli.Transforms.TransformCollection
            {
                Transforms = new List<Stimuli.Transforms.TransformBase>()
            }
        };

        this.calibrationSound = this.verificationStim.ConstructSound();

        this.playButton.onClick.AddListener(delegate { this.PlayButtonClicked(); });
        this.saveCalibrationButton.onClick.AddListener(delegate { this.SaveCalibrationButtonPressed(); });
        this.clearCalibrationButton.onClick.AddListener(delegate { this.ClearCalibrationButtonPressed(); });

        List<string> stimTypeList = new List<string>();
        for (AudiometricCalibration.CalibrationSet i = 0; i < AudiometricCalibration.CalibrationSet.MAX; ++i)
            stimTypeList.Add(Calibration.GetStimulusTypeName(i));

        stimTypeList.Add("Oscillator");

        this.stimTypeDropdown.ClearOptions();
        this.stimTypeDropdown.AddOptions(stimTypeList);
        this.stimTypeDropdown.value = 0;
        this.stimTypeDropdown.RefreshShownValue();

        this.stimTypeDropdown.onValueChanged.AddListener(delegate(int value) { this.OnStimTypeChanged(value); });

        List<string> frequencyList = new List<string>();
        for (Calibration.Tone i = 0; i < Calibration.Tone.MAX; ++i)
            frequencyList.Add(Calibration.GetToneName(i));

        this.stimFrequencyDropdown.ClearOptions();
        this.stimFrequencyDropdown.AddOptions(frequencyList);
        // The frequency starts at Calibration.Tone.Hz1000, and FocusAcquired uses the same
        // tone.
        this.stimFrequencyDropdown.value = (int)Calibration.Tone.Hz1000;
        this.stimFrequencyDropdown.RefreshShownValue();

        List<string> channelList = new List<string>();
        // Lists every AudioChannel value from 0 through Both, using the enum names as labels, so
        // option index N maps back to (AudioChannel)N.
        for (AudioChannel i = 0; i <= AudioChannel.Both; ++i)
            channelList.Add(i.ToString());

        this.stimChannelDropdown.ClearOptions();
        this.stimChannelDropdown.AddOptions(channelList);

        // The dialog only shows the tuning procedure; its OK handler does nothing.
        this.oscillatorAdjustmentHelpButton.onClick.AddListener(
            delegate
            {
                const string help = @"The oscillator adjustment allows you to adjust the frequency and filter settings of the Pod's internal oscillator. Each Pod only needs to be adjusted once, and it is saved permanently to the Pod, but it may reset on firmware update. Because the oscillator frequency and filters are analogue components, the adjustment needed will vary per Pod.
NOTE: All adjustments are applied two seconds after the last change, and if done during playback, the Pod will automatically mute, update the calibration, and then unmute.

To properly adjust, use the following procedure with a sound level meter or similar device listening to the Pod output:
1. Set Stimulus Frequency to 2khz, Test Channel to ""Left"", and Presentation Level to 70dB and press Play. If at any time playback stops, just press Stop and then Play again.
2. Change the value of Frequency Adjustment between -127 and 127 until you have a closest match to 2khz on the sound level meter. This will likely be within the -20 to 20 range, but each Pod varies.
3. Stop playback and set the Left Filter Type to Puretone then start playback again.
4. Change the value of Left Filter Adjustment between -127 and 127 and search for the value with the loudest output. This will likely be within the -20 to 20 range, but each Pod varies. There will be a single value with loudest output, and then as you get farther from that value, the level will decrease. If multiple values seem to have the same level output, choose the centermost value within the range with the same output level.
You can start with a granular search to find around where the peak is, and then refine the search once you know the general area.
5. Stop playback, set Test Channel to ""Right"" and press Play
6. Repeat steps 3 and 4, but use ""Right"" instead ""Left"" where mentioned.
";

                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Oscillator Adjustment", help, delegate { }, null, true);
            });

        // Each oscillator group starts hidden. HandlePodInit and OnStimTypeChanged show the groups
        // only when a Pod is connected and Oscillator is the selected type.
        oscillatorPulsingParent.SetActive(false);
        oscillatorPulsingEnabledToggle.onValueChanged.AddListener(delegate(bool value) { this.OnOscillatorPulsingToggleChanged(value); });

        oscillatorFrequencyAdjustementParent.SetActive(false);
        oscillatorFrequencyAdjustementField.onValueChanged.AddListener(delegate(string value) { this.OnOscillatorFrequencyAdjustmentChanged(value); });

        oscillatorFilterAdjustementParent.SetActive(false);
        oscillatorLeftFilterAdjustementField.onValueChanged.AddListener(delegate (string value) { this.OnOscillatorLeftFilterAdjustmentChanged(value); });
        oscillatorRightFilterAdjustementField.onValueChanged.AddListener(delegate (string value) { this.OnOscillatorRightFilterAdjustmentChanged(value); });

        oscillatorFilterTypeDropdownParent.SetActive(false);
        oscillatorLeftFilterTypeDropdown.onValueChanged.AddListener(delegate(int value) { this.OnOscillatorLeftFilterTypeChanged(value); });
        oscillatorRightFilterTypeDropdown.onValueChanged.AddListener(delegate(int value) { this.OnOscillatorRightFilterTypeChanged(value); });
    }
    /// <summary>
    /// Each time the panel gains focus, resets the controls to their start values: the first
    /// stimulus type, 1000 Hz, both channels and the slider at 50. It then either tries the Pod or,
    /// when no calibration profile exists, shows the calibration source directly.
    /// </summary>
    public override void FocusAcquired()
    {
        this.stimTypeDropdown.value = 0;
        this.stimTypeDropdown.RefreshShownValue();

        this.stimFrequencyDropdown.interactable = true;
        this.stimFrequencyDropdown.value = (int)Calibration.Tone.Hz1000;
        this.stimFrequencyDropdown.RefreshShownValue();

        // AudioChannel.Both is selected.
        this.stimChannelDropdown.value = (int)AudioChannel.Both;
        this.stimChannelDropdown.RefreshShownValue();

        this.levelSlider.value = 50.0f;

        this.status = PlaybackStatus.None;
        this.playButton.GetComponentInChildren<Text>().text = "Play";

        this.clipPlayer.playbackEndedNotifier += this.PlaybackEnded;
        // IgnorePodLatency stays on only while this panel has focus; FocusLost turns it back off.
        this.clipPlayer.IgnorePodLatency = true;

        // Cleared before HandlePodInit runs, so until a connection succeeds, play and the
        // oscillator handlers act as if no Pod is present.
        this.usingPod = false;

        // HandlePodInit is async void, so FocusAcquired returns as soon as it reaches its first
        // await, and the please-wait panel covers the connection time.
        if (AudiometricCalibration.HasCalibrationProfile())
            HandlePodInit();
        else
            UpdateCalibrationSource();
    }

    public override void FocusLost()
    {
        this.clipPlayer.Clear();
        this.clipPlayer.playbackEndedNotifier -= this.PlaybackEnded;
        this.clipPlayer.IgnorePodLatency = false;
        this.status = PlaybackStatus.None;
    }

    /// <summary>
    /// On success, hides the calibration controls and shows the oscillator groups only if
    /// Oscillator is already selected. It then loads the Pod's stored pulse, frequency and filter
    /// calibration values into the fields.
    /// </summary>
    private async void HandlePodInit()
    {
        this.pleaseWaitPanel.SetActive(true);
        PodManager.InitializeResult result = await this.ConnectToPod();
        if (result == PodManager.InitializeResult.Success)
        {
            this.usingPod = true;

            // With a Pod connected, the calibration source, limits and save/clear buttons are
            // hidden; UpdateCalibrationSource shows them again on the failure path.
            this.calibrationSourceText.transform.parent.gameObject.SetActive(false);
            this.recommendedLimitText.transform.parent.gameObject.SetActive(false);
            this.clearCalibrationButton.gameObject.SetActive(false);
            this.saveCalibrationButton.gameObject.SetActive(false);

            oscillatorFrequencyAdjustementParent.SetActive(IsOscillatorSelected);
            oscillatorPulsingParent.SetActive(IsOscillatorSelected);
            oscillatorFilterTypeDropdownParent.SetActive(IsOscillatorSelected);
            oscillatorFilterAdjustementParent.SetActive(IsOscillatorSelected);

            this.oscillatorPulsingEnabledToggle.isOn = false;
            // The Pod's pulse times are shown multiplied by ten, and GetOscillatorPresentation
            // rounds edited times to multiples of 10 to match.
            this.oscillatorPulsingOnField.text = string.Format("{0}", PodManager.GetValue(PodKey.PulsePresentTime) * 10);
            this.oscillatorPulsingOffField.text = string.Format("{0}", PodManager.GetValue(PodKey.PulseMuteTime) * 10);

            oscillatorFrequencyAdjustementField.text = string.Format("{0}", PodManager.GetValue(PodKey.SineFreqCal));

            oscillatorLeftFilterAdjustementField.text = string.Format("{0}", PodManager.GetValue(PodKey.LeftFreqCal));
            oscillatorRightFilterAdjustementField.text = string.Format("{0}", PodManager.GetValue(PodKey.RightFreqCal));

            // Setting the field texts above can fire the filter adjustment handlers, which set
            // this flag, so it is reset only after the fields are filled.
            this.adjustedOscillatorFilter = false;

            this.oscillatorLeftFilterTypeDropdown.value = 0;
            this.oscillatorRightFilterTypeDropdown.value = 0;
        }
        else
        {
            // On failure the panel falls back to calibration mode: usingPod stays false, the error
            // is shown and the oscillator groups stay hidden.
            string error = PodManager.InitializeResultDescription(result);
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Pod Error", error);

            this.UpdateCalibrationSource();

            oscillatorFrequencyAdjustementParent.SetActive(false);
            oscillatorPulsingParent.SetActive(false);
            oscillatorFilterTypeDropdownParent.SetActive(false);
            oscillatorFilterAdjustementParent.SetActive(false);
        }

        // Reached on both branches, so the wait panel is cleared whether or not the connection
        // succeeded.
        this.pleaseWaitPanel.SetActive(false);
    }

    /// <summary>
    /// Skips reconnection when PodManager is already initialized and reports that case as Success.
    /// </summary>
    private async Task<PodManager.InitializeResult> ConnectToPod()
    {
        if (PodManager.Initialized)
        {
            return PodManager.InitializeResult.Success;
        }

        return await PodManager.Initialize();
    }

    /// <summary>
    /// Shows the calibration controls and sets their text, color and enabled state from the current
    /// source. The default profile allows neither save nor reset, an active profile allows only
    /// reset, and fresh results allow save, drawn in green, and clear.
    /// </summary>
    private void UpdateCalibrationSource()
    {
        this.calibrationSourceText.transform.parent.gameObject.SetActive(true);
        this.recommendedLimitText.transform.parent.gameObject.SetActive(true);
        this.clearCalibrationButton.gameObject.SetActive(true);
        this.saveCalibrationButton.gameObject.SetActive(true);

        var calibrationSource = Calibration.GetSourceForVerificationPanel();

        switch (calibrationSource)
        {
            case Calibration.Source.UsingDefaultProfile:
                this.calibrationSourceText.text = "Default Profile";
                this.calibrationSourceText.color = Theme.Interface.InternalTextNormal;
                this.clearCalibrationButton.GetComponentInChildren<Text>().text = "Reset";
                this.clearCalibrationButton.interactable = false;
                this.saveCalibrationButton.GetComponent<Image>().color = Color.white;
                this.saveCalibrationButton.interactable = false;
                break;
            case Calibration.Source.ActiveProfile:
                this.calibrationSourceText.text = "Active Profile";
                this.calibrationSourceText.color = Theme.Interface.InternalTextNormal;
                this.clearCalibrationButton.GetComponentInChildren<Text>().text = "Reset";
                this.clearCalibrationButton.interactable = true;
                this.saveCalibrationButton.GetComponent<Image>().color = Color.white;
                this.saveCalibrationButton.interactable = false;
                break;
            case Calibration.Source.Results:
                this.calibrationSourceText.text = "Calibration Results";
                this.calibrationSourceText.color = Theme.Interface.InternalTextHighlight;
                this.clearCalibrationButton.GetComponentInChildren<Text>().text = "Clear";
                this.clearCalibrationButton.interactable = true;
                this.saveCalibrationButton.GetComponent<Image>().color = Color.green;
                this.saveCalibrationButton.interactable = true;
                break;
            default:
                UnityEngine.Debug.LogError(string.Format("Unexpected Calibration.Source: {0}", calibrationSource));
                break;
        }

        (double limit, double pureToneLimit) = Calibration.GetLimitRecommendations(calibrationSource);
        // Limits are shown with up to two decimals, so 87.456 becomes "87.46 dB"; any limit below
        // 90.0 is drawn in red.
        this.recommendedLimitText.text = string.Format("{0:0.##} dB", limit);
        this.pureToneCeilingText.text = string.Format("{0:0.##} dB", pureToneLimit);

        this.recommendedLimitText.color = (limit >= 90.0) ? Color.black : Color.red;
        this.pureToneCeilingText.color = (pureToneLimit >= 90.0) ? Color.black : Color.red;
    }

    /// <summary>
    /// Asks for confirmation only when starting playback after a filter adjustment; stopping, or
    /// starting with no filter change, goes straight to ApplyAdjustmentsAndPlay. Ok clears the flag
    /// so the next start does not ask again, while Cancel leaves it set and plays nothing.
    /// </summary>
    private void PlayButtonClicked()
    {
        if (this.status == PlaybackStatus.None && adjustedOscillatorFilter)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkCancel, "Oscillator filter adjusted", "You have adjusted the Oscillator filter settings, are you sure you want to do this?",
                delegate (ModalDialog.Response response)
                {
                    switch(response)
                    {
                        case ModalDialog.Response.Ok:
                            adjustedOscillatorFilter = false;
                            ApplyAdjustmentsAndPlay();
                            break;
                        case ModalDialog.Response.Cancel:
                            break;
                        default:
                            Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                            break;
                    }
                });
        }
        else
        {
            ApplyAdjustmentsAndPlay();
        }
    }
    /// <summary>
    /// Toggles playback: when Playing, it stops and returns to None; in any other status it starts
    /// a new play. The button is disabled across each await, so a second click cannot start an
    /// overlapping stop or play.
    /// </summary>
    private async void ApplyAdjustmentsAndPlay()
    {
        if (this.status == PlaybackStatus.Playing)
        {
            this.playButton.GetComponentInChildren<Text>().text = "Stopping...";
            this.playButton.interactable = false;
            await this.clipPlayer.StopAsync();
            this.status = PlaybackStatus.None;
            this.playButton.GetComponentInChildren<Text>().text = "Play";
            this.playButton.interactable = true;
        }
        else
        {
            this.playButton.GetComponentInChildren<Text>().text = "Playing...";
            this.playButton.interactable = false;

            if (IsOscillatorSelected)
            {
                // Waits for any Pod send already in progress to finish before handling the
                // remaining edits.
                while(this.oscillatorAdjustementIsActive)
                    await Task.Delay(1);

                // Any frequency or filter adjustment still waiting on its delay is made due now by
                // moving its apply time to the current time, so ApplyOscillatorAdjustment sends it
                // before playback. For example, an edit made just before the click, with its apply
                // time 2000 ahead, is applied at once. Filter type edits are not moved and still
                // wait out their delay.
                if (this.oscillatorFrequencyAdjustementApplyTime != 0)
                    this.oscillatorFrequencyAdjustementApplyTime = BGC.Utility.Epoch.Time;

                if (this.oscillatorLeftFilterAdjustementApplyTime != 0)
                    this.oscillatorLeftFilterAdjustementApplyTime = BGC.Utility.Epoch.Time;

                if (this.oscillatorRightFilterAdjustementApplyTime != 0)
                    this.oscillatorRightFilterAdjustementApplyTime = BGC.Utility.Epoch.Time;

                await this.ApplyOscillatorAdjustment();

                // The presentation is built from the current controls only after the adjustments
                // above have been sent.
                await this.clipPlayer.PlayOscillatorStimulusAsync(GetOscillatorPresentation(), false);
            }
            else
            {
                this.verificationStim.UsePod = this.usingPod;
                this.verificationStim.StimulusLevel = levelSlider.value;
                this.verificationStim.StimulusType = (AudiometricCalibration.CalibrationSet)this.stimTypeDropdown.value;
                this.verificationStim.StimulusFrequency = (Calibration.Tone)this.stimFrequencyDropdown.value;
                this.verificationStim.PresentationChannel = (AudioChannel)this.stimChannelDropdown.value;
                // Playback always reads the active profile, whatever source
                // UpdateCalibrationSource reports.
                this.verificationStim.CalibrationSource = Calibration.Source.ActiveProfile;

                IBGCStream stream = this.calibrationSound.BuildStream();

                // With a Pod, the level comes from per-channel attenuation estimated from the
                // active profile; without one, the built stream is played as is.
                if (this.usingPod)
                {
                    double leftAttenuation;
                    double rightAttenuation;

                    if (this.verificationStim.PresentationChannel == AudioChannel.Both)
                    {
                        // For both channels, each side is estimated separately against its own
                        // channel.
                        leftAttenuation = AudiometricCalibration.EstimateAttenuation(
                            AudiometricCalibration.Source.ActiveProfile,
                            this.verificationStim.StimulusType,
                            Calibration.GetFrequency(this.verificationStim.StimulusFrequency),
                            this.verificationStim.StimulusLevel,
                            AudioChannel.Left);

                        rightAttenuation = AudiometricCalibration.EstimateAttenuation(
                            AudiometricCalibration.Source.ActiveProfile,
                            this.verificationStim.StimulusType,
                            Calibration.GetFrequency(this.verificationStim.StimulusFrequency),
                            this.verificationStim.StimulusLevel,
                            AudioChannel.Right);
                    }
                    else
                    {
                        // A single channel gets one estimate, and the opposite side gets the fixed
                        // 159.9. Any channel other than Left takes the right-channel branch.
                        double attenuation = AudiometricCalibration.EstimateAttenuation(
                            AudiometricCalibration.Source.ActiveProfile,
                            this.verificationStim.StimulusType,
                            Calibration.GetFrequency(this.verificationStim.StimulusFrequency),
                            this.verificationStim.StimulusLevel,
                            this.verificationStim.PresentationChannel);

                        if (this.verificationStim.PresentationChannel == AudioChannel.Left)
                        {
                            leftAttenuation = attenuation;
                            rightAttenuation = 159.9;    // Full mute on other channel
                        }
                        else
                        {
                            leftAttenuation = 159.9;    // Full mute on other channel
                            rightAttenuation = attenuation;
                        }
                    }

                    await this.clipPlayer.PlayStreamWithAttenuationAsync(stream, leftAttenuation, rightAttenuation, false);
                }
                else
                {
                    await this.clipPlayer.PlayStreamAsync(stream, false);
                }
            }

            // Status becomes Playing only after the play call returns, and the button is then
            // re-enabled as Stop.
            this.status = PlaybackStatus.Playing;

            this.playButton.GetComponentInChildren<Text>().text = "Stop";
            this.playButton.interactable = true;
        }
    }

    /// <summary>
    /// Maps dropdown indices 0 to 3 to Default, Broadband, Narrowband and Puretone, so the filter
    /// type dropdowns must list the types in this order. Any other index is logged and treated as
    /// Default.
    /// </summary>
    private OscillatorFilterType FilterTypeDropdownToEnum(int dropdownValue)
    {
        switch(dropdownValue)
        {
            case 0:
                return OscillatorFilterType.Default;
            case 1:
                return OscillatorFilterType.Broadband;
            case 2:
                return OscillatorFilterType.Narrowband;
            case 3:
                return OscillatorFilterType.Puretone;
            default:
                Debug.LogError(string.Format("Unexpected OscillatorFilterType: {0}. Using default.", dropdownValue));
                return OscillatorFilterType.Default;
        }
    }

    /// <summary>
    /// Builds the oscillator presentation from the frequency, channel, level and filter type
    /// controls. With pulsing on, it fills about 30000 ms with on/off cycles; otherwise it plays
    /// one 30000 ms tone.
    /// </summary>
    private OscillatorPresentation GetOscillatorPresentation()
    {
        OscillatorPresentation.Builder builder = new OscillatorPresentation.Builder(Calibration.GetFrequency((Calibration.Tone)this.stimFrequencyDropdown.value));

        if (this.oscillatorPulsingEnabledToggle.isOn)
        {
            // Unparsable text counts as 0, which the clamp below then raises to 200.
            if (!int.TryParse(this.oscillatorPulsingOnField.text, out int onTime))
                onTime = 0;

            if (!int.TryParse(this.oscillatorPulsingOffField.text, out int offTime))
                offTime = 0;

            // Both times are clamped to 200..10000 and rounded down to a multiple of 10, and the
            // fields are rewritten with the result. For example, an on time of "1234" and an off
            // time of "50" become 1230 and 200.
            onTime = Mathf.Clamp(onTime, 200, 10000);
            offTime = Mathf.Clamp(offTime, 200, 10000);

            const int granularity = 10;
            onTime = (onTime / granularity) * granularity;
            offTime = (offTime / granularity) * granularity;

            this.oscillatorPulsingOnField.text = string.Format("{0}", onTime);
            this.oscillatorPulsingOffField.text = string.Format("{0}", offTime);

            const int maxOscillatorDuration = 30000;
            int duration = onTime + offTime;
            // Repeats round up so the pulse train covers at least 30000 ms. With 1230 + 200 = 1430
            // per cycle, 30000 / 1430 is about 20.98, which gives 21 cycles. Both times are at
            // least 200, so the divisor is never zero.
            int repeats = (int)System.Math.Ceiling((double)maxOscillatorDuration / duration);

            builder.Pulse(onTime, offTime, repeats);
        }
        else
            builder.DurationMS(30000);

        // The level applies to the selected channel. The filter types are read straight from the
        // dropdowns each time, even when their queued change has not yet been sent to the Pod.
        builder
            .LevelSPL((AudioChannel)this.stimChannelDropdown.value, this.levelSlider.value)
            .LeftFilterType(FilterTypeDropdownToEnum(this.oscillatorLeftFilterTypeDropdown.value))
            .RightFilterType(FilterTypeDropdownToEnum(this.oscillatorRightFilterTypeDropdown.value));

        return builder.Build();
    }

    /// <summary>
    /// Runs each frame: it finishes the Ending transition by restoring the Play label, then checks
    /// for due oscillator edits.
    /// </summary>
    private void Update()
    {
        switch (this.status)
        {
            case PlaybackStatus.None:
                break;
            case PlaybackStatus.Playing:
                break;
            case PlaybackStatus.Ending:
                // The label change is made here and not in PlaybackEnded, which only sets the
                // status.
                this.status = PlaybackStatus.None;
                this.playButton.GetComponentInChildren<Text>().text = "Play";
                break;
            default:
                Debug.LogError(string.Format("Unexpected PlaybackStatus: {0}", this.status));
                break;
        }

        // Called every frame; when nothing is due, or a send is already in progress, the call
        // returns without awaiting anything.
        this.ApplyOscillatorAdjustmentAsAsyncVoid();
    }

    /// <summary>
    /// Hands the results to Calibration.PushCalibrationResults, then redraws the calibration
    /// section from the source it reports afterward.
    /// </summary>
    private void SaveCalibrationButtonPressed()
    {
        Calibration.PushCalibrationResults();
        this.UpdateCalibrationSource();
    }
    /// <summary>
    /// Reads the source again at click time. An active profile needs confirmation before it is
    /// dropped, and results are dropped at once. The default profile, whose button
    /// UpdateCalibrationSource disables, is only logged.
    /// </summary>
    private void ClearCalibrationButtonPressed()
    {
        var source = Calibration.GetSourceForVerificationPanel();
        switch (source)
        {
            case Calibration.Source.ActiveProfile:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkCancel, "Delete Calibration", "Are you sure you want to delete your current Calibration Profile? This cannot be undone.",
                    delegate (ModalDialog.Response response)
                    {
                        switch (response)
                        {
                            case ModalDialog.Response.Ok:
                                ClearCalibration(Calibration.Source.ActiveProfile);
                                break;
                            case ModalDialog.Response.Cancel:
                                break;
                            default:
                                UnityEngine.Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                                break;
                        }
                    });
                break;
            case Calibration.Source.Results:
                ClearCalibration(Calibration.Source.Results);
                break;
            case Calibration.Source.UsingDefaultProfile:
            default:
                UnityEngine.Debug.LogError(string.Format("Unexpected Calibration.Source: {0}", Calibration.GetSourceForVerificationPanel()));
                break;
        }
    }

    private void ClearCalibration(Calibration.Source source)
    {
        Calibration.DropCalibrationResults(source);
        this.UpdateCalibrationSource();
    }

    /// <summary>
    /// The frequency dropdown is locked for the Machine set, and the oscillator groups appear only
    /// with a Pod and the Oscillator entry selected.
    /// </summary>
    private void OnStimTypeChanged(int value)
    {
        this.stimFrequencyDropdown.interactable = (AudiometricCalibration.CalibrationSet)value != AudiometricCalibration.CalibrationSet.Machine;
        oscillatorFrequencyAdjustementParent.SetActive(this.usingPod && IsOscillatorSelected);
        oscillatorPulsingParent.SetActive(this.usingPod && IsOscillatorSelected);
        oscillatorFilterTypeDropdownParent.SetActive(this.usingPod && IsOscillatorSelected);
        oscillatorFilterAdjustementParent.SetActive(this.usingPod && IsOscillatorSelected);
    }

    /// <summary>
    /// Only records that playback ended; Update applies the UI change on the next frame.
    /// </summary>
    public void PlaybackEnded()
    {
        this.status = PlaybackStatus.Ending;
    }

    /// <summary>
    /// Enables only the on/off time fields; the toggle state itself is read in
    /// GetOscillatorPresentation.
    /// </summary>
    private void OnOscillatorPulsingToggleChanged(bool value)
    {
        this.oscillatorPulsingOnField.interactable = value;
        this.oscillatorPulsingOffField.interactable = value;
    }

    /// <summary>
    /// Queues a frequency calibration edit instead of sending it. Empty or non-numeric text is
    /// ignored, and values are clamped to -127..127, so typing 300 queues 127. Each accepted change
    /// sets the apply time 2000 past the current Epoch.Time, so a run of keystrokes is sent once,
    /// after the last one.
    /// </summary>
    private void OnOscillatorFrequencyAdjustmentChanged(string value)
    {
        if (!this.usingPod)
            return;

        value = value.Trim();
        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out int adjustment))
        {
            return;
        }

        adjustment = System.Math.Clamp(adjustment, -127, 127);

        this.oscillatorFrequencyAdjustementApplyTime = BGC.Utility.Epoch.Time + 2000.0;
        this.oscillatorFrequencyAdjustementApplyValue = adjustment;
    }

    /// <summary>
    /// Uses the same queueing as the frequency handler, but also marks the filter as adjusted, so
    /// the next play start asks for confirmation.
    /// </summary>
    private void OnOscillatorLeftFilterAdjustmentChanged(string value)
    {
        if (!this.usingPod)
            return;

        value = value.Trim();
        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out int adjustment))
        {
            return;
        }

        adjustment = System.Math.Clamp(adjustment, -127, 127);

        this.adjustedOscillatorFilter = true;
        this.oscillatorLeftFilterAdjustementApplyTime = BGC.Utility.Epoch.Time + 2000.0;
        this.oscillatorLeftFilterAdjustementApplyValue = adjustment;   
    }

    /// <summary>
    /// Right-channel counterpart of the left filter handler, with its own value and apply time.
    /// </summary>
    private void OnOscillatorRightFilterAdjustmentChanged(string value)
    {
        if (!this.usingPod)
            return;

        value = value.Trim();
        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out int adjustment))
        {
            return;
        }

        adjustment = System.Math.Clamp(adjustment, -127, 127);

        this.adjustedOscillatorFilter = true;
        this.oscillatorRightFilterAdjustementApplyTime = BGC.Utility.Epoch.Time + 2000.0;
        this.oscillatorRightFilterAdjustementApplyValue = adjustment;
    }

    /// <summary>
    /// Queues the mapped filter type with the same delay; unlike the adjustment handlers, it does
    /// not set adjustedOscillatorFilter.
    /// </summary>
    private void OnOscillatorLeftFilterTypeChanged(int value)
    {
        if (!this.usingPod)
            return;

        this.oscillatorLeftFilterTypeApplyTime = BGC.Utility.Epoch.Time + 2000.0;
        this.oscillatorLeftFilterTypeApplyValue = FilterTypeDropdownToEnum(value);
    }

    private void OnOscillatorRightFilterTypeChanged(int value)
    {
        if (!this.usingPod)
            return;

        this.oscillatorRightFilterTypeApplyTime = BGC.Utility.Epoch.Time + 2000.0;
        this.oscillatorRightFilterTypeApplyValue = FilterTypeDropdownToEnum(value);
    }

    /// <summary>
    /// An edit is due only when a value is pending, a time is scheduled and that time has been
    /// reached. ApplyOscillatorAdjustment resets both the value and the time after taking the
    /// value.
    /// </summary>
    private bool HaveOscillatorFrequencyAdjustment()
    {
        return this.oscillatorFrequencyAdjustementApplyValue != int.MaxValue && this.oscillatorFrequencyAdjustementApplyTime != 0 && BGC.Utility.Epoch.Time >= this.oscillatorFrequencyAdjustementApplyTime;
    }

    private bool HaveOscillatorLeftFilterAdjustment()
    {
        return this.oscillatorLeftFilterAdjustementApplyValue != int.MaxValue && this.oscillatorLeftFilterAdjustementApplyTime != 0 && BGC.Utility.Epoch.Time >= this.oscillatorLeftFilterAdjustementApplyTime;
    }

    private bool HaveOscillatorRightFilterAdjustment()
    {
        return this.oscillatorRightFilterAdjustementApplyValue != int.MaxValue && this.oscillatorRightFilterAdjustementApplyTime != 0 && BGC.Utility.Epoch.Time >= this.oscillatorRightFilterAdjustementApplyTime;
    }

    /// <summary>
    /// The filter type checks use OscillatorFilterType.MAX as the empty marker, in place of
    /// int.MaxValue.
    /// </summary>
    private bool HaveOscillatorLeftFilterType()
    {
        return this.oscillatorLeftFilterTypeApplyValue != OscillatorFilterType.MAX && this.oscillatorLeftFilterTypeApplyTime != 0 && BGC.Utility.Epoch.Time >= this.oscillatorLeftFilterTypeApplyTime;
    }

    private bool HaveOscillatorRightFilterType()
    {
        return this.oscillatorRightFilterTypeApplyValue != OscillatorFilterType.MAX && this.oscillatorRightFilterTypeApplyTime != 0 && BGC.Utility.Epoch.Time >= this.oscillatorRightFilterTypeApplyTime;
    }

    /// <summary>
    /// Lets the per-frame Update call start the async send without awaiting it.
    /// </summary>
    private async void ApplyOscillatorAdjustmentAsAsyncVoid()
    {
        await ApplyOscillatorAdjustment();
    }

    /// <summary>
    /// Sends every due oscillator edit to the Pod in one sequence. It mutes, writes the calibration
    /// values, writes the filter types, moves the sine and filter frequencies up by 100 and back,
    /// and then restores the earlier mute state.
    /// </summary>
    private async Task ApplyOscillatorAdjustment()
    {
        if (oscillatorAdjustementIsActive)
            return;

        // The due checks are taken once here, so the rest of the method works from a fixed set of
        // edits.
        bool applyFrequency = HaveOscillatorFrequencyAdjustment();
        bool applyLeftFilter = HaveOscillatorLeftFilterAdjustment();
        bool applyRightFilter = HaveOscillatorRightFilterAdjustment();
        bool applyLeftFilterType = HaveOscillatorLeftFilterType();
        bool applyRightFilterType = HaveOscillatorRightFilterType();

        if (!applyFrequency && !applyLeftFilter && !applyRightFilter && !applyLeftFilterType && !applyRightFilterType)
            return;

        // Values are copied and their pending slots cleared before the first await, so an edit
        // made during the send is queued fresh and handled by a later call.
        int frequencyAdjustment = this.oscillatorFrequencyAdjustementApplyValue;
        int leftFilterAdjustment = this.oscillatorLeftFilterAdjustementApplyValue;
        int rightFilterAdjustment = this.oscillatorRightFilterAdjustementApplyValue;
        OscillatorFilterType leftFilterType = this.oscillatorLeftFilterTypeApplyValue;
        OscillatorFilterType rightFilterType = this.oscillatorRightFilterTypeApplyValue;

        if (applyFrequency)
        {
            this.oscillatorFrequencyAdjustementApplyTime = 0;
            this.oscillatorFrequencyAdjustementApplyValue = int.MaxValue;
        }

        if (applyLeftFilter)
        {
            this.oscillatorLeftFilterAdjustementApplyTime = 0;
            this.oscillatorLeftFilterAdjustementApplyValue = int.MaxValue;
        }

        if (applyRightFilter)
        {
            this.oscillatorRightFilterAdjustementApplyTime = 0;
            this.oscillatorRightFilterAdjustementApplyValue = int.MaxValue;
        }

        if (applyLeftFilterType)
        {
            this.oscillatorLeftFilterTypeApplyTime = 0;
            this.oscillatorLeftFilterTypeApplyValue = OscillatorFilterType.MAX;
        }

        if (applyRightFilterType)
        {
            this.oscillatorRightFilterTypeApplyTime = 0;
            this.oscillatorRightFilterTypeApplyValue = OscillatorFilterType.MAX;
        }

        // While this flag is set, further calls return at once and ApplyAdjustmentsAndPlay waits.
        // The finally blocks below clear it, and unmute, even when a send or mute call throws.
        this.oscillatorAdjustementIsActive = true;

        // The fields are rewritten with the clamped values about to be sent, so the display
        // matches what the Pod receives.
        if (applyFrequency)
            oscillatorFrequencyAdjustementField.text = frequencyAdjustment.ToString();

        if (applyLeftFilter)
            oscillatorLeftFilterAdjustementField.text = leftFilterAdjustment.ToString();

        if (applyRightFilter)
            oscillatorRightFilterAdjustementField.text = rightFilterAdjustment.ToString();

        // These readings are taken before any change; the final updater restores exactly these
        // values.
        int currentFrequency = PodManager.GetValue(PodKey.SineFreq);
        int currentLeftFilterFreq = PodManager.GetValue(PodKey.LeftFilterFreq);
        int currentRightFilterFreq = PodManager.GetValue(PodKey.RightFilterFreq);

        // A non-zero value means that channel was already muted; the finally block uses these
        // readings to unmute only the channels that were unmuted.
        int leftMuted = PodManager.GetValue(PodKey.LeftMute);
        int rightMuted = PodManager.GetValue(PodKey.RightMute);
        
        try
        {
            // Mutes both channels before any value is written if either channel was unmuted.
            if (leftMuted == 0 || rightMuted == 0)
                await PodManager.SetMuteStateAsync(AudioChannel.Both, true);

            // First, we need to fix a bug in the pod's firmware. The pod clears the cache when we write the SineFreqCal key
            // But the pod doesn't set the SineFreq key which determines the frequency that the cache is used with. So first,
            // we update the frequency and then undo it
            if (applyFrequency)
            {
                // Each calibration key goes out in its own batch, which is awaited before the next
                // one.
                PodStateBatchUpdater adjustFrequency = PodManager.CreateBatchUpdater();
                adjustFrequency.Add(PodKey.SineFreqCal, frequencyAdjustment);
                await adjustFrequency.Send();
            }

            if (applyLeftFilter)
            {
                PodStateBatchUpdater adjustLeftFilter = PodManager.CreateBatchUpdater();
                adjustLeftFilter.Add(PodKey.LeftFreqCal, leftFilterAdjustment);
                await adjustLeftFilter.Send();
            }

            if (applyRightFilter)
            {
                PodStateBatchUpdater adjustRightFilter = PodManager.CreateBatchUpdater();
                adjustRightFilter.Add(PodKey.RightFreqCal, rightFilterAdjustment);
                await adjustRightFilter.Send();
            }

            // Both filter types, when due, share one batch.
            if (applyLeftFilterType || applyRightFilterType)

            {
                PodStateBatchUpdater filterTypeUpdater = PodManager.CreateBatchUpdater();

                // For example, with the left type at Puretone and the right at Broadband, only the
                // left value is swapped for the frequency-based default.
                if (applyLeftFilterType)
                {
                    // Puretone and anything above it is not sent as is. It is replaced by the type
                    // PodManager.GetDefaultFilterTypeForFrequency returns for the sine frequency.
                    int leftFilterInt = (leftFilterType >= OscillatorFilterType.Puretone)
                        ? PodManager.GetDefaultFilterTypeForFrequency(currentFrequency)
                        : (int)leftFilterType;

                    filterTypeUpdater.Add(PodKey.LeftFilterType, leftFilterInt);
                }

                if (applyRightFilterType)
                {
                    int rightFilterInt = (rightFilterType >= OscillatorFilterType.Puretone)
                        ? PodManager.GetDefaultFilterTypeForFrequency(currentFrequency)
                        : (int)rightFilterType;

                    filterTypeUpdater.Add(PodKey.RightFilterType, rightFilterInt);
                }

                await filterTypeUpdater.Send();
            }


            // Each of the three frequencies is moved 100 above its earlier reading and then, in
            // the second batch, set back, so the Pod ends on its original frequencies after the
            // calibration writes.
            PodStateBatchUpdater hackFixForCachingBugUpdater = PodManager.CreateBatchUpdater();
            hackFixForCachingBugUpdater.Add(PodKey.LeftFilterFreq, currentLeftFilterFreq + 100);
            hackFixForCachingBugUpdater.Add(PodKey.RightFilterFreq, currentRightFilterFreq + 100);
            hackFixForCachingBugUpdater.Add(PodKey.SineFreq, currentFrequency + 100);
            await hackFixForCachingBugUpdater.Send();

            PodStateBatchUpdater returnUpdater = PodManager.CreateBatchUpdater();
            returnUpdater.Add(PodKey.LeftFilterFreq, currentLeftFilterFreq);
            returnUpdater.Add(PodKey.RightFilterFreq, currentRightFilterFreq);
            returnUpdater.Add(PodKey.SineFreq, currentFrequency);
            await returnUpdater.Send();
        }
        finally
        {
            try
            {
                // Unmutes only what was unmuted before: Both if both were unmuted, Left if only
                // the right was muted, Right if only the left was muted, and nothing if both were
                // already muted.
                if(leftMuted == 0 || rightMuted == 0)
                {
                    AudioChannel channel = AudioChannel.Both;

                    if(rightMuted != 0)
                        channel = AudioChannel.Left;
                    else if(leftMuted != 0)
                        channel = AudioChannel.Right;

                    await PodManager.SetMuteStateAsync(channel, false);
                }
            }
            finally
            {
                this.oscillatorAdjustementIsActive = false;
            }
        }
    }
}
