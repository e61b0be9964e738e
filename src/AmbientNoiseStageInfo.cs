/*
 * Configuration for the two ambient-noise battery stages, edited through the attribute-driven
 * parameter display. Class-level attributes declare each field's label, default and range, and
 * DisplayInputField ties each property to one of them. The shared base holds the recording
 * duration, the two recording messages and the monitor bands, and it moves values in and out of
 * the script runtime context. The main stage adds the room list, the per-room attempt limit and
 * the messages for the pass, retry, move-on and all-failed outcomes. The follow-up stage adds
 * nothing to the base.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Parameters;
using BGC.Scripting;

namespace Stimuli
{
    /// <summary>
    /// What both ambient-noise stages share: the recording and the bands it is checked against.
    /// Messages may hold [number] and [name] for the current room (main stage only).
    /// </summary>
    [DoubleFieldDisplay(nameof(Duration), "Recording Duration", def: 5.0, min: 1.0, max: 600.0, suffix: "s")]
    public abstract class AmbientNoiseBaseStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// Recording length in seconds. The class attribute limits it to 1 to 600 with a default of
        /// 5, and both derived stages inherit that limit.
        /// </summary>
        [DisplayInputField(nameof(Duration))]
        public double Duration { get; set; }

        [DisplayInputField(nameof(PreRecordingMessage))]
        public string PreRecordingMessage { get; set; }

        [DisplayInputField(nameof(RecordingMessage))]
        public string RecordingMessage { get; set; }

        /// <summary>
        /// AppendSelection limits new entries to octave bands or frequency-range bands. The list
        /// can hold several of each, kept in the order added.
        /// </summary>
        [AppendSelection(typeof(OctaveMonitorBand), typeof(FrequencyRangeMonitorBand))]
        public List<BaseMonitorBand> MonitorBands { get; set; }

        /// <summary>
        /// Applies script-supplied inputs from the runtime context to this stage's parameters, so
        /// it belongs before the properties are read for a session.
        /// </summary>
        public void InitializeParameters(GlobalRuntimeContext scriptContext) => this.ApplyScriptInputs(scriptContext);

        /// <summary>
        /// Writes this stage's outputs into the runtime context, where later script steps can read
        /// them.
        /// </summary>
        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext) => this.PopulateScriptOutputs(scriptContext);
    }

    /// <summary>
    /// The participant picks NumberOfRooms rooms from the choices, in order; each is recorded up to
    /// MeasurementsPerRoom times until one is quiet enough, else the quietest is chosen.
    /// [number_next] and [name_next] name the next room.
    /// </summary>
    [PropertyChoiceTitle("Ambient Noise Monitoring", "AmbientNoiseMonitoring")]
    [MultiLineStringFieldDisplay(nameof(RoomChoices), "Room Choices (comma separated)", def: "Living room, Bedroom, Kitchen, Office, Dining room")]
    [IntFieldDisplay(nameof(NumberOfRooms), "Number Of Rooms", def: 3, min: 1, max: 20)]
    [IntFieldDisplay(nameof(MeasurementsPerRoom), "Measurements Per Room", def: 2, min: 1, max: 20)]
    [MultiLineStringFieldDisplay(nameof(RoomChoicesMessage), "Room Choices Message", def: "Choose the rooms where you could take the test, in the order you would try them.")]
    [MultiLineStringFieldDisplay(nameof(PreRecordingMessage), "Pre-Recording Message", def: "Please go to room [number]: [name].\nPress Continue when you are there, then stay quiet.")]
    [MultiLineStringFieldDisplay(nameof(RecordingMessage), "Recording Message", def: "Measuring the noise in room [number]: [name].\nPlease stay quiet.")]
    [MultiLineStringFieldDisplay(nameof(NoisePassedMessage), "Noise Passed Message", def: "This room is quiet enough.\nPress Continue.")]
    [MultiLineStringFieldDisplay(nameof(NoiseRetryMessage), "Noise Retry Message", def: "Room [number] ([name]) is too noisy.\nPlease reduce the noise and press Continue to measure again.")]
    [MultiLineStringFieldDisplay(nameof(NoiseFailedMessage), "Noise Failed Message", def: "Room [number] ([name]) is too noisy.\nPlease go to room [number_next]: [name_next] and press Continue.")]
    [MultiLineStringFieldDisplay(nameof(NoiseAllFailedMessageMove), "All Failed Message (Move)", def: "All rooms were too noisy.\nPlease go back to room [number] ([name]), the quietest one, and press Continue.")]
    [MultiLineStringFieldDisplay(nameof(NoiseAllFailedMessageStay), "All Failed Message (Stay)", def: "All rooms were too noisy.\nThis room is the quietest one; please stay here and press Continue.")]
    public class AmbientNoiseStageInfo : AmbientNoiseBaseStageInfo
    {
        // Raw text, not a list: GetRoomChoicesList parses it into room names each time it is
        // called.
        [DisplayInputField(nameof(RoomChoices))]
        public string RoomChoices { get; set; }

        // The display attribute limits this to 1 to 20. Nothing here compares it with the number
        // of parsed room choices.
        [DisplayInputField(nameof(NumberOfRooms))]
        public int NumberOfRooms { get; set; }

        // Upper bound on recordings of a single room: 1 to 20, default 2.
        [DisplayInputField(nameof(MeasurementsPerRoom))]
        public int MeasurementsPerRoom { get; set; }

        [DisplayInputField(nameof(RoomChoicesMessage))]
        public string RoomChoicesMessage { get; set; }

        [DisplayInputField(nameof(NoisePassedMessage))]
        public string NoisePassedMessage { get; set; }

        [DisplayInputField(nameof(NoiseRetryMessage))]
        public string NoiseRetryMessage { get; set; }

        [DisplayInputField(nameof(NoiseFailedMessage))]
        public string NoiseFailedMessage { get; set; }

        [DisplayInputField(nameof(NoiseAllFailedMessageMove))]
        public string NoiseAllFailedMessageMove { get; set; }

        [DisplayInputField(nameof(NoiseAllFailedMessageStay))]
        public string NoiseAllFailedMessageStay { get; set; }

        // Splitting on both commas and newlines lets the multi-line field hold either one room per
        // line or a comma-separated list.
        public List<string> GetRoomChoicesList()
        {
            // Trim drops the surrounding spaces and the Length filter removes empty pieces. For
            // example, the text Kitchen, Office, followed by a blank line and then Bedroom with a
            // trailing space gives Kitchen, Office, Bedroom. Order follows the text and duplicate
            // names are kept.
            return RoomChoices.Split(',', '\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }
    }

    /// <summary>
    /// A single check of the room chosen earlier.
    /// </summary>
    [PropertyChoiceTitle("Ambient Noise Followup", "AmbientNoiseFollowup")]
    [MultiLineStringFieldDisplay(nameof(PreRecordingMessage), "Pre-Recording Message", def: "The noise in the room will be measured again.\nPress Continue, then stay quiet.")]
    [MultiLineStringFieldDisplay(nameof(RecordingMessage), "Recording Message", def: "Measuring the noise.\nPlease stay quiet.")]
    public class AmbientNoiseFollowupStageInfo : AmbientNoiseBaseStageInfo
    {
    }
}
