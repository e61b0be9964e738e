/*
 * A clickable room row: each click flips Selected and reports the new state through OnSelected,
 * while ChoiceText and RoomNameText read and write the two labels directly.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AmbientNoiseMonitorRoomEntry : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField]
    private Button button = null;
    [SerializeField]
    private TextMeshProUGUI choiceText = null;
    [SerializeField]
    private TextMeshProUGUI roomNameText = null;

    public Action<AmbientNoiseMonitorRoomEntry, bool> OnSelected { get; set; }

    public bool Selected { get; set; }

    public string ChoiceText { get => choiceText.text; set => choiceText.text = value; }

    public string RoomNameText { get => roomNameText.text; set => roomNameText.text = value; }

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        // Flipped before the callback, so handlers see the new state.
        Selected = !Selected;

        OnSelected?.Invoke(this, Selected);
    }

    /// <summary>
    /// Changes only whether the row can be clicked; Selected keeps its value.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        button.interactable = enabled;
    }
}
