/*
 * Runs a break countdown that is polled each frame. StartBreak records an absolute end time and
 * sets counting. Update then refreshes the label until that time passes, after which it either
 * ends the break or swaps Skip for Continue. Every exit goes through EndBreak, which stops
 * counting and advances the battery.
 */
using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A timed break: the text with a countdown; when the time is up it ends by itself or offers
/// Continue. Skip, when allowed, ends it at once.
/// </summary>
public class BreakPanelUI : ModePanel
{
    [SerializeField] private Text breakText;
    [SerializeField] private Text timerText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button skipButton;

    /// <summary>
    /// An absolute Time.time value, so a 30 s break started at 12.5 ends at 42.5. The countdown
    /// follows scaled game time.
    /// </summary>
    private float endTime;
    private bool automaticallyEnd;
    /// <summary>
    /// Gates Update. It is cleared before advancing, so a countdown cannot end a break that Skip
    /// has already ended.
    /// </summary>
    private bool counting;

    private void Awake()
    {
        continueButton.onClick.AddListener(EndBreak);
        skipButton.onClick.AddListener(EndBreak);
    }

    public void StartBreak(BreakStageInfo breakStageInfo, GlobalRuntimeContext scriptContext)
    {
        StartBreak(breakStageInfo.BreakText, breakStageInfo.Duration, breakStageInfo.AutomaticallyEnd,
            breakStageInfo.AllowSkip, scriptContext);
    }

    public void StartBreak(string text, int duration, bool automaticallyEnd, bool allowSkip, GlobalRuntimeContext scriptContext)
    {
        breakText.text = text;
        endTime = Time.time + duration;
        this.automaticallyEnd = automaticallyEnd;
        counting = true;
        continueButton.gameObject.SetActive(false);
        skipButton.gameObject.SetActive(allowSkip);
    }

    private void Update()
    {
        if (!counting)
        {
            return;
        }

        float remaining = endTime - Time.time;
        if (remaining > 0f)
        {
            // Rounding up keeps the label from reading 0 s while time remains; for example, 0.2 s
            // left shows 1 s.
            timerText.text = $"{Mathf.CeilToInt(remaining)} s";
            return;
        }

        timerText.text = "";
        counting = false;
        if (automaticallyEnd)
        {
            EndBreak();
        }
        else
        {
            continueButton.gameObject.SetActive(true);
            skipButton.gameObject.SetActive(false);
        }
    }

    private void EndBreak()
    {
        counting = false;
        continueButton.gameObject.SetActive(false);
        skipButton.gameObject.SetActive(false);
        BatteryManager.AdvanceBatteryStage();
    }
}
