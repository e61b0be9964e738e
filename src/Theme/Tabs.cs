/*
 * Maps each tab button state to a background colour and a text colour. Hidden shares the Disabled
 * pair, and Flashing uses the white-on-black highlight pair. Any value without a case, such as MAX
 * or an out-of-range cast, logs an error and falls back to the Enabled colours.
 */
using UnityEngine;
namespace Theme {
    public static class Tabs
    {
        public enum TabButtonState
        {
            Selected,
            Enabled,
            Disabled,
            Hidden,
            Flashing,
            /// <summary>
            /// No colour is defined for MAX, so passing it takes the error-logging default branch
            /// in both lookups.
            /// </summary>
            MAX
        }

        public static readonly Color SelectedButtonColor = Color.black;
        public static readonly Color SelectedTextColor = new Color32(231, 231, 231, 255);
        public static readonly Color EnabledButtonColor = new Color32(30, 30, 30, 255);
        public static readonly Color EnabledTextColor = new Color32(231, 231, 231, 255);
        /// <summary>
        /// Alpha 100 out of 255 leaves disabled and hidden buttons partly transparent.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(171, 171, 171, 100);
        public static readonly Color DisabledTextColor = new Color32(142, 142, 142, 255);
        public static readonly Color HighlightButtonColor = Color.white;
        public static readonly Color HighlightTextColor = Color.black;

        /// <summary>
        /// Unmatched states return EnabledButtonColor after logging an error, so a caller always
        /// gets a usable colour.
        /// </summary>
        public static Color GetButtonColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected: return SelectedButtonColor;
                case TabButtonState.Enabled: return EnabledButtonColor;
                case TabButtonState.Disabled: return DisabledButtonColor;
                case TabButtonState.Hidden: return DisabledButtonColor;
                case TabButtonState.Flashing: return HighlightButtonColor;
                default:
                    Debug.LogError($"Unexpected TabButtonState: {state}");
                    return EnabledButtonColor;
            }
        }

        /// <summary>
        /// Follows the same case order and fallback as GetButtonColor.
        /// </summary>
        public static Color GetButtonTextColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected: return SelectedTextColor;
                case TabButtonState.Enabled: return EnabledTextColor;
                case TabButtonState.Disabled: return DisabledTextColor;
                case TabButtonState.Hidden: return DisabledTextColor;
                case TabButtonState.Flashing: return HighlightTextColor;
                default:
                    Debug.LogError($"Unexpected TabButtonState: {state}");
                    return EnabledTextColor;
            }
        }
    }
}
