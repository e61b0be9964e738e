/*
 * Drives one Corsi blocks session as a small state machine. PrepareAssessment creates one block
 * per position and waits in Instructions. Begin starts the RunTrial coroutine, which cues a fresh
 * random sequence and then opens Responding. Done scores the taps, adjusts span and failures, and
 * then either shows the distractor or goes straight to NextTrialOrEnd. The distractor stimulus
 * reports back through DistractorCorrectness and DistractorEnded. Each trial and each distractor
 * is written to a per-task log, and EndTask writes one summary to the battery log before reusing
 * the start button as Continue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LightJson;
using BGC.Logging;
using BGC.Scripting;
using BGC.UI.Panels;
using BGC.Utility;
using Stimuli;

namespace Cognitive.CorsiBlocks
{
    /// <summary>
    /// Runs the Corsi blocks task: each trial cues a sequence of distinct blocks, the participant
    /// taps them back in order and presses Done. A correct trial lengthens the next sequence by one;
    /// the task ends after AllowedFailures failed trials in a row or after the longest span. With the
    /// distractor on, a dog or monkey is sorted between trials, by drag or by bone/banana tap.
    /// </summary>
    public class NeoCorsiBlocksEngine : ModePanel
    {
        /// <summary>
        /// One block is built per entry, so this length caps the reachable span.
        /// </summary>
        [Header("Blocks")]
        [SerializeField]
        private Button[] blockPositions = null;
        [SerializeField]
        private GameObject corsiBlockPrefab = null;

        [Header("UI Elements")]
        [SerializeField]
        private Text instructionText = null;
        [SerializeField]
        private Button startButton = null;
        [SerializeField]
        private Button doneButton = null;

        [Header("Distractor")]
        [SerializeField]
        private GameObject distractorPanel = null;
        [SerializeField]
        private DraggableStimulus distractorStimulus = null;
        [SerializeField]
        private Sprite dogSprite = null;
        [SerializeField]
        private Sprite monkeySprite = null;

        /// <summary>
        /// Clicks and Done act only in Responding, and DistractorEnded acts only in Distractor. The
        /// start button acts only in Instructions or Done.
        /// </summary>
        enum State
        {
            Instructions,
            Cueing,
            Responding,
            Distractor,
            Done
        }

        /// <summary>
        /// A block's index in this list equals its button ID and its position index, and the
        /// sequences store these indices.
        /// </summary>
        private readonly List<CorsiButtonController> blocks = new List<CorsiButtonController>();
        /// <summary>
        /// Zero-based block indices, reused each trial. The logs show them plus one.
        /// </summary>
        private readonly List<int> targetSequence = new List<int>();
        private readonly List<int> inputSequence = new List<int>();
        /// <summary>
        /// Parallel to inputSequence, holding one Epoch.Time stamp per tap.
        /// </summary>
        private readonly List<double> inputTimes = new List<double>();
        private readonly System.Random random = new System.Random();

        private CorsiBlocksStageInfo stageInfo;
        private GeneralPartLog trialLog;
        private State state = State.Done;
        private int span;
        /// <summary>
        /// Counts consecutive failed trials and is reset to zero by any correct trial.
        /// </summary>
        private int failures;
        private int trialNumber;
        private int correctTrials;
        private int longestCorrectSpan;
        /// <summary>
        /// Set by DistractorCorrectness and cleared when each distractor starts, so an unanswered
        /// distractor is logged as wrong.
        /// </summary>
        private bool distractorCorrect;
        private bool distractorIsDog;
        private int distractorCorrectCount;
        private int distractorCount;
        private double taskStartTime;
        /// <summary>
        /// Holds the end of cueing for the trial log entry, then is overwritten with the distractor
        /// start before that entry is logged.
        /// </summary>
        private double trialStartTime;

        /// <summary>
        /// Float form of the setting, for WaitForSeconds.
        /// </summary>
        public float CueDisplayTime => (float)stageInfo.CueDisplayTime;

        public bool DragEnabled() => stageInfo.DragEnabled;

        void Awake()
        {
            startButton.onClick.AddListener(StartPressed);
            doneButton.onClick.AddListener(DonePressed);
        }

        public void PrepareAssessment(CorsiBlocksStageInfo corsiBlocksStageInfo, GlobalRuntimeContext runtimeContext)
        {
            corsiBlocksStageInfo.InitializeParameters(runtimeContext);
            stageInfo = corsiBlocksStageInfo;
            span = stageInfo.StartingSpan;
            taskStartTime = Epoch.Time;
            trialLog = LogManager.CreateGeneralLog("CorsiBlocksLog", stageInfo.Serialize(), runtimeContext.Serialize(), null);

            for (int i = 0; i < blockPositions.Length; ++i)
            {
                GameObject blockObject = Instantiate(corsiBlockPrefab, transform, false);
                blockObject.name = "Block" + (i + 1);
                CorsiButtonController block = blockObject.GetComponent<CorsiButtonController>();
                block.Initialize(blockPositions[i]);
                block.SetButtonID(i);
                // Gopher blocks are cued with GoUpThenGoDown instead of WholeBlockCue.
                block.SetAnimalType(stageInfo.UseAnimals ? CorsiButtonController.StimulusType.Gopher : CorsiButtonController.StimulusType.Block);
                block.BlockBaseColor();
                // A copy of the loop variable for the closure, so each listener reports its own
                // block.
                int id = i;
                Button button = blockObject.GetComponent<Button>();
                button.onClick.AddListener(() => BlockClicked(id));
                // Blocks accept taps only once a trial reaches Responding.
                button.interactable = false;
                blocks.Add(block);
            }

            distractorPanel.SetActive(false);
            doneButton.gameObject.SetActive(false);
            instructionText.text = stageInfo.InstructionsText;
            startButton.gameObject.SetActive(true);
            startButton.GetComponentInChildren<Text>().text = "Begin";
            state = State.Instructions;
        }

        /// <summary>
        /// The same button serves as Begin before the first trial and as Continue after EndTask.
        /// Presses in any other state do nothing.
        /// </summary>
        private void StartPressed()
        {
            switch (state)
            {
                case State.Instructions:
                    startButton.gameObject.SetActive(false);
                    StartCoroutine(RunTrial());
                    break;
                case State.Done:
                    BatteryManager.AdvanceBatteryStage();
                    break;
            }
        }

        private IEnumerator RunTrial()
        {
            state = State.Cueing;
            trialNumber++;
            instructionText.text = "Watch the sequence";
            SetBlocksInteractable(false);

            targetSequence.Clear();
            // Ordering all indices by random keys and taking span of them gives distinct blocks;
            // for example, 9 blocks and span 3 could give 4, 0, 7. Take stops at the block count
            // if span is larger.
            targetSequence.AddRange(Enumerable.Range(0, blocks.Count).OrderBy(_ => random.Next()).Take(span));

            yield return new WaitForSeconds((float)stageInfo.InterCueInterval);
            for (int i = 0; i < targetSequence.Count; ++i)
            {
                Debug.Log($"Corsi cue {i + 1}/{targetSequence.Count}: {blocks[targetSequence[i]].name}");
                Cue(targetSequence[i]);
                // Each cue step lasts CueDisplayTime plus InterCueInterval. With 1.0 and 0.5 and a
                // span of 3, the wait before responding is 0.5 + 3 × 1.5 = 5 s.
                yield return new WaitForSeconds(CueDisplayTime + (float)stageInfo.InterCueInterval);
            }

            inputSequence.Clear();
            inputTimes.Clear();
            // Response timing starts only after the last cue step, so cue time is excluded.
            trialStartTime = Epoch.Time;
            instructionText.text = "Tap the blocks in the same order, then press Done";
            SetBlocksInteractable(true);
            doneButton.gameObject.SetActive(true);
            state = State.Responding;
        }

        private void Cue(int blockIndex)
        {
            if (blocks[blockIndex].CurrentAnimalType == CorsiButtonController.StimulusType.Block)
                blocks[blockIndex].WholeBlockCue();
            else
                blocks[blockIndex].GoUpThenGoDown();
        }

        private void BlockClicked(int blockIndex)
        {
            // Taps during cueing, during the distractor or after the end are ignored.
            if (state != State.Responding)
                return;

            inputSequence.Add(blockIndex);
            inputTimes.Add(Epoch.Time);
            // Replays the cue on the tapped block as feedback.
            Cue(blockIndex);
        }

        private void DonePressed()
        {
            if (state != State.Responding)
                return;

            SetBlocksInteractable(false);
            doneButton.gameObject.SetActive(false);

            // Only isCorrect steers the task; the forward and backward flags are only logged.
            var (isCorrect, forwardCorrect, backwardCorrect) = CorrectnessChecker.CheckCorrectness(targetSequence, inputSequence);

            trialLog.LogJsonObject(new JsonObject()
            {
                { "Event", "Trial" },
                { "Trial", trialNumber },
                { "Span", span },
                { "Target", new JsonArray(targetSequence.Select(x => new JsonValue(x + 1))) },
                { "Response", new JsonArray(inputSequence.Select(x => new JsonValue(x + 1))) },
                { "ResponseTimes", new JsonArray(inputTimes.Select(x => new JsonValue(x))) },
                { "Correct", isCorrect },
                { "ForwardCorrect", forwardCorrect },
                { "BackwardCorrect", backwardCorrect },
                { "Time", trialStartTime }
            });

            // With span 2, a correct trial moves to span 3 and clears failures. With
            // AllowedFailures 2, two wrong trials in a row end the task at the same span.
            if (isCorrect)
            {
                correctTrials++;
                longestCorrectSpan = Mathf.Max(longestCorrectSpan, span);
                failures = 0;
                span++;
            }
            else
            {
                failures++;
            }

            // The distractor follows every trial, correct or not.
            if (stageInfo.Distractor)
                ShowDistractor();
            else
                NextTrialOrEnd();
        }

        private void ShowDistractor()
        {
            state = State.Distractor;
            // Dog or monkey with equal odds.
            distractorIsDog = random.Next(2) == 0;
            distractorCorrect = false;
            instructionText.text = stageInfo.DragEnabled ?
                "Drag the animal to its house" :
                "Tap the food this animal eats";

            // A drop hides the stimulus before its drag ends, so it is put back in its slot here.
            distractorStimulus.SetDragBool(true);
            distractorStimulus.CancelDrag();
            distractorStimulus.SetDragBool(stageInfo.DragEnabled);
            distractorStimulus.IsDog = distractorIsDog;
            distractorStimulus.SetStimulusSprite(distractorIsDog ? dogSprite : monkeySprite);
            distractorStimulus.gameObject.SetActive(true);
            distractorPanel.SetActive(true);
            Debug.Log("Corsi distractor: " + (distractorIsDog ? "Dog" : "Monkey"));
            // Reused as the distractor's start time for its log entry.
            trialStartTime = Epoch.Time;
        }

        /// <summary>
        /// May be called more than once. The last value before DistractorEnded is the one that
        /// counts.
        /// </summary>
        public void DistractorCorrectness(bool correct)
        {
            distractorCorrect = correct;
        }

        public void DistractorEnded()
        {
            // After the first call the state has moved on to Cueing or Done, so repeated end
            // events are ignored.
            if (state != State.Distractor)
                return;

            distractorPanel.SetActive(false);
            distractorCount++;
            if (distractorCorrect)
                distractorCorrectCount++;

            trialLog.LogJsonObject(new JsonObject()
            {
                { "Event", "Distractor" },
                { "Trial", trialNumber },
                { "Animal", distractorIsDog ? "Dog" : "Monkey" },
                { "Drag", stageInfo.DragEnabled },
                { "Correct", distractorCorrect },
                { "Time", trialStartTime },
                { "ResponseTime", Epoch.Time }
            });

            NextTrialOrEnd();
        }

        private void NextTrialOrEnd()
        {
            // The check runs after span has already grown. For example, with MaximumSpan 9 and 6
            // blocks, a correct trial at span 6 makes span 7 and ends the task.
            if (failures >= stageInfo.AllowedFailures || span > Mathf.Min(stageInfo.MaximumSpan, blocks.Count))
                EndTask();
            else
                StartCoroutine(RunTrial());
        }

        private void EndTask()
        {
            state = State.Done;
            // Writes one summary per task, stamped with the time PrepareAssessment ran.
            LogManager.GetBatteryLog().LogJsonObject("CorsiBlocks", taskStartTime, new JsonObject()
            {
                { "Span", longestCorrectSpan },
                { "Trials", trialNumber },
                { "CorrectTrials", correctTrials },
                { "Distractors", distractorCount },
                { "DistractorsCorrect", distractorCorrectCount }
            });

            // Shows 0 when no trial was correct.
            instructionText.text = $"Finished! Longest sequence: {longestCorrectSpan}";
            startButton.gameObject.SetActive(true);
            startButton.GetComponentInChildren<Text>().text = "Continue";
        }

        private void SetBlocksInteractable(bool interactable)
        {
            foreach (CorsiButtonController block in blocks)
            {
                block.GetComponent<Button>().interactable = interactable;
            }
        }

        public override void FocusLost()
        {
            // Stops a running cue sequence when the panel loses focus, then drops the trial log.
            StopAllCoroutines();
            trialLog = null;
        }
    }
}
