using UnityEngine;

namespace Theme
{
    /// <summary>Text colours of the app's own panels.</summary>
    public static class Interface
    {
        public static readonly Color InternalTextNormal = new Color32(50, 50, 50, 255);
        public static readonly Color InternalTextHighlight = new Color32(200, 40, 40, 255);
    }
}
