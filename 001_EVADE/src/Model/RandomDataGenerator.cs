using System;
using System.Collections.Generic;
using EVADE.Plugins;

namespace EVADE.Model
{
    /// <summary>
    /// Sample data: count points one step apart in X, wandering from start by up to noise a step.
    /// </summary>
    public static class RandomDataGenerator
    {
        public static IEnumerable<DataPoint> GetRandomData(int count, double step, double start, double noise)
        {
            var random = new Random();
            var y = start;
            for (var i = 0; i < count; i++)
            {
                yield return new DataPoint(i * step, y);
                y += (random.NextDouble() * 2 - 1) * noise;
            }
        }
    }
}
