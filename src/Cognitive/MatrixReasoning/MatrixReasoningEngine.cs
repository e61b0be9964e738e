/*
 * Runs one matrix reasoning session as a UI panel: instruction screens, an optional practice round
 * with feedback, a timed assessment, then scoring and logging. Control moves through currentStage,
 * which AdvanceStage steps forward one Stage value at a time; it skips stages by presetting the
 * value just before the increment. Play loads the problems for the current stage from
 * matrixAssets, and DisplayIndex draws one problem at the position currentIndex. selectionList
 * holds one chosen answer per position (-1 for none), and datasetList maps each position to a
 * dataset index. Next, Previous, MatrixButtonClicked, LogAction and Submit all share these lists.
 */
using System.Collections.Generic;

using BGC.IO;

using UnityEngine;
using UnityEngine.UI;

using BGC.UI.Panels;
using BGC.UI.Dialogs;

using BGC.Parameters;
using BGC.Scripting;
using BGC.Users;

namespace Cognitive.MatrixReasoning
{
    public partial class MatrixReasoningEngine
        : ModePanel
    {
        /// <summary>
        /// The member order is the flow order, because AdvanceStage moves forward with
        /// ++currentStage. Reordering or inserting members changes which screen follows which.
        /// </summary>
        public enum Stage
        {
            None,
            Tutorial_1,
            Tutorial_2,
            Tutorial_3,
            Tutorial_4,
            Tutorial_5,
            Tutorial_6,
            Practice,
            Assessment,
            Done
        }

        /// <summary>
        /// Each member's integer value indexes problemSetNames, so both lists must keep the same
        /// order. MAX has no file. IsUCMRTsDataset compares against UCMRTs_A, so every member
        /// declared from UCMRTs_A on counts as UCMRTs.
        /// </summary>
        public enum ProblemSet
        {
            A,
            B,
            C,
            D,
            UCMRTs_A,
            UCMRTs_B,
            UCMRTs_C,
            WIRCS_A,
            WIRCS_B,
            WIRCS_C,
            WIRCS_D,
            RAVENS_AX,
            RAVENS_AY,
            RAVENS_BX,
            RAVENS_BY,
            RAVENS_C,
            RAVENS_DX,
            RAVENS_DY,
            MAX
        }

        /// <summary>
        /// These are the practice problem files that Play chooses between. Set C is used for
        /// UCMRTs-range forms, set B for the remedial retry, and set A otherwise.
        /// </summary>
        const string tutorialSetA = "TutSet1.txt";
        const string tutorialSetB = "TutSet2.txt";
        const string tutorialSetC = "TutSet3.txt";

        [HeaderAttribute("Engine References")]
        [SerializeField]
        private AssessmentTimer assessmentTimer = null;

        [SerializeField]
        private MatrixReasoningStats statsPanel = null;

        [SerializeField]
        private MatrixPanel matrixPanel = null;

        [SerializeField]
        private MatrixPanel responsePanel = null;

        [SerializeField]
        private MatrixReasoningAssets matrixAssets = null;

        [HeaderAttribute("UI Elements")]
        [SerializeField]
        private Button nextButton = null;

        [SerializeField]
        private Button previousButton = null;

        [SerializeField]
        private Text countText = null;

        [SerializeField]
        private Text explanationText = null;

        [HeaderAttribute("Prefabs")]
        [SerializeField]
        private GameObject matrixButtonPrefab = null;

        /// <summary>
        /// PrepareMRAssessment overwrites this default from AssessmentTime. It is passed to the
        /// timer when the assessment starts, and GetTaskDuration turns it into minutes, so 600
        /// gives 10.0.
        /// </summary>
        private int duration = 600; // in seconds
        private int currentIndex = 0;
        /// <summary>
        /// Holds one entry per trial of the current stage: -1 means unanswered, otherwise it holds
        /// the index last passed to MatrixButtonClicked. It is indexed by position, not by dataset
        /// index.
        /// </summary>
        private List<int> selectionList = new List<int>();
        /// <summary>
        /// Set at the end of Play, after the first problem is drawn. Submit passes it to the
        /// battery log alongside the scores.
        /// </summary>
        private double assessmentStartTime = -1;
        /// <summary>
        /// Set when a wrong practice answer is replaced by the correct one. While it is set,
        /// tapping the already-selected answer keeps it selected instead of clearing it.
        /// DisplayIndex and any tap on a different answer reset it.
        /// </summary>
        private bool incorrectAnswerOverride = false;
        /// <summary>
        /// Play resets this count and Next increments it for each practice answer that differs from
        /// the key, including an unanswered one. AdvanceStage starts a single remedial retry only
        /// if the count is strictly greater than tutorialAllowedErrors: with 3 allowed, 4 errors
        /// trigger the retry and 3 do not.
        /// </summary>
        private int tutorialIncorrectCount = 0;
        private int tutorialAllowedErrors = 3;
        /// <summary>
        /// True during the one remedial practice retry, so Play loads tutorialSetB and the
        /// instructions screen can show the retry wording. It is cleared on focus and whenever a
        /// Practice stage is entered.
        /// </summary>
        private bool remedialTutorial = false;
        /// <summary>
        /// Dataset indices for the trials in play order, taken from matrixAssets after loading.
        /// They select sprites, answer keys and explanation texts, while selectionList is addressed
        /// by position.
        /// </summary>
        List<int> datasetList = new List<int>();
        GeneralPartLog trialLog = null;

        public ConfigurationOptions Configuration
        {
            get { return configuration; }
        }
        private ConfigurationOptions configuration;

        /// <summary>
        /// This array is indexed by (int)formNumber and must line up with the ProblemSet members
        /// before MAX; there are 18 files for 18 sets.
        /// </summary>
        private readonly string[] problemSetNames =
        {
            "MSetA.txt",
            "MSetB.txt",
            "MSetC.txt",
            "MSetD.txt",
            "UCMRTsSetA.txt",
            "UCMRTsSetB.txt",
            "UCMRTsSetC.txt",
            "WSetA.txt",
            "WSetB.txt",
            "WSetC.txt",
            "WSetD.txt",
            "RavensSetAX.txt",
            "RavensSetAY.txt",
            "RavensSetBX.txt",
            "RavensSetBY.txt",
            "RavensSetC.txt",
            "RavensSetDX.txt",
            "RavensSetDY.txt"
        };
        /// <summary>
        /// Holds the file name last loaded into matrixAssets. Submit records it in the battery log,
        /// and GetNumberOfTrials overwrites it.
        /// </summary>
        private string problemSet = "";
        string trials;
        string practiceTrials;
        bool showTutorial = true;
        bool showPractice;
        bool showEndScreen;
        Sprite[] tutorialImages = null;

        private bool showingExplanation = false;
        private bool showScore;
        private ProblemSet formNumber = ProblemSet.A;
        private GlobalRuntimeContext scriptContext = null;
        private Stage currentStage = Stage.None;

        void Awake()
        {
            nextButton.onClick.AddListener(Next);
            previousButton.onClick.AddListener(Previous);
        }

        /// <summary>
        /// Both grids use the smaller of the two requested button sizes, so problem cells and
        /// answer cells match. For example, requests of 120 and 90 give 90 for both. Only the
        /// response panel gets this engine through SetUpButtons.
        /// </summary>
        void Start()
        {
            // find the max size we can use for both panels
            float panelButtonSize = Mathf.Min(
                matrixPanel.GetRequestedSize(3, 3),
                responsePanel.GetRequestedSize(4, 2)
                );

            // prepare both panels the same way
            matrixPanel.PreparePanel(3, 3, panelButtonSize, false, matrixButtonPrefab);
            responsePanel.PreparePanel(4, 2, panelButtonSize, true, matrixButtonPrefab);
            responsePanel.SetUpButtons(this);
        }

        /// <summary>
        /// Fetches the configuration first, because the instruction screen shown by AdvanceStage
        /// and the Previous caption both need it.
        /// </summary>
        public override void FocusAcquired()
        {
            ApplyConfiguration();

            assessmentTimer.SetTimerVisible(false);
            selectionList.Clear();
            remedialTutorial = false;

            // we need to load the tutorial textures
            if (tutorialImages == null)
            {
                // These four images back GetExampleImage for Tutorial_3 through Tutorial_6, in
                // this order.
                var imageURLs = new List<string>() { "MR1", "MR2", "MR3", "MR4" };

                tutorialImages = new Sprite[imageURLs.Count];

                for (int i = 0; i < imageURLs.Count; ++i)
                {
                    Texture2D texture = LoadPNG(DataManagement.PathForDataFile("Modules/MRTutorial", imageURLs[i] + ".png", true));

                    if (texture == null)
                    {
                        texture = LoadPNG(DataManagement.PathForDataFile("Modules/MatrixReasoning", imageURLs[i] + ".png", true));
                    }

                    if (texture == null)
                    {
                        Debug.Log("Skipping assetname: " + imageURLs[i]);
                    }
                    else
                        tutorialImages[i] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                }
            }

            // From None, AdvanceStage has no skip case, so it lands on Tutorial_1 and shows its
            // instructions.
            currentStage = Stage.None;
            AdvanceStage();
        }

        public override void FocusLost()
        {
            selectionList.Clear();
            scriptContext = null;
            trialLog = null;
        }

        /// <summary>
        /// Must run before Play (MenuManager calls it just after FocusAcquired): it supplies the trial
        /// lists, duration and flags, and creates the trialLog that LogAction writes to.
        /// </summary>
        public void PrepareMRAssessment(Stimuli.MatrixReasoningStageInfo matrixReasoningStageInfo, GlobalRuntimeContext runtimeContext)
        {
            matrixReasoningStageInfo.InitializeParameters(runtimeContext);

            scriptContext = runtimeContext;
            this.showTutorial = matrixReasoningStageInfo.ShowTutorial;
            this.showScore = matrixReasoningStageInfo.ShowEndingScore;
            this.formNumber = (ProblemSet)matrixReasoningStageInfo.FormNumber;
            tutorialAllowedErrors = matrixReasoningStageInfo.TutorialAllowedErrors;
            showPractice = matrixReasoningStageInfo.ShowPractice;
            trials = matrixReasoningStageInfo.Trials;
            practiceTrials = matrixReasoningStageInfo.PracticeTrials;
            duration = matrixReasoningStageInfo.AssessmentTime;
            showPractice = matrixReasoningStageInfo.ShowPractice;
            showEndScreen = matrixReasoningStageInfo.ShowEndScreen;
            trialLog = LogManager.CreateGeneralLog("MatrixReasoningLog", matrixReasoningStageInfo.Serialize(), runtimeContext.Serialize(), null);
            // FocusAcquired ran first and showed the opening screen with the default duration.
            statsPanel.DisplayInstructions(currentStage, remedialTutorial);
        }

        /// <summary>
        /// Leaves the current screen. From None it moves to the first tutorial, from Done it saves
        /// and moves the battery on, and from tutorial stages it only advances. Practice and
        /// Assessment load their problems and show the first one.
        /// </summary>
        public void Play()
        {
            if (currentStage == Stage.None)
            {
                AdvanceStage();
                return;
            }
            else if (currentStage == Stage.Done)
            {
                PlayerData.Save();
                BatteryManager.AdvanceBatteryStage();
                return;
            }

            // The error count restarts here, so a remedial practice round is judged only on its
            // own errors.
            tutorialIncorrectCount = 0;
            countText.gameObject.SetActive((currentStage == Stage.Assessment));

            switch (currentStage)
            {
                case Stage.Tutorial_1:
                case Stage.Tutorial_2:
                case Stage.Tutorial_3:
                case Stage.Tutorial_4:
                case Stage.Tutorial_5:
                case Stage.Tutorial_6:
                    AdvanceStage();
                    return;

                case Stage.Practice:
                    showingExplanation = false;
                    // The UCMRTs check comes first, so a remedial retry on a UCMRTs-range form
                    // still uses tutorialSetC.
                    if (IsUCMRTsDataset())
                        problemSet = tutorialSetC;
                    else if (remedialTutorial) problemSet = tutorialSetB;
                    else problemSet = tutorialSetA;

                    matrixAssets.PrepareTestData(problemSet, practiceTrials);

                    break;
                case Stage.Assessment:
                    problemSet = problemSetNames[(int)formNumber];
                    matrixAssets.PrepareTestData(problemSet, trials);

                    // The timer calls Submit when time runs out. Submit kills the timer itself, so
                    // a confirmed manual submit also stops it.
                    assessmentTimer.StartTimer(duration, Submit);
                    break;

                default:
                    Debug.LogError(string.Format("TaskStage Unsupported: {0}", currentStage));
                    break;
            }

            selectionList.Clear();

            int trialCount = matrixAssets.GetTrialCount();
            datasetList = matrixAssets.GetCustomTrialList();
            // Every trial starts unanswered, so anything left untouched at Submit counts as no
            // response.
            for (int i = 0; i < trialCount; ++i)
                selectionList.Add(-1);

            DisplayIndex(0);

            assessmentStartTime = BGC.Utility.Epoch.Time;
        }

        /// <summary>
        /// Records the current position's response and answer key. navigationDirection is 1 for
        /// Next and Submit, -1 for Previous and 0 for an answer tap. This depends on trialLog
        /// having been created by PrepareMRAssessment.
        /// </summary>
        void LogAction(int navigationDirection)
        {
            trialLog.LogJsonObject(new LightJson.JsonObject()
            {
                { "Stage", currentStage.ToString() },
                    { "ProblemNumber", currentIndex },
                    { "CurrentResponse", selectionList[currentIndex] },
                    { "CorrectResponse", matrixAssets.GetAnswerIndex(datasetList[currentIndex]) },
                    { "NavDirection", navigationDirection },
                    { "Time", BGC.Utility.Epoch.Time }
            });
        }

        /// <summary>
        /// Scores every position by comparing selectionList with the answer key of its dataset
        /// index. For example, selections [2, -1, 5] against answers [2, 3, 4] give 1 hit, 1 no
        /// response and 1 miss. It then shows the scores or the end screen, and AdvanceStage moves
        /// Assessment to Done.
        /// </summary>
        void Submit()
        {
            assessmentTimer.KillTimer();

            int hits = 0;
            int misses = 0;
            int noResponses = 0;

            for (int i = 0; i < datasetList.Count; ++i)
            {
                Debug.Log(string.Format("index number: {0}, response: {1}, answer: {2}", i, selectionList[i], matrixAssets.GetAnswerIndex(datasetList[i])));
                if (selectionList[i] == -1)
                {
                    noResponses++;
                }
                else if (matrixAssets.GetAnswerIndex(datasetList[i]) == selectionList[i])
                {
                    hits++;
                }
                else
                {
                    misses++;
                }
            }
            LogAction(1);
            LogManager.GetBatteryLog().LogJsonObject(
                "MatrixReasoning",
                assessmentStartTime,
                new LightJson.JsonObject()
                {
                    {"ProblemSet",problemSet },
                        {"Hits",hits },
                        {"Misses",misses },
                        {"NoResponses",noResponses },
                });

            if (showScore)
            {
                statsPanel.DisplayStats(hits, misses, noResponses);
            }
            else
            {
                statsPanel.DisplayEnd();
            }

            AdvanceStage();
        }

        /// <summary>
        /// In Practice each problem takes two presses. The first reveals the explanation,
        /// highlights the key and any wrong pick, counts an error and writes the correct answer
        /// into selectionList. The second hides the explanation and moves on. In Assessment each
        /// press moves forward, with a confirmation dialog on the last problem.
        /// </summary>
        void Next()
        {
            switch (currentStage)
            {
                case Stage.Practice:
                    {
                        LogAction(1);

                        if (!showingExplanation)
                        {
                            showingExplanation = true;
                            // The caption switches to Next while the explanation is visible.
                            // DisplayIndex sets it back to SubmitButton for the following practice
                            // problem.
                            nextButton.GetComponentInChildren<Text>().text = Configuration.NextButton;
                            explanationText.text = GetExplanationText(datasetList[currentIndex]);
                            explanationText.gameObject.SetActive(true);

                            if (selectionList[currentIndex] == matrixAssets.GetAnswerIndex(datasetList[currentIndex]))
                            {
                                responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(datasetList[currentIndex]), -1);
                            }
                            else
                            {
                                tutorialIncorrectCount++;
                                responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(datasetList[currentIndex]), selectionList[currentIndex]);
                                selectionList[currentIndex] = matrixAssets.GetAnswerIndex(datasetList[currentIndex]);
                                incorrectAnswerOverride = true;
                            }
                        }
                        else
                        {
                            explanationText.gameObject.SetActive(false);
                            showingExplanation = false;

                            if (currentIndex == datasetList.Count - 1)
                            {
                                // After the last practice problem this either starts the remedial
                                // retry or moves on to Assessment, depending on
                                // tutorialIncorrectCount.
                                AdvanceStage();
                            }
                            else
                            {
                                DisplayIndex(currentIndex + 1);
                            }
                        }

                    }
                    break;
                case Stage.Assessment:
                    {
                        LogAction(1);

                        if (currentIndex == datasetList.Count - 1)
                        {
                            ModalDialog.ShowCustomSimpleModal(
                                Configuration.SubmitButton,
                                Configuration.SubmitConfirmation,
                                Configuration.SubmitButton,
                                Configuration.CancelButton,
                                null,
                                (response) =>
                                {
                                    switch (response)
                                    {
                                        // The timer may have submitted while this dialog was open.
                                        case ModalDialog.Response.Ok: if (currentStage == Stage.Assessment) Submit(); break;
                                        case ModalDialog.Response.Cancel: break;
                                        default: throw new System.Exception(string.Format("Unexpected Reponse: {0}", response));
                                    }
                                }
                                );
                        }
                        else
                        {
                            DisplayIndex(currentIndex + 1);
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// DisplayIndex disables this button at position 0 and throughout Practice, and the index
        /// reaches -1 only if that setting is bypassed.
        /// </summary>
        void Previous()
        {
            LogAction(-1);
            DisplayIndex(currentIndex - 1);
        }

        /// <summary>
        /// Shows the problem at a position: it sets the captions, draws the 3 by 3 problem and the
        /// 8 choices, restores the saved selection and updates the counter. The matrix asset lookup
        /// receives the loop variables in the opposite order from the panel call. Choice cell (i,
        /// j) shows choice i * 2 + j, so (1, 0) shows choice 2 and (3, 1) shows choice 7.
        /// </summary>
        void DisplayIndex(int index)
        {
            currentIndex = index;

            // Previous stays disabled during practice, because practice answers are corrected in
            // place and must not be revisited.
            previousButton.interactable = ((currentIndex != 0) && (currentStage != Stage.Practice));

            if (currentStage == Stage.Practice)
            {
                nextButton.GetComponentInChildren<Text>().text = Configuration.SubmitButton;
            }
            else if (currentIndex < datasetList.Count - 1)
            {
                nextButton.GetComponentInChildren<Text>().text = Configuration.NextButton;
            }
            else
            {
                nextButton.GetComponentInChildren<Text>().text = Configuration.SubmitButton;
            }

            incorrectAnswerOverride = false;
            for (int x = 0; x < 3; ++x)
            {
                for (int y = 0; y < 3; ++y)
                {
                    matrixPanel.SetImage(x, y, matrixAssets.GetSprite(datasetList[index], y, x));
                }
            }

            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    responsePanel.SetImage(i, j, matrixAssets.GetChoiceSprite(datasetList[index], i * 2 + j));
                }
            }

            responsePanel.UpdateSelection(selectionList[index]);

            // The counter is 1-based, so position 11 of 12 trials reads "12/12"; it is only
            // visible during Assessment.
            countText.text = string.Format("{0}/{1}", currentIndex + 1, datasetList.Count);
        }

        /// <summary>
        /// Tapping a new answer selects it, and tapping the selected answer again clears it to -1.
        /// For example, with 3 selected, a tap on 3 gives -1 and a tap on 5 gives 5. After a
        /// practice correction the override keeps a tap on the corrected answer from clearing it.
        /// </summary>
        public void MatrixButtonClicked(int index)
        {
            if ((selectionList[currentIndex] == index) && !incorrectAnswerOverride)
            {
                selectionList[currentIndex] = -1;
            }
            else
            {
                selectionList[currentIndex] = index;
                incorrectAnswerOverride = false;
            }

            responsePanel.UpdateSelection(selectionList[currentIndex]);
            LogAction(0);
        }

        /// <summary>
        /// The first switch looks at the stage being left and may preset currentStage, so the
        /// increment lands further ahead. Without the tutorial, Tutorial_1 jumps to Practice, or to
        /// Assessment when practice is also off. Without practice, Tutorial_5 jumps to Assessment
        /// and skips Tutorial_6. Too many practice errors redisplay the Practice instructions once,
        /// without advancing.
        /// </summary>
        void AdvanceStage()
        {
            if (currentStage == Stage.Done)
                return;

            switch (currentStage)//skip-ahead stages
            {
                case Stage.Tutorial_1:
                    if (!showTutorial && !showPractice)
                    {
                        currentStage = Stage.Practice;//skip to assessment
                    }
                    else if (!showTutorial)
                        currentStage = Stage.Tutorial_6;
                    break;
                case Stage.Practice:
                    if (!remedialTutorial && tutorialIncorrectCount > tutorialAllowedErrors)
                    {

                        remedialTutorial = true;
                        statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                        // Returning here keeps currentStage at Practice, so the next Play reloads
                        // practice problems with remedialTutorial set. Because remedialTutorial is
                        // then true, the retry can happen only once.
                        return;
                    }
                    break;
                case Stage.Tutorial_5:
                    if (!showPractice)
                        currentStage = Stage.Practice;
                    break;
            }

            ++currentStage;

            switch (currentStage)
            {
                case Stage.Tutorial_1:
                case Stage.Tutorial_2:
                case Stage.Tutorial_3:
                case Stage.Tutorial_4:
                case Stage.Tutorial_5:
                case Stage.Tutorial_6:
                    {
                        statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                        break;
                    }

                case Stage.Practice:
                    {
                        // Entering Practice clears the remedial flag, so the retry is offered
                        // again only on a fresh pass through the stages.
                        remedialTutorial = false;
                        statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                        break;

                    }

                case Stage.Assessment:
                    statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                    break;
                case Stage.Done:
                    // With no end screen the battery moves on at once. Otherwise the stats or end
                    // panel stays up until Play is called at Done.
                    if (!showEndScreen)
                        BatteryManager.AdvanceBatteryStage();
                    break;
                default:
                    Debug.LogError(string.Format("Unsupported Stage: {0}", currentStage));
                    break;
            }

        }

        /// <summary>
        /// Only Tutorial_3 through Tutorial_6 have images, mapped to slots 0 through 3. Any other
        /// stage logs an error and returns null.
        /// </summary>
        public Sprite GetExampleImage(Stage stage)
        {
            switch (stage)
            {
                case Stage.Tutorial_3: return tutorialImages[0];
                case Stage.Tutorial_4: return tutorialImages[1];
                case Stage.Tutorial_5: return tutorialImages[2];
                case Stage.Tutorial_6: return tutorialImages[3];
                default: Debug.LogError(string.Format("Unsupported Stage: {0}", stage)); return null;
            }
        }

        /// <summary>
        /// The argument is a dataset index, not a position. Only indices 0 through 5 have text, and
        /// any other index logs an error and returns "Err".
        /// </summary>
        private string GetExplanationText(int index)
        {
            switch (index)
            {
                case 0: return Configuration.ExplanationText1;
                case 1: return Configuration.ExplanationText2;
                case 2: return Configuration.ExplanationText3;
                case 3: return Configuration.ExplanationText4;
                case 4: return Configuration.ExplanationText5;
                case 5:
                    if (!IsUCMRTsDataset())
                        return Configuration.ExplanationText6;
                    else
                        return Configuration.UCMRTsExplanationText6;
                default: Debug.LogError(string.Format("Unexpected ExplanationIndex: {0}", index)); return "Err";
            }
        }

        /// <summary>
        /// Returns null when the file is missing or LoadImage cannot decode it. The 2 by 2 size is
        /// only a placeholder, because LoadImage resizes the texture to the image.
        /// </summary>
        static Texture2D LoadPNG(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                var fileData = System.IO.File.ReadAllBytes(filePath);
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (tex.LoadImage(fileData))
                    return tex;
            }
            return null;
        }

        /// <summary>
        /// As a side effect, this loads the assessment set into matrixAssets and sets problemSet.
        /// Play reloads the data for its own stage, so the two calls do not conflict.
        /// </summary>
        public int GetNumberOfTrials()
        {
            problemSet = problemSetNames[(int)formNumber];

            matrixAssets.PrepareTestData(problemSet, trials);
            return matrixAssets.GetTrialCount();
        }

        /// <summary>
        /// Converts seconds to minutes as a double, so 90 seconds gives 1.5.
        /// </summary>
        public double GetTaskDuration()
        {
            return duration / 60.0;
        }

        /// <summary>
        /// This is an ordering test on ProblemSet, so the WIRCS and RAVENS forms also return true.
        /// </summary>
        public bool IsUCMRTsDataset()
        {
            return (formNumber >= ProblemSet.UCMRTs_A);
        }

        /// <summary>
        /// The configuration is fetched again on every focus, and Configuration stays null until
        /// the first FocusAcquired.
        /// </summary>
        private void ApplyConfiguration()
        {
            configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
            previousButton.GetComponentInChildren<Text>().text = Configuration.PreviousButton;
        }
    }
}
