using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// A matrix cell or answer choice: a coloured background with the picture above it.
    /// </summary>
    public class MatrixImage : MonoBehaviour
    {
        public Image background;
        public Image image;
    }
}
