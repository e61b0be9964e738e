/*
 * Builds and lays out a grid of rows of square cells. Rows are created on demand and kept for
 * reuse. PreparePanel sizes and places every row and cell, and SetUpButtons passes a running index
 * through the rows. Selection and highlight calls are handed to each row to apply to its own
 * cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// A grid of MatrixRow rows laid out from the top. Buttons are numbered row by row, so row r,
    /// column c is choice r * columns + c (the 4x2 answer grid: 4 rows of 2).
    /// </summary>
    public class MatrixPanel : MonoBehaviour
    {
        private readonly List<MatrixRow> rows = new List<MatrixRow>();

        /// <summary>
        /// The largest square cell size that fits rows x columns cells into this panel.
        /// </summary>
        public float GetRequestedSize(int rowCount, int columnCount)
        {
            // For example, a 400 by 300 panel with 4 rows of 2 gives cells min(200, 75) = 75 wide.
            Rect rect = GetComponent<RectTransform>().rect;
            return Mathf.Min(rect.width / columnCount, rect.height / rowCount);
        }

        public void PreparePanel(int rowCount, int columnCount, float buttonSize, bool buttonSlots, GameObject matrixButtonPrefab)
        {
            // Rows only grow, so a later, smaller grid keeps its extra rows.
            while (rows.Count < rowCount)
            {
                GameObject row = new GameObject("Row" + rows.Count);
                row.AddComponent<RectTransform>();
                row.transform.SetParent(transform, false);
                rows.Add(row.AddComponent<MatrixRow>());
            }

            // Runs over every stored row rather than just rowCount, so rows left from a larger
            // grid are prepared too.
            for (int r = 0; r < rows.Count; ++r)
            {
                rows[r].PrepareSlots(r, columnCount, buttonSlots, matrixButtonPrefab);
                RectTransform rowRect = rows[r].GetComponent<RectTransform>();
                rowRect.sizeDelta = new Vector2(buttonSize * columnCount, buttonSize);
                // Each row sits one cell lower than the last; row r is at minus r times the cell
                // size.
                rowRect.anchoredPosition = new Vector2(0, -buttonSize * r);
                int c = 0;
                foreach (Transform cell in rows[r].transform)
                {
                    RectTransform cellRect = cell.GetComponent<RectTransform>();
                    cellRect.sizeDelta = new Vector2(buttonSize, buttonSize);
                    // Cells are placed left to right in child order.
                    cellRect.anchoredPosition = new Vector2(buttonSize * c++, 0);
                }
            }
        }

        public void SetUpButtons(MatrixReasoningEngine engine)
        {
            int index = 0;
            foreach (MatrixRow row in rows)
            {
                // Each row returns the next free index, which numbers row r, column c as r times
                // columns plus c.
                index = row.SetUpButtons(engine, index);
            }
        }

        public void SetImage(int row, int column, Sprite image)
        {
            rows[row].SetImage(column, image);
        }

        public void UpdateSelection(int selectionIndex)
        {
            foreach (MatrixRow row in rows)
            {
                row.UpdateSelection(selectionIndex);
            }
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            foreach (MatrixRow row in rows)
            {
                row.PracticeHighlight(correctIndex, wrongIndex);
            }
        }
    }
}
