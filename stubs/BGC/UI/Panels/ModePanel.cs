// Replacement for BGC.UI.Panels.ModePanel: the root panel of a screen, which gains and loses focus and slides.
using UnityEngine;

namespace BGC.UI.Panels
{
    public abstract class ModePanel : MonoBehaviour
    {
        private LerpHandler lerpHandler;

        public RectTransform RectTransform => GetComponent<RectTransform>();

        /// <summary>The handler that slides this panel, added on first use.</summary>
        public LerpHandler LerpHandler
        {
            get
            {
                if (lerpHandler == null)
                {
                    lerpHandler = GetComponent<LerpHandler>();
                    if (lerpHandler == null)
                    {
                        lerpHandler = gameObject.AddComponent<LerpHandler>();
                    }
                }
                return lerpHandler;
            }
        }

        public virtual void FocusAcquired() { }

        public virtual void FocusLost() { }
    }
}
