/*
 * Subclass of the stimulus click channel whose pre-click hook is overridden to do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GaborFunctions
{
    public class LoggingStimulusClickEvent : VisualStimulusClickEvent
    {
        protected override void OnClickPreCallback(PointerEventData eventData) {}
    }
}
