// Replacement for BGC.UI.Panels.ModePanel: the root panel of a screen, which gains and loses focus and slides.
using UnityEngine;

namespace BGC.UI.Panels
{
    public abstract class ModePanel : MonoBehaviour
    {
        public RectTransform RectTransform => GetComponent<RectTransform>();

        /// <summary>The handler that slides this panel, added on first use.</summary>
        public LerpHandler LerpHandler => GetComponent<LerpHandler>() ?? gameObject.AddComponent<LerpHandler>();

        public virtual void FocusAcquired() { }

        public virtual void FocusLost() { }
    }
}
