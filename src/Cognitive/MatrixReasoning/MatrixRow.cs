/*
 * Manages one row of matrix slots kept as children of this object. PrepareSlots grows or shrinks
 * imageSlots to a given count, building each new slot either from a button prefab or as a plain
 * panel with a stretched inner image, and SetImage puts a sprite into a slot. For button rows,
 * SetUpButtons gives each button a consecutive index that continues across rows, and
 * UpdateSelection and PracticeHighlight pass the same values to every button in the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    public class MatrixRow : MonoBehaviour
    {
        List<GameObject> imageSlots = new List<GameObject>(); //panels containing each answer
        /// <summary>
        /// Opaque mid-grey, set as the background of every slot this class builds.
        /// </summary>
        readonly Color bgColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        private GameObject BuildNewItem(bool buttonSlots, GameObject matrixButtonPrefab)
        {
            GameObject newItem;

            if (buttonSlots)
            {
                // The prefab must carry a MatrixImage with its background assigned, or the colour
                // line below throws.
                newItem = GameObject.Instantiate(matrixButtonPrefab);
                newItem.transform.SetParent(gameObject.transform);
                newItem.transform.localScale = new Vector3(1, 1, 1);
                newItem.GetComponent<MatrixImage>().background.color = bgColor;
            }
            else
            {
                newItem = new GameObject("item");
                newItem.AddComponent<RectTransform>();
                newItem.transform.SetParent(gameObject.transform);
                newItem.transform.localScale = new Vector3(1, 1, 1);

                MatrixImage myMatrixImage = newItem.AddComponent<MatrixImage>();

                myMatrixImage.background = newItem.AddComponent<Image>();

                GameObject imageContainer = new GameObject("Matrix Image Container");
                myMatrixImage.image = imageContainer.AddComponent<Image>();

                RectTransform trans = imageContainer.GetComponent<RectTransform>();
                trans.anchorMin = new Vector2(0, 0);
                trans.anchorMax = new Vector2(1, 1);
                // Passing false keeps the local anchors; with anchors 0 to 1 and zero offsets the
                // image fills the whole slot.
                trans.SetParent(newItem.transform, false);
                newItem.transform.localScale = new Vector3(1, 1, 1);

                trans.offsetMin = new Vector2(0, 0);
                trans.offsetMax = new Vector2(0, 0);

                myMatrixImage.background.color = bgColor;
            }
            return newItem;
        }

        public void PrepareSlots(int id, int slotCount, bool buttonSlots, GameObject matrixButtonPrefab)
        {
            // Example: with 3 slots and slotCount 5 the delta is 2, and slots Image{id}3 and
            // Image{id}4 are built; a smaller count falls through to the removal loop.
            int imageSlotDelta = slotCount - imageSlots.Count;
            if (imageSlotDelta == 0) return;

            if (imageSlotDelta > 0) //need to add some UI slots
            {
                for (int i = imageSlots.Count; i < slotCount; i++)
                {
                    GameObject newItem = BuildNewItem(buttonSlots, matrixButtonPrefab);
                    newItem.name = string.Format("Image{0}{1}", id, i); // To make Finding easier in the hierarchy
                    imageSlots.Add(newItem);
                }
                return;
            }
            // Shrinking counts every child of this transform in order and removes each one past
            // slotCount, so it relies on the children being exactly the slots: with 5 children and
            // slotCount 3, the fourth and fifth go. Destroy is deferred, so the loop sees an
            // unchanged child list.
            int count = 0;
            foreach (Transform children in gameObject.transform)
            {
                if ((++count) > slotCount) //find panel beyond answer choices
                {
                    imageSlots.Remove(children.gameObject);
                    Destroy(children.gameObject);
                }
            }
        }

        public void SetImage(int slot, Sprite image)
        {
            if (slot < imageSlots.Count)
            {
                imageSlots[slot].GetComponent<MatrixImage>().image.sprite = image;
                imageSlots[slot].GetComponent<MatrixImage>().image.type = Image.Type.Simple;
                imageSlots[slot].GetComponent<MatrixImage>().image.preserveAspect = false;
            }
            else
            {
                Debug.LogError(string.Format("Requested slot out of bounds. Slot: {0} / {1}", slot, imageSlots.Count - 1));
            }
        }

        /// <summary>
        /// Returns the next free index: startingIndex 4 with 3 slots numbers the buttons 4, 5 and 6
        /// and returns 7. A slot without a button stops the loop and returns that slot's index.
        /// </summary>
        public int SetUpButtons(MatrixReasoningEngine engine, int startingIndex) //call after prepareslots
        {
            //find each button in the rows and set up their click listeners
            for (int i = 0; i < imageSlots.Count; i++)
            {
                MatrixReasoningButton buttonScript = imageSlots[i].GetComponent<MatrixReasoningButton>();
                if (buttonScript == null)
                {
                    Debug.LogError("Button not found!");
                    return startingIndex + i;
                }
                buttonScript.SetupButtons(engine, startingIndex + i);
            }
            return startingIndex + imageSlots.Count;
        }

        public void UpdateSelection(int selectionIndex) //call after setup buttons
        {
            // Every button gets the same index and decides its own state; a panel without a button
            // ends the loop, leaving later panels unchanged.
            foreach (GameObject panel in imageSlots)
            {
                MatrixReasoningButton buttonScript = panel.GetComponent<MatrixReasoningButton>();
                if (buttonScript == null)
                {
                    Debug.LogError("Button not found!");
                    return;
                }
                buttonScript.UpdateSelection(selectionIndex);
            }
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            foreach (GameObject panel in imageSlots)
            {
                MatrixReasoningButton buttonScript = panel.GetComponent<MatrixReasoningButton>();
                if (buttonScript == null)
                {
                    Debug.LogError("Button not found!");
                    return;
                }
                buttonScript.PracticeHighlight(correctIndex, wrongIndex);
            }
        }
    }
}
