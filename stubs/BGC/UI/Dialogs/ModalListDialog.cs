// Replacement for BGC.UI.Dialogs.ModalListDialog: the list dialog of the main scene, hidden until used.
using UnityEngine;

namespace BGC.UI.Dialogs
{
    public class ModalListDialog : MonoBehaviour
    {
        public void Initialize()
        {
            gameObject.SetActive(false);
        }
    }
}
