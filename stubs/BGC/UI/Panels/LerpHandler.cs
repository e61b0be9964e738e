// Replacement for BGC.UI.Panels.LerpHandler: runs a lerp action on its panel over a duration, frame by frame.
using System;
using UnityEngine;

namespace BGC.UI.Panels
{
    /// <summary>An action driven by a lerp fraction from 0 to 1.</summary>
    public interface ILerpAction<T>
    {
        void Initialize(T target);
        void CallAction(float t);
    }

    public class LerpHandler : MonoBehaviour
    {
        private ModePanel panel;
        private ILerpAction<ModePanel> lerpAction;
        private Action<ModePanel> finishedCallback;
        private float startTime;
        private float duration;

        /// <summary>
        /// Starts lerpAction on this panel; startCallback runs at once, finishedCallback after the
        /// action has been called with 1. A running lerp is replaced.
        /// </summary>
        public void Activate(float duration, ILerpAction<ModePanel> lerpAction,
            Action<ModePanel> startCallback = null, Action<ModePanel> finishedCallback = null)
        {
            panel = GetComponent<ModePanel>();
            this.duration = duration;
            this.lerpAction = lerpAction;
            this.finishedCallback = finishedCallback;
            startTime = Time.time;
            lerpAction.Initialize(panel);
            startCallback?.Invoke(panel);
        }

        private void Update()
        {
            if (lerpAction == null)
            {
                return;
            }

            float t = duration > 0f ? Mathf.Clamp01((Time.time - startTime) / duration) : 1f;
            lerpAction.CallAction(t);
            if (t >= 1f)
            {
                Action<ModePanel> callback = finishedCallback;
                lerpAction = null;
                finishedCallback = null;
                callback?.Invoke(panel);
            }
        }
    }
}
