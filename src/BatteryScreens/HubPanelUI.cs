using System.Collections.Generic;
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
