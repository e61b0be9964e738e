/*
 * Polls Time.time each frame while a callback is pending. StartTimer arms the timer, and KillTimer
 * disarms and hides it; a null onEnd means idle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Counts down the assessment time as m:ss and calls back once when it runs out.
    /// </summary>
    public class AssessmentTimer : MonoBehaviour
    {
        [SerializeField]
        private Text timerText = null;

        private float endTime;
        private Action onEnd;

        public void SetTimerVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void StartTimer(int seconds, Action onEnd)
        {
            this.onEnd = onEnd;
            endTime = Time.time + seconds;
            SetTimerVisible(true);
            ShowTime(seconds);
        }

        public void KillTimer()
        {
            onEnd = null;
            SetTimerVisible(false);
        }

        void Update()
        {
            if (onEnd == null)
                return;

            float remaining = endTime - Time.time;
            ShowTime(Mathf.Max(0f, remaining));

            if (remaining <= 0f)
            {
                // The field is cleared before the call, so the callback fires once and can start a
                // new timer without that timer being wiped.
                Action callback = onEnd;
                onEnd = null;
                callback();
            }
        }

        private void ShowTime(float seconds)
        {
            // Rounds up, so 59.2 s shows 1:00 and 125 s shows 2:05.
            int whole = Mathf.CeilToInt(seconds);
            timerText.text = string.Format("{0}:{1:00}", whole / 60, whole % 60);
        }
    }
}
