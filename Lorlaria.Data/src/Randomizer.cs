/*
 * Produces a random ordering of the indexes 0 to count-1, each appearing exactly once.
 */
using System;
using System.Collections.Generic;

namespace Lorlaria.Data
{
    public static class Randomizer
    {
        public static List<int> GenerateRandomIndexes(int count)
        {
            List<int> indexes = new List<int>(count);
            Random rnd = new Random(Guid.NewGuid().GetHashCode());
            // Each i goes into a random slot from 0 up to the current Count inclusive.
            for (int i = 0; i < count; i++) indexes.Insert(rnd.Next(0, indexes.Count + 1), i);
            return indexes;
        }
    }
}
