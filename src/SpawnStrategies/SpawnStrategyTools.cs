/*
 * Appends entries to a caller-owned list for the two requested groups, after drawing three random
 * values from RandomGen.
 */
using System;
using System.Collections.Generic;

namespace SpawnStrategies
{
    public static class SpawnStrategyTools
    {
        public static void GenerateTones(List<float> list, int numGenTogether, int numGenRand)
        {
            float RandomOffset = RandomGen.GetRand(0f, 2f * (float)Math.PI);
            float randomFrequency = RandomGen.GetRand(.01f, .2f);
            float Amplitude = RandomGen.GetRand(-.7f, .7f);

            // Each group adds one zero per count, so counts 3 and 2 grow the list by five; zero or
            // negative counts add nothing.
            for (int i = 0; i < numGenTogether; i++)
            {
                list.Add(0);
            }

            //Make some random ones too.
            for (int i = 0; i < numGenRand; i++)
            {
                list.Add(0);
            }
        }
    }
}
