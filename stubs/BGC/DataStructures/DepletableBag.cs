// Replacement for the BGC library's DepletableBag: values drawn at random without replacement.
using System;
using System.Collections.Generic;

namespace BGC.DataStructures.Generic
{
    public class DepletableBag<T>
    {
        private readonly Random randomizer;
        private readonly List<T> values = new List<T>();
        private readonly List<T> remaining = new List<T>();

        /// <summary>When set, an empty bag refills with every value before the next draw.</summary>
        public bool AutoRefill { get; set; }

        /// <summary>Values left to draw.</summary>
        public int Count => remaining.Count;

        public DepletableBag(Random randomizer)
        {
            this.randomizer = randomizer;
        }

        public void Add(T value)
        {
            values.Add(value);
            remaining.Add(value);
        }

        public T PopNext()
        {
            if (remaining.Count == 0 && AutoRefill)
            {
                remaining.AddRange(values);
            }
            int index = randomizer.Next(remaining.Count);
            T value = remaining[index];
            remaining.RemoveAt(index);
            return value;
        }

        /// <summary>Puts a drawn value back among those left to draw.</summary>
        public void ReplenishValue(T value)
        {
            remaining.Add(value);
        }
    }
}
