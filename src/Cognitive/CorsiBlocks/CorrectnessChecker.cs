/*
 * Scores a recalled Corsi sequence against its target: whether it matches exactly, how many items
 * sit in the right position (forward) and how many leftover items occur elsewhere in the target
 * (backward). Positional matches are removed from copies first, then the remainder is paired off
 * value by value.
 */
using System.Collections.Generic;

namespace Cognitive.CorsiBlocks
{
    public static class CorrectnessChecker
    {
        public static (bool isCorrect, int forwardCorrect, int backwardCorrect) CheckCorrectness(List<int> targetSequence, List<int> inputSequence)
        {
            
            bool isCorrect = false;
            int forwardCorrect = 0;
            int backwardCorrect = 0;
            // Copies are needed because matched items are removed below, so the caller's lists
            // stay unchanged.
            List<int> tempTargetSequence = new List<int>();
            foreach(int i in targetSequence)
            {
                tempTargetSequence.Add(i);
            }
            List<int> tempInputSequence = new List<int>();
            foreach (int i in inputSequence)
            {
                tempInputSequence.Add(i);
            }
            
            // removes the matching values from the front of the sequence
            int commonLength = 0;
            if(tempInputSequence.Count < tempTargetSequence.Count)
            {
                commonLength = tempInputSequence.Count;
            }
            else
            {
                commonLength = tempTargetSequence.Count;
            }
            // Walking downward lets RemoveAt(i) drop a match without shifting the lower indices
            // still to be compared.
            for(int i = commonLength - 1; i >= 0; i--)
            {
                if(tempInputSequence[i] == tempTargetSequence[i])
                {
                    tempInputSequence.RemoveAt(i);
                    tempTargetSequence.RemoveAt(i);
                    forwardCorrect += 1;
                }
            }

            // checks for backward matching values
            int counter = tempTargetSequence.Count - 1;
            // Each leftover input item, from the end, is searched for in the leftover target, and
            // a hit removes both. Example: target [1,2,3] and input [1,3,2] leave [3,2] and [2,3]
            // after one forward match; both then pair off, giving (false, 1, 2).
            for (int i = tempInputSequence.Count - 1; i >= 0; i--) 
            {
                counter = tempTargetSequence.Count - 1;
                while (counter >= 0)
                {
                    if(tempInputSequence[i] == tempTargetSequence[counter])
                    {
                        tempInputSequence.RemoveAt(i);
                        tempTargetSequence.RemoveAt(counter);
                        backwardCorrect += 1;
                        //resets the counter to account for the removed value
                        counter = tempTargetSequence.Count - 1;
                        i--;
                        if (i < 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        counter--;
                    }
                }
            }
            // The answer is exact only when every target item matched in place and no extra input
            // was given; two empty lists count as correct.
            if(forwardCorrect == targetSequence.Count && inputSequence.Count == targetSequence.Count)
            {
                isCorrect = true;
            }
            return (isCorrect, forwardCorrect, backwardCorrect);
        }
    }
}
