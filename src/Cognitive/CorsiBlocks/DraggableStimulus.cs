/*
 * Lets a UI stimulus be dragged with the pointer and snaps it back to its original parent when the
 * drag ends; every handler does nothing while dragEnabled is false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cognitive.CorsiBlocks
{
    public class DraggableStimulus : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        Image stimulusImage;
        [SerializeField]
        Transform parentToReturnTo;

        public bool dragEnabled = true;

        public bool IsDog { get; set; }

        public void SetDragBool(bool isEnabled)
        {
            dragEnabled = isEnabled;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if(!dragEnabled)
            {
                return;
            }
            parentToReturnTo = this.transform.parent;
            // Reparenting to the root frees it from its layout parent while it follows the
            // pointer, and the old parent is remembered for CancelDrag.
            this.transform.SetParent(this.transform.root);
            // Turning off raycast blocking lets the drop spot under the pointer receive the drop
            // instead of this object.
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!dragEnabled)
            {
                return;
            }
            this.transform.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragEnabled)
            {
                return;
            }
            CancelDrag();
        }

        public void CancelDrag()
        {
            if (!dragEnabled)
            {
                return;
            }
            // This is also reached from OnEndDrag, so a drag always ends with the object back on
            // its stored parent, even after a drop spot has hidden it.
            transform.SetParent(parentToReturnTo);
            transform.position = parentToReturnTo.transform.position;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void SetStimulusSprite(Sprite sprite)
        {
            stimulusImage.sprite = sprite;
        }
    }
}
