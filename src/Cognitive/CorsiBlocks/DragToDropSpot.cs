/*
 * Judges the distractor task, where the participant either drags the stimulus onto a drop spot or,
 * when dragging is off, clicks a bone or a banana. Each path reports one correctness result to the
 * parent NeoCorsiBlocksEngine and then ends the distractor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cognitive.CorsiBlocks
{
    public class DragToDropSpot : MonoBehaviour, IDropHandler
    {
        [SerializeField]
        DraggableStimulus stimulus;
        [SerializeField]
        bool isDogHouse;
        NeoCorsiBlocksEngine engine;
        bool correctDragToDropSpot;
        bool dragEnabled;


        void Awake()
        {
            engine = GetComponentInParent<NeoCorsiBlocksEngine>();

            // This is read once here, so a later change in the engine is not seen; it decides
            // whether drops or clicks are honoured.
            dragEnabled = engine.DragEnabled();
        }


        public void OnDrop(PointerEventData eventData)
        {
            if(!dragEnabled)
            {
                return;
            }
            DraggableStimulus whatIsBeingDropped = eventData.pointerDrag.GetComponent<DraggableStimulus>();

             // Only objects carrying DraggableStimulus count. They are hidden and scored against
             // the serialized stimulus field: correct when a dog lands in the dog house or a
             // non-dog lands anywhere else.
             if (whatIsBeingDropped != null) 
             {
                whatIsBeingDropped.gameObject.SetActive(false);
                if (isDogHouse == true && stimulus.IsDog)
                {
                    engine.DistractorCorrectness(true);
                }
                else if (isDogHouse == false && !stimulus.IsDog)
                {
                    engine.DistractorCorrectness(true);
                }
                else
                {
                    engine.DistractorCorrectness(false);
                }
                engine.DistractorEnded();   //Ends distractor no matter what state it is in.
            }
        }


        /// <summary>
        /// A bone click is correct for a dog stimulus, and a banana click for a non-dog one.
        /// </summary>
        public void ClickedBone()
        {
            if(dragEnabled)
            {
                return;
            }
            if (stimulus.IsDog)
            {
                engine.DistractorCorrectness(true);
            }
            else
            {
                engine.DistractorCorrectness(false);
            }
            engine.DistractorEnded();
        }


        public void ClickedBanana()
        {
            if (dragEnabled)
            {
                return;
            }
            if (!stimulus.IsDog)
            {
                engine.DistractorCorrectness(true);
            }
            else
            {
                engine.DistractorCorrectness(false);
            }
            engine.DistractorEnded();
        }
    }
}
