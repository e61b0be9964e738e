using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hub scene: one button per stage of the hub battery (those already run disabled) and Finish.
/// </summary>
public class HubPanelUI : ModePanel
{
    [SerializeField] private Text titleText;
    [SerializeField] private Button[] stageButtons;
    [SerializeField] private Button finishButton;

    private TaskCompletionSource<int> choice;

    private void Awake()
    {
        for (int i = 0; i < stageButtons.Length; i++)
        {
            int index = i;
            stageButtons[i].onClick.AddListener(() => Choose(index));
        }

        finishButton.onClick.AddListener(() => Choose(-1));
    }

    /// <summary>
    /// Completes with the index of the chosen stage, or -1 for Finish.
    /// </summary>
    public Task<int> ChooseStage(string title, List<BatteryStageInfo> stages, ICollection<int> completed)
    {
        titleText.text = title;
        // Buttons past those the scene holds are copies of the last, beside it.
        while (stageButtons.Length < stages.Count)
        {
            int index = stageButtons.Length;
            GameObject copy = Instantiate(stageButtons[^1].gameObject, stageButtons[^1].transform.parent, false);
            copy.name = $"{nameof(stageButtons)}{index}";
            Button button = copy.GetComponent<Button>();
            button.onClick.AddListener(() => Choose(index));
            stageButtons = stageButtons.Append(button).ToArray();
        }

        for (int i = 0; i < stageButtons.Length; i++)
        {
            stageButtons[i].gameObject.SetActive(i < stages.Count);
            if (i < stages.Count)
            {
                stageButtons[i].GetComponentInChildren<Text>().text = stages[i].DisplayName;
                stageButtons[i].interactable = !completed.Contains(i);
            }
        }

        choice = new TaskCompletionSource<int>();
        return choice.Task;
    }

    private void Choose(int index)
    {
        choice?.TrySetResult(index);
        choice = null;
    }
}
