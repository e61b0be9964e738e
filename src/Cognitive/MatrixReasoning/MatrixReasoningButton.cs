/*
 * Each choice button keeps the index it was given in SetupButtons and compares it with the indices
 * the engine passes in, then recolours the background of the MatrixImage on the same object; until
 * SetupButtons runs, index is 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// An answer choice: reports its index to the engine when tapped and shows the selection and
    /// the practice feedback on its background.
    /// </summary>
    public class MatrixReasoningButton : MonoBehaviour
    {
        static readonly Color normalColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        static readonly Color selectedColor = new Color(0.07f, 0.58f, 0.85f, 1.0f);
        static readonly Color correctColor = new Color(0.0f, 0.8f, 0.0f, 1.0f);
        static readonly Color wrongColor = new Color(0.9f, 0.0f, 0.0f, 1.0f);

        private int index;

        public void SetupButtons(MatrixReasoningEngine engine, int index)
        {
            this.index = index;
            Button button = GetComponent<Button>();
            // Clearing the listeners first lets SetupButtons run again with a new engine or index
            // without one tap reporting twice.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => engine.MatrixButtonClicked(index));
        }

        public void UpdateSelection(int selectionIndex)
        {
            GetComponent<MatrixImage>().background.color = (selectionIndex == index) ? selectedColor : normalColor;
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            // Buttons that are neither choice keep their current colour. With correct 2 and wrong
            // 5, button 0 is left as it was. If both indices are equal, the correct colour wins.
            if (index == correctIndex)
                GetComponent<MatrixImage>().background.color = correctColor;
            else if (index == wrongIndex)
                GetComponent<MatrixImage>().background.color = wrongColor;
        }
    }
}
