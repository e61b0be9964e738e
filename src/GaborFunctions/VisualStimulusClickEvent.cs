/*
 * Declares the click component channel for VisualStimulus, adding no members of its own.
 */
using UnityEngine;
using BGC.MonoUtility.Interaction;
using BGC.LogUtility.CSV;
using UnityEngine.EventSystems;

namespace GaborFunctions
{
    public class VisualStimulusClickEvent : ClickComponentChannel<VisualStimulus> {}
}
