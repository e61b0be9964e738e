using System;
using System.Collections.Generic;
using System.Threading;

namespace Stimuli
{
    /// <summary>
    /// The first four are the phases a randomizing group regenerates on (its Generation Frequency);
    /// the last three are the renderer's build phases, which StimulusCollection maps onto them.
    /// </summary>
    public enum GenerationPhase
    {
        Application = 0,
        Iteration,
        Block,
        Trial,
        EvaluateOperators,
        GenerateNewStimuli,
        PerformFilters
    }

    public enum TaskType
    {
        _4I2C = 0,
        _3I2A,
        _4I2A,
        CRMGrid,
        CRMPipes,
        SpaceRacePipes,
        REABX,
        DSI,
        DigitSequence,
        DialTask,
        YesNo,
        OpenInterval,
        CustomSelection,
        MAX
    }

    /// <summary>
    /// Seeds for the per-thread randomizers; one shared generator behind a lock.
    /// </summary>
    public static class CustomRandom
    {
        private static readonly Random seedSource = new Random();

        public static int Next()
        {
            lock (seedSource)
            {
                return seedSource.Next();
            }
        }
    }

    public static class RandomExtensions
    {
        public static T GetRandomElement<T>(this IList<T> list, Random randomizer)
        {
            return list[randomizer.Next(list.Count)];
        }
    }
}
