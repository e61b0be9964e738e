/*
 * Runs one dichotic sentences assessment as a per-frame state machine. BeginTask sets up the
 * assessment, stimulus renderer, adaptive algorithm and trial log, then requests the ITI state.
 * Each frame, Update checks the current state and writes any next state into newTaskState.
 * HandleTaskTransition then applies it once and does that state's entry work, such as building the
 * next stimulus, starting playback or enabling the response buttons. Button clicks go to
 * ResponseClicked, which collects one response per target, scores and logs the trial, and feeds
 * the algorithm. When the algorithm is done, outputs are logged and the battery advances, while
 * quitting forces a Menu transition that aborts the battery.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.UI.Panels;
using BGC.Utility;
using BGC.Core;
using BGC.IO;
using BGC.Users;
using BGC.UI.Dialogs;
using LightJson;
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Debugging;
using BGC.Scripting;
using Stimuli;
using BGC.MainMenu.Stimuli;
using BGC.Study.Logging;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;

public class DichoticSentencesTaskEngine : ModePanel
{
	#region Member Variables
	// Exposed member variables for linking in Unity
	[Header("Engine References")]
	[SerializeField] private RALNOFENClipPlayer clipPlayer;

	[Header("Task Displays")]
	[SerializeField] private Text ParameterDisplay;
	[SerializeField] private Text feedbackText;

	[Header("Control Elements")]
	[SerializeField] private Button[] taskButtons;
	[SerializeField] private Button quitButton;
	[SerializeField] private Button skipTrialButton;


	/// <summary>
	/// Set by ConfirmQuit. While true, Update skips its state logic, and HandleTaskTransition
	/// forces the Menu state and aborts the battery instead of advancing it.
	/// </summary>
	private bool quitting;

	private bool showParams;
	private bool showFeedback;

	/// <summary>
	/// When true, button labels are hidden at ITI entry and shown again only when responses are
	/// accepted.
	/// </summary>
	private bool maskSentences;

	private GeneralPartLog trialLog;

	/// <summary>
	/// Counts of scored trials for this run, written to the assessment log when the algorithm
	/// finishes.
	/// </summary>
	private int hits;
	private int misses;

	private AssessmentInfo assessment;
	private ISentenceTaskParameters sentenceTask;
	private IBinaryOutcomeAlgorithm algorithm;

	private StimulusCollectionRenderer stim;
	private DichoticSentencesRenderer dichoticSentencesStim;

	private GlobalRuntimeContext scriptContext;
	private IBGCStream stimulus;

	private int trialNum;

	/// <summary>
	/// Holds -1 until BeginTask or the first Stimulus entry sets it from Epoch.Time.
	/// </summary>
	private double taskStartTime = -1;
	private double presentationTime = -1;
	private string assessmentName = "";

	/// <summary>
	/// Passed to BuildSet at every ITI entry. Its single element matches ConstructSound(1) and the
	/// First() clip taken at Stimulus entry.
	/// </summary>
	private readonly bool[] trialSet = { true };
	/// <summary>
	/// Holds button indices in click order. It is cleared at both ITI and Stimulus entry, so it
	/// only ever holds the current trial's responses.
	/// </summary>
	private readonly List<int> taskResponses = new List<int>(2);
	private readonly List<double> taskResponseTimes = new List<double>(2);


	/// <summary>
	/// Indexed by button index in BeginTask, so taskButtons must not have more entries than this
	/// array or sentencesSP, or label setup throws.
	/// </summary>
	private readonly string[] sentencesEN = { "Agree with him only to find out", "Down by the time is real enough", "Go change your car color is red", "Women view men with green paper should", "Built the government with a force almost", "Small boat with a picture has become" };

	private readonly string[] sentencesSP = { "Que ignora el fin principal es lograr", "La puerta ancha para ser mas rápido", "Gusta mucho comer te da mucho para", "Cuarto golpe de estado y el campo", "Siempre y corre mucho mas bonito que", "Confianza en mi alma queda dentro de" };

	/// <summary>
	/// MAX is never a real state. It marks newTaskState as having no pending transition.
	/// </summary>
	public enum TaskState
	{
		Menu, Stimulus, AwaitingResponse, Feedback, ITI,
		AwaitingStimulus,
		MAX
	}

	private TaskState taskState;

	private TaskState newTaskState;

	/// <summary>
	/// Absolute Time.time deadline, shared by the ITI and Feedback states.
	/// </summary>
	private float stateTimer;
	#endregion Member Variables

	private void Awake()
	{
		taskState = TaskState.Menu;
		newTaskState = TaskState.MAX;
		trialNum = 0;

		quitButton.onClick.AddListener(QuitButtonPressed);
		skipTrialButton.onClick.AddListener(SkipTrialPressed);
		for (int i = 0; i < taskButtons.Length; i++)
		{
			// Copies the loop variable so each listener keeps its own index. The for-loop variable
			// is shared, so capturing i would hand every button taskButtons.Length.
			int buttonIndex = i;
			taskButtons[i].onClick.AddListener(() => ResponseClicked(buttonIndex));
		}

		if (PlayerData.GlobalData.IsLocked)
		{
			quitButton.gameObject.SetActive(false);
		}
	}


	void Update()
	{
		if (quitting || newTaskState != TaskState.MAX)
		{
			HandleTaskTransition();
			return;
		}

		switch (taskState)
		{
			case TaskState.ITI:
				{
					//	Wait for ITI to end
					if (Time.time <= stateTimer) break;

					// Checked only after the ITI delay has passed, so the final trial's ITI still
					// plays out before the assessment is logged.
					if (algorithm.IsDone())
					{
						//	End the current Assessment
						var outputList = assessment.PopulateOutputs(scriptContext);
						var logData = new JsonObject
						{
							["Hits"] = hits,
							["Misses"] = misses
						};

						LogManager.LogAssessment(
							assessmentName, taskStartTime, outputList,
							scriptContext.Serialize(), logData);

						PlayerData.Save();

						newTaskState = TaskState.Menu;

						// Kill the background noise
						PreBuiltNoise.ContinuousClipPlayer.Stop();
					}
					else
					{
						if (stim.AllSoundsReady)
						{
							// A non-empty errorReport ends the run. If cachedExceptions is
							// non-empty but there is no report, no transition is set and the state
							// stays ITI, so this is re-checked every frame.
							if (!string.IsNullOrEmpty(stim.errorReport))
							{
								// Sets quitting, so the next Update goes straight to the Menu
								// transition and aborts the battery.
								ConfirmQuit();

								ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
								stim.errorReport = null;
							}
							else if (stim.cachedExceptions.Count == 0)
							{
								newTaskState = TaskState.Stimulus;
							}
						}
						else
						{
							// The clip requested at ITI entry is not ready yet, so polling
							// continues in AwaitingStimulus without re-entering ITI.
							newTaskState = TaskState.AwaitingStimulus;
						}
					}

					break;
				}

			case TaskState.AwaitingStimulus:
				{
					if (stim.AllSoundsReady)
					{
						if (!string.IsNullOrEmpty(stim.errorReport))
						{
							ConfirmQuit();

							ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
							stim.errorReport = null;
						}
						else if (stim.cachedExceptions.Count == 0)
						{
							newTaskState = TaskState.Stimulus;
						}
					}
					break;
				}


			// Stimulus Playing
			case TaskState.Stimulus:
				{
					//	Wait for the stimulus to finish
					if (clipPlayer.IsPlaying) break;

					//	Switch state
					newTaskState = TaskState.AwaitingResponse;
					break;
				}

			// Awaiting Response
			case TaskState.AwaitingResponse:
				{	
					//	All responses received
					int numTargets = dichoticSentencesStim.GetTargets().Count();
					// ResponseClicked usually schedules ITI or Feedback itself on the last
					// response. That pending state is applied at the top of Update, before this
					// case is reached.
					if (taskResponses.Count != numTargets) break;

					//	Switch state
					newTaskState = TaskState.ITI;
					break;
				}
			

			// Feedback
			case TaskState.Feedback:
				{
					//	Wait for Feedback to end
					if (Time.time <= stateTimer) break;

					//	Transition to Inter-Trial Interval
					feedbackText.gameObject.SetActive(false);
					newTaskState = TaskState.ITI;

					break;
				}

			// Menu
			case TaskState.Menu:
				break;

			default:
				{
					Debug.LogError($"Unexpected TaskState: {taskState}");
					break;
				}
		}

		if (newTaskState != TaskState.MAX)
		{
			HandleTaskTransition();
		}
	}


	public void HandleTaskTransition()
	{
		// Quitting overrides whatever transition was requested.
		if (quitting)
		{
			newTaskState = TaskState.Menu;
		}

		switch (newTaskState)
		{
			// Ends the task
			case TaskState.Menu:
				{
					int i;

					for (i = 0; i < taskButtons.Length; i++)
					{
						taskButtons[i].interactable = false;
					}

					// Handoff Data
					taskState = newTaskState;
					newTaskState = TaskState.MAX;

					// The quit path returns before clearing the skip flag and before
					// AdvanceBatteryStage, so the battery is aborted rather than moved on.
					if (quitting)
					{
						quitting = false;
						BatteryManager.AbortBattery();
						return;
					}

					DSITask task = assessment.TaskConfiguration as DSITask;
					// A normal completion clears any skip flag set by SkipTrialPressed.
					if (task != null) task.SkipCheckType.SetSkipPressed(false);

					BatteryManager.AdvanceBatteryStage();
					return;
				}

			// Start Inter-Trial Interval
			// Prepare Stimulus
			case TaskState.ITI:
				{
					// The next clip is built at the start of the ITI so it can finish while the
					// interval runs. Update later checks AllSoundsReady.
					stim.BuildSet(trialSet);
					// For example, with Time.time at 10.0 and an InterTrialInterval of 1.5, the
					// ITI case waits until Time.time exceeds 11.5.
					stateTimer = Time.time + sentenceTask.InterTrialInterval;

					taskResponses.Clear();
					taskResponseTimes.Clear();

					for (int i = 0; i < taskButtons.Length; i++)
					{
						// Clear Buttons
						taskButtons[i].interactable = false;
						if (maskSentences)
						{
							taskButtons[i].GetComponentInChildren<Text>().enabled = false;
						}
					}

					if (showParams)
						ParameterDisplay.text = assessment.GetControlledParameterDisplay();

					break;
				}

			case TaskState.Stimulus:
				{
					// Play the Stimulus

					//Set window to capture response time for response button presses
					presentationTime = Epoch.Time;

					taskResponses.Clear();
					taskResponseTimes.Clear();

					stimulus = stim.GetClips().First();
					clipPlayer.PlayStream(stimulus);

					break;
				}

			// Await Response
			case TaskState.AwaitingResponse:
				for (int i = 0; i < taskButtons.Length; i++)
				{
					// Activate Buttons
					taskButtons[i].interactable = true;
					if (maskSentences)
					{
						taskButtons[i].GetComponentInChildren<Text>().enabled = true;
					}
				}
				break;

			// Nothing to do on entry, because ResponseClicked has already shown the text and set
			// stateTimer.
			case TaskState.Feedback:
				{
					break;
				}

			case TaskState.AwaitingStimulus:
				{
					break;
				}

			default:
				{
					Debug.LogError($"Unexpected TaskState: {newTaskState}");
					break;
				}
		}

		// Handoff Data
		taskState = newTaskState;
		newTaskState = TaskState.MAX;
	}


	/// <summary>
	/// Must run before Update has any state to drive. It leaves newTaskState at ITI, which the next
	/// frame applies.
	/// </summary>
	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;
		assessment = assessmentInfo.Clone();

		assessment.InitializeParameters(scriptContext);
		assessment.PopulateScriptContextOutputs(scriptContext);

		sentenceTask = assessment.TaskConfiguration as ISentenceTaskParameters;

		// On the wrong configuration type, the state stays Menu and the battery advances only
		// after the dialog is closed.
		if (sentenceTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure", "DichoticSentencesTask received inappropriate Stimulus type.  Report to developer.", response =>
			{
				BatteryManager.AdvanceBatteryStage();
			});
			return;
		}

		stim = assessment.StimulusCollection.ConstructSound(1);
		dichoticSentencesStim = stim.GetDSIRenderer();


		assessment.InitializeScripts(scriptContext);

		algorithm = sentenceTask.GetAlgorithm();
		algorithm.Initialize(0.06666666666666667);
		assessment.InitializeAssessment();
		trialNum = 0;


		hits = 0;
		misses = 0;

		taskStartTime = Epoch.Time;

		assessmentName = assessment.Name;
		if (string.IsNullOrEmpty(assessmentName))
		{
			// For example, stimulus titles "A" and "B" give "Custom_A_B" before sanitizing.
			assessmentName = $"Custom_{string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle))}";
		}
		assessmentName = FilePath.SanitizeForFilename(assessmentName, defaultValue:"CustomAssessment");

		trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.DSI, assessment, scriptContext.Serialize());

		maskSentences = sentenceTask.MaskSentences;

		newTaskState = TaskState.ITI;

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

		ParameterDisplay.gameObject.SetActive(showParams);
		if (showParams)
		{
			ParameterDisplay.text = assessment.GetControlledParameterDisplay();
		}

		for (int i = 0; i < taskButtons.Length; i++)
		{
			taskButtons[i].interactable = false;
			taskButtons[i].GetComponentInChildren<Text>().enabled = !maskSentences;

			// Any language other than English gets the Spanish labels.
			if (dichoticSentencesStim.GetSelectedLanguage() == SentenceLanguage.English)
				taskButtons[i].GetComponentInChildren<Text>().text = sentencesEN[i];

			else
				taskButtons[i].GetComponentInChildren<Text>().text = sentencesSP[i];
		}

		feedbackText.gameObject.SetActive(false);

		// Manage skip button based on DSI Task check
		DSITask task = assessmentInfo.TaskConfiguration as DSITask;
		// For non-DSITask configurations, the skip button's visibility is left as it was.
		if (task != null)
		{
			skipTrialButton.gameObject.SetActive(task.SkipCheckType.ShowSkipButton);
		}
	}

	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel,
			"Confirm Quit", "Are you sure you want to quit the current battery?", response =>
			{
				switch (response)
				{
					case ModalDialog.Response.OK:
						ConfirmQuit();
						break;
					case ModalDialog.Response.Cancel:
						break;
					default:
						Debug.LogError($"Unexpected ModalDialog.Response: {response}");
						break;
				}
			});
	}

	private void ConfirmQuit()
	{
		//	Stop binaural stimuli
		clipPlayer.Stop(false);

		// Kill the background noise
		PreBuiltNoise.ContinuousClipPlayer.Stop();

		//	Announce end to menu
		quitting = true;
	}

	/// <summary>
	/// Confirming advances the battery directly without changing taskState or writing an assessment
	/// log entry. The skip flag stays set until a normal Menu transition clears it.
	/// </summary>
	private void SkipTrialPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel,
		"Confirm Skip Task", "Are you sure you want to skip the current task?", response =>
		{
			switch (response)
			{
				case ModalDialog.Response.OK:

					DSITask task = assessment.TaskConfiguration as DSITask;
					if (task != null) task.SkipCheckType.SetSkipPressed(true);

					BatteryManager.AdvanceBatteryStage();
					break;
				case ModalDialog.Response.Cancel:
					break;
				default:
					Debug.LogError($"Unexpected ModalDialog.Response: {response}");
					break;
			}
		});
	}


	/// <summary>
	/// sentence is a button index. Disabling the clicked button stops the same sentence from being
	/// chosen twice in one trial.
	/// </summary>
	public void ResponseClicked(int sentence)
	{
		// Stop the stimulus
		clipPlayer.Stop(false);

		//Track response and disable clicked button
		taskResponses.Add(sentence);
		taskResponseTimes.Add(Epoch.Time);
		taskButtons[sentence].interactable = false;

		int numTargets = dichoticSentencesStim.GetTargets().Count();

		// Scoring waits for one response per target. For example, with two targets, the first
		// click is only recorded and the second triggers scoring.
		if (taskResponses.Count != numTargets) return;

		// Correctness comes from the whole ordered response list, not from each click.
		bool correctTarget = dichoticSentencesStim.VerifyTargets(taskResponses);

		if (correctTarget)
		{
			hits++;
		}
		else
		{
			misses++;
		}

		trialLog.LogJsonObject(new JsonObject()
		{
			{ "Trial", trialNum },
			{ "Targets", dichoticSentencesStim.GetTargets().ToList().ToJsonArray() },
			{ "Responses", taskResponses.ToJsonArray() },
			{ "CorrectResponse", correctTarget },
			{ "PresentationTime", presentationTime },
			{ "ResponseTimes", taskResponseTimes.ToJsonArray(x => x) },
			{ "Parameters", assessment.GetLoggedParameters() }
		});

		// The algorithm result is submitted after logging, so the logged Parameters reflect the
		// values used for this trial.
		algorithm.SubmitTrialResult(correctTarget);

		if (showFeedback)
		{
			//	Feedback state
			feedbackText.gameObject.SetActive(true);
			feedbackText.text = correctTarget ? "Correct" : "Incorrect";
			// For example, with a FeedbackDuration of 2 at Time.time 30, the text stays up until
			// Time.time passes 32, and then ITI begins.
			stateTimer = Time.time + sentenceTask.FeedbackDuration;
			newTaskState = TaskState.Feedback;
		}
		else
		{
			//	Play the next Trial
			newTaskState = TaskState.ITI;
		}

		// Incremented after logging, so the first trial is logged as Trial 0.
		trialNum++;
	}

	public override void FocusAcquired()
	{

	}

	/// <summary>
	/// Stops audio, cleans up the assessment and drops per-run references. BeginTask must run again
	/// before another assessment can start.
	/// </summary>
	public override void FocusLost()
	{
		clipPlayer.Clear();
		PreBuiltNoise.ContinuousClipPlayer.Clear();

		assessment.Cleanup();

		trialLog = null;
		stimulus = null;
		stim = null;
		assessment = null;
		algorithm = null;
		sentenceTask = null;
	}
}
