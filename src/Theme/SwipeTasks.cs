// Particular Colors
using UnityEngine;

namespace Theme 
{
    public static class SwipeTasks
    {
        /// <summary>
        /// Light grey with each channel at 0.9; the three-argument Color constructor leaves alpha
        /// at 1.
        /// </summary>
        public readonly static Color Shading = new Color(0.9f, 0.9f, 0.9f);
        public readonly static Color TargetColor = Color.green;
        public readonly static Color NonTargetColor = Color.blue;
        public readonly static Color StandardColor = Color.white;
    }
}
