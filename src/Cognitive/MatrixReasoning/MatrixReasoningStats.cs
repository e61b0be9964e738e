/*
 * Builds the panels of the matrix reasoning task by clearing statsTextArea and filling it with
 * newly created Text objects whose strings come from engine.Configuration. DisplayInstructions
 * chooses the content by stage: the estimated time, three instruction lines, an example picture in
 * the shared image, or the practice and assessment texts, where the continue button stays locked
 * for one second. DisplayStats shows the finished text with hit, miss and no-response counts, and
 * DisplayEnd shows the finished text alone. The continue button hides the panel and calls
 * engine.Play.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Cognitive.MatrixReasoning
{
	public class MatrixReasoningStats : MonoBehaviour
	{
		[Header("Engine References")]
		[SerializeField]
		private MatrixReasoningEngine engine;

		[Header("UI Elements")]
		[SerializeField]
		private Text statsTitleField;
		[SerializeField]
		private GameObject statsTextArea;
		[SerializeField]
		private Font textFont;

		[Header("Buttons")]
		[SerializeField]
		private Button continueButton;

		[SerializeField]
        private Image image;

        /// <summary>
        /// Rich-text markup, bold with two coloured parts; it replaces the {S} placeholder in
        /// FinishedText in both DisplayStats and DisplayEnd.
        /// </summary>
        private const string taskTitle = "<b><color=#ffb511>QZ</color><color=#1295d8>MRT</color></b>";

		private void Awake()
		{
			// Registered once when the component wakes, so every later click on the continue
			// button goes to Play, whichever panel is showing.
			continueButton.onClick.AddListener(Play);
		}

		public void DisplayInstructions(MatrixReasoningEngine.Stage stage, bool remedial)
		{
			// Shown first: Play hid this panel, and GetComponentInChildren below skips inactive objects.
			gameObject.SetActive (true);

			// Destroy is deferred to the end of the frame, so the old children stay in the
			// hierarchy during this call and the new ones are appended after them.
			foreach (Transform children in statsTextArea.transform)
			{
				Destroy (children.gameObject);
			}

            Outline titleOutline = statsTitleField.GetComponent<Outline>();
            // The outline is on only for the first tutorial stage; every other stage turns it off
            // so it does not linger from an earlier display.
            if(titleOutline != null)
            {
                titleOutline.enabled = (stage == MatrixReasoningEngine.Stage.Tutorial_1);
            }

            switch (stage)
			{
			case MatrixReasoningEngine.Stage.Tutorial_1:
				statsTitleField.text = taskTitle;
				// Tutorial_1 builds a single Text; its leading newline pushes the content down one
				// line.
				GameObject instructions0 = new GameObject ("TextArea");
				Text instructions0Text = instructions0.AddComponent<Text> ();
				// {T} gets the duration with at most two decimals and no trailing zeros under the
				// #.## pattern: 7.5 prints as 7.5 and 3.456 as 3.46, while 0 prints as an empty
				// string.
				instructions0Text.text = "\n" + engine.Configuration.EstimatedTime.Replace("{T}", engine.GetTaskDuration().ToString("#.##"));
				instructions0Text.font = textFont;

				instructions0Text.alignment = TextAnchor.MiddleCenter;
				instructions0Text.fontSize = 60;

				instructions0.transform.SetParent (statsTextArea.transform);
				// SetParent keeps world position by default, which can alter the local scale under
				// a scaled canvas, so the scale is reset to 1.
				instructions0.transform.localScale = new Vector3 (1f, 1f, 1f);
				// GetComponentInChildren also checks the button's own object, and relabels the
				// first Text it finds.
				continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.BeginButton;
				break;
			case MatrixReasoningEngine.Stage.Tutorial_2:
				statsTitleField.text = engine.Configuration.InstructionsTitle;

				// The array only holds the new objects until they are parented; the SetParent
				// calls run in array order, so that is their sibling order.
				GameObject[] instructions1 = new GameObject[3];

				instructions1 [0] = new GameObject ("TextArea0");
				Text instructions1Text1 = instructions1 [0].AddComponent<Text> ();
				instructions1Text1.text = "\n" + engine.Configuration.InstructionsLine1 + "\n";
				instructions1Text1.font = textFont;
				instructions1Text1.alignment = TextAnchor.MiddleCenter;
				instructions1Text1.fontSize = 60;

				instructions1 [1] = new GameObject ("TextArea1");
				Text instructions1Text2 = instructions1 [1].AddComponent<Text> ();
				instructions1Text2.text = engine.Configuration.InstructionsLine2 + "\n";
				instructions1Text2.font = textFont;
				instructions1Text2.alignment = TextAnchor.MiddleCenter;
				instructions1Text2.fontSize = 60;

				instructions1 [2] = new GameObject ("TextArea2");
				Text instructions1Text3 = instructions1 [2].AddComponent<Text> ();
				// A null third line becomes an empty Text rather than a null string.
				instructions1Text3.text = engine.Configuration.InstructionsLine3 ?? "";
				instructions1Text3.font = textFont;
				instructions1Text3.alignment = TextAnchor.MiddleCenter;
				instructions1Text3.fontSize = 60;

				instructions1 [0].transform.SetParent (statsTextArea.transform);
				instructions1 [1].transform.SetParent (statsTextArea.transform);
				instructions1 [2].transform.SetParent (statsTextArea.transform);
				instructions1 [0].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions1 [1].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions1 [2].transform.localScale = new Vector3 (1f, 1f, 1f);
				continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.NextButton;
				break;
            case MatrixReasoningEngine.Stage.Tutorial_3:
                {
                    statsTitleField.text = engine.Configuration.InstructionsTitle;
                    GameObject[] instructions2 = new GameObject[3];
                    instructions2[2] = new GameObject("ImageArea");
                    instructions2[2].transform.SetParent(statsTextArea.transform);
                    // Tutorial stages 3 to 6 show only the example picture in the shared image.
                    // They add no text; the empty image area sits in the text area, so the
                    // cleanup above removes it.
                    CreateExampleImage(stage, instructions2[2].transform);
                    continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    break;
                }
			// Unlike the neighbouring tutorial stages, this one leaves the button label as the
			// previous display set it.
			case MatrixReasoningEngine.Stage.Tutorial_4:
                {
                    statsTitleField.text = engine.Configuration.InstructionsTitle;
                    GameObject[] instructions3 = new GameObject[3];
                    instructions3[2] = new GameObject("ImageArea");
                    instructions3[2].transform.SetParent(statsTextArea.transform);
                    CreateExampleImage(stage, instructions3[2].transform);
                    break;
                }
			case MatrixReasoningEngine.Stage.Tutorial_5:
                {
                    statsTitleField.text = engine.Configuration.InstructionsTitle;
                    GameObject[] instructions4 = new GameObject[3];
                    instructions4[2] = new GameObject("ImageArea");
                    instructions4[2].transform.SetParent(statsTextArea.transform);
                    CreateExampleImage(stage, instructions4[2].transform);

                    continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;

                    break;
                }
            case MatrixReasoningEngine.Stage.Tutorial_6:
                {
                    statsTitleField.text = engine.Configuration.InstructionsTitle;
                    GameObject[] instructions5 = new GameObject[3];
                    instructions5[2] = new GameObject("ImageArea");
                    instructions5[2].transform.SetParent(statsTextArea.transform);
                    CreateExampleImage(stage, instructions5[2].transform);

                    continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;

                    break;
                }
			case MatrixReasoningEngine.Stage.Practice:
				{
                    // Hides the shared image that the tutorial stages turned on, since this stage
                    // shows only text.
                    image.gameObject.SetActive(false);
					statsTitleField.text = engine.Configuration.InstructionsTitle;
					GameObject[] instructions6 = new GameObject[4];

					// The remedial flag only swaps the first line, using PracticeText2 without a
					// leading blank line instead of PracticeText1; the other three lines are the
					// same either way.
					if (!remedial) 
					{
						instructions6 [0] = new GameObject ("TextArea0");
						Text instructions6Text1 = instructions6 [0].AddComponent<Text> ();
						instructions6Text1.text = "\n" + engine.Configuration.PracticeText1 + "\n";
						instructions6Text1.font = textFont;
						instructions6Text1.alignment = TextAnchor.MiddleCenter;
						instructions6Text1.fontSize = 60;
					}
					else 
					{
						instructions6 [0] = new GameObject ("TextArea0");
						Text instructions6Text1 = instructions6 [0].AddComponent<Text> ();
						instructions6Text1.text = engine.Configuration.PracticeText2 + "\n";
						instructions6Text1.font = textFont;
						instructions6Text1.alignment = TextAnchor.MiddleCenter;
						instructions6Text1.fontSize = 60;
					}
					instructions6 [1] = new GameObject ("TextArea1");
					Text instructions6Text2 = instructions6 [1].AddComponent<Text> ();
					instructions6Text2.text = engine.Configuration.PracticeText3 + "\n";
					instructions6Text2.font = textFont;
					instructions6Text2.alignment = TextAnchor.MiddleCenter;
					instructions6Text2.fontSize = 60;

					instructions6 [2] = new GameObject ("TextArea2");
					Text instructions6Text3 = instructions6 [2].AddComponent<Text> ();
					instructions6Text3.text = engine.Configuration.PracticeText4 + "\n";
					instructions6Text3.font = textFont;
					instructions6Text3.alignment = TextAnchor.MiddleCenter;
					instructions6Text3.fontSize = 60;

					instructions6 [3] = new GameObject ("TextArea3");
					Text instructions6Text4 = instructions6 [3].AddComponent<Text> ();
					// The last practice line gets no trailing newline, as the final line in each
					// stage does.
					instructions6Text4.text = engine.Configuration.PracticeText5;
					instructions6Text4.font = textFont;
					instructions6Text4.alignment = TextAnchor.MiddleCenter;
					instructions6Text4.fontSize = 60;

					instructions6 [0].transform.SetParent (statsTextArea.transform);
					instructions6 [1].transform.SetParent (statsTextArea.transform);
					instructions6 [2].transform.SetParent (statsTextArea.transform);
					instructions6 [3].transform.SetParent (statsTextArea.transform);
					instructions6 [0].transform.localScale = new Vector3 (1f, 1f, 1f);
					instructions6 [1].transform.localScale = new Vector3 (1f, 1f, 1f);
					instructions6 [2].transform.localScale = new Vector3 (1f, 1f, 1f);
					instructions6 [3].transform.localScale = new Vector3 (1f, 1f, 1f);
					continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.BeginPracticeButton;
					// Locking the button here makes the check after the switch start the
					// one-second release coroutine.
					continueButton.interactable = false;
				}
				break;
			case MatrixReasoningEngine.Stage.Assessment:
                image.gameObject.SetActive(false);
				statsTitleField.text = engine.Configuration.InstructionsTitle;
				// Six Text objects, the first opening with a blank line and each but the last
				// ending with a newline.
				GameObject[] instructions7 = new GameObject[6];
				instructions7 [0] = new GameObject ("TextArea0");
				Text instructions7Text1 = instructions7 [0].AddComponent<Text> ();
				instructions7Text1.text = "\n" + engine.Configuration.AssessmentText1 + "\n";
				instructions7Text1.font = textFont;
				instructions7Text1.alignment = TextAnchor.MiddleCenter;
				instructions7Text1.fontSize = 60;
				instructions7 [1] = new GameObject ("TextArea1");
				Text instructions7Text2 = instructions7 [1].AddComponent<Text> ();
				// Both placeholders are filled after the newline is appended: with 20 trials and a
				// duration of 12.5, the text {N} items in {T} min becomes 20 items in 12.5 min
				// followed by a newline.
				instructions7Text2.text = (engine.Configuration.AssessmentText2 + "\n").Replace("{N}",engine.GetNumberOfTrials().ToString()).Replace("{T}", engine.GetTaskDuration().ToString("#.##"));
				instructions7Text2.font = textFont;
				instructions7Text2.alignment = TextAnchor.MiddleCenter;
				instructions7Text2.fontSize = 60;

				instructions7 [2] = new GameObject ("TextArea2");
				Text instructions7Text3 = instructions7 [2].AddComponent<Text> ();
				instructions7Text3.text = engine.Configuration.AssessmentText3 + "\n";
				instructions7Text3.font = textFont;
				instructions7Text3.alignment = TextAnchor.MiddleCenter;
				instructions7Text3.fontSize = 60;

				instructions7 [3] = new GameObject ("TextArea3");
				Text instructions7Text4 = instructions7 [3].AddComponent<Text> ();
				instructions7Text4.text = engine.Configuration.AssessmentText4 + "\n";
				instructions7Text4.font = textFont;
				instructions7Text4.alignment = TextAnchor.MiddleCenter;
				instructions7Text4.fontSize = 60;

				instructions7 [4] = new GameObject ("TextArea4");
				Text instructions7Text5 = instructions7 [4].AddComponent<Text> ();
				instructions7Text5.text = engine.Configuration.AssessmentText5 + "\n";
				instructions7Text5.font = textFont;
				instructions7Text5.alignment = TextAnchor.MiddleCenter;
				instructions7Text5.fontSize = 60;

				instructions7 [5] = new GameObject ("TextArea5");
				Text instructions7Text6 = instructions7 [5].AddComponent<Text> ();
				instructions7Text6.text = engine.Configuration.AssessmentText6;
				instructions7Text6.font = textFont;
				instructions7Text6.alignment = TextAnchor.MiddleCenter;
				instructions7Text6.fontSize = 60;

				instructions7 [0].transform.SetParent (statsTextArea.transform);
				instructions7 [1].transform.SetParent (statsTextArea.transform);
				instructions7 [2].transform.SetParent (statsTextArea.transform);
				instructions7 [3].transform.SetParent (statsTextArea.transform);
				instructions7 [4].transform.SetParent (statsTextArea.transform);
				instructions7 [5].transform.SetParent (statsTextArea.transform);
				instructions7 [0].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions7 [1].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions7 [2].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions7 [3].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions7 [4].transform.localScale = new Vector3 (1f, 1f, 1f);
				instructions7 [5].transform.localScale = new Vector3 (1f, 1f, 1f);
				continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.BeginTestButton;
				continueButton.interactable = false;
				break;
			default:
				// An unknown stage only logs; the panel and button are still shown below, with the
				// text area left empty.
				Debug.LogError (string.Format ("TaskState unsupported: {0}", stage));
				break;
			}

			// Activated before the coroutine starts, because Unity cannot start a coroutine on an
			// inactive object.
			gameObject.SetActive (true);

			// Only a locked button starts the timer; stages that leave it interactable can be
			// continued at once.
			if(!continueButton.interactable)
			{
				StartCoroutine (TimedPlayButtonRelease());
			}

			continueButton.gameObject.SetActive (true);
		}

        /// <returns>the GameObject of the image in which the example image is shown</returns>
        private GameObject CreateExampleImage(MatrixReasoningEngine.Stage stage, Transform parent)
        {
            // The ExampleImage child is an empty RectTransform; the picture itself goes into the
            // shared image field, which is shown and given the engine's sprite for this stage.
            new GameObject("ExampleImage", typeof(RectTransform)).transform.SetParent(parent);

            image.gameObject.SetActive(true);
            image.sprite = engine.GetExampleImage(stage);

            // Returns the shared image rather than the new child; the callers in
            // DisplayInstructions ignore it.
            return image.gameObject;
        }

		/// <summary>
		/// Shows the finished title, the finished text and the three counts, with the same
		/// clear-and-rebuild steps as DisplayInstructions.
		/// </summary>
		public void DisplayStats(int hits, int misses, int noResponses)
		{
			foreach (Transform children in statsTextArea.transform)
			{
				Destroy (children.gameObject);
			}
			statsTitleField.text = engine.Configuration.FinishedTitle;
			GameObject instructions0 = new GameObject ("TextArea");
			Text instructions0Text = instructions0.AddComponent<Text> ();
			instructions0Text.font = textFont;
			instructions0Text.alignment = TextAnchor.MiddleCenter;
			instructions0Text.fontSize = 60;
			// With hits 10, misses 3 and noResponses 1 the counts read as label: 10, a blank line,
			// label: 3, then label: 1, each label taken from the configuration.
			instructions0Text.text = "\n" + engine.Configuration.FinishedText.Replace("{S}", taskTitle) + "\n" +
				string.Format ("\n{0}: {1}\n\n", engine.Configuration.StatsHits, hits) +
				string.Format ("{0}: {1}\n", engine.Configuration.StatsMisses, misses) +
				string.Format ("{0}: {1}", engine.Configuration.StatsNoResponse, noResponses);;
			instructions0.transform.SetParent (statsTextArea.transform);
			instructions0.transform.localScale = new Vector3 (1f, 1f, 1f);
			gameObject.SetActive (true);
			// The button's interactable state is left as it was; no lock or timer applies here.
			continueButton.gameObject.SetActive (true);
			continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.ContinueButton;
		}

		/// <summary>
		/// Same as DisplayStats but shows only the finished text, with no counts.
		/// </summary>
		public void DisplayEnd()
		{
			foreach (Transform children in statsTextArea.transform)
			{
				Destroy (children.gameObject);
			}
			statsTitleField.text = engine.Configuration.FinishedTitle;
			GameObject instructions0 = new GameObject ("TextArea");
			Text instructions0Text = instructions0.AddComponent<Text> ();
			instructions0Text.font = textFont;
			instructions0Text.alignment = TextAnchor.MiddleCenter;
			instructions0Text.fontSize = 60;
			instructions0Text.text = "\n" + engine.Configuration.FinishedText.Replace("{S}", taskTitle);
			instructions0.transform.SetParent (statsTextArea.transform);
			instructions0.transform.localScale = new Vector3 (1f, 1f, 1f);
			gameObject.SetActive (true);
			continueButton.gameObject.SetActive (true);
			continueButton.GetComponentInChildren<Text> ().text = engine.Configuration.ContinueButton;
		}

		private void Play()
		{
			// Hiding the panel also stops any coroutine still running on it, such as
			// TimedPlayButtonRelease, before the engine takes over.
			gameObject.SetActive (false);
			engine.Play ();
		}

		private IEnumerator TimedPlayButtonRelease()
		{
			// WaitForSeconds counts scaled time, so with Time.timeScale at 0 the button stays
			// locked.
			yield return new WaitForSeconds (1f);
			// Unlocks after the delay, letting clicks reach Play through the listener added in
			// Awake.
			continueButton.interactable = true;
		}
	}
}
