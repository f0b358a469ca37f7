/*
 * Places target plates along a descending polyline, then passes the plate positions to obstacle
 * strategies. Init must run first: it builds a repeating cycle of vertical gaps (several short,
 * then a few long) and a tone list, and GeneratePath indexes both with m_iSpawnPatternIndex.
 * GeneratePath interpolates each plate's core point from widePath, adds the current side offset
 * and calls IterateNextPlate, which advances the cycle and draws a new offset after each long gap.
 * Wide-break paths get a blocking obstacle pass instead of a randomly chosen one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using AvatarFreeFall;

namespace SpawnStrategies
{
    public class CoreAndSplitStrategy : SpawnStrategy
    {
        /// <summary>
        /// Vertical gap for each cycle slot; GeneratePath subtracts the current slot's gap to reach
        /// the next plate height.
        /// </summary>
        private List<float> m_spawnPatternDistances;
        private int m_iSpawnPatternIndex;
        /// <summary>
        /// Horizontal offset added to every plate; it starts at zero and changes only in
        /// IterateNextPlate.
        /// </summary>
        private Vector3 m_DistanceFromCore;
        private float m_minCoreDist;
        private float m_maxCoreDist;
        /// <summary>
        /// Short-gap length; any slot gap larger than this counts as a long gap in
        /// IterateNextPlate.
        /// </summary>
        private float m_smallSpacing;
        private List<float> m_tones;
       
        private bool m_bWideBreaks;

        public void Init()
        {

            m_spawnPatternDistances = new List<float>();
            m_iSpawnPatternIndex = 0;

            m_DistanceFromCore = new Vector3();
            
            float low_dist = RandomGen.GetRand(30.0f, 60.0f);
            float high_dist = RandomGen.GetRand(100.0f, 200.0f);
            // On a 20% draw the path uses wide breaks: short gaps become 120 to 240 and long gaps
            // exactly twice the short one, so 45 becomes 180 and 360.
            m_bWideBreaks = RandomGen.GetRand(0.0f, 1.0f) < 0.2f;
            if(m_bWideBreaks)
            {
                low_dist *= 4.0f;
                high_dist = low_dist*2;
            }
            m_smallSpacing = low_dist;
            int num_low = RandomGen.GetRandInt(5, 12);
            int num_high = RandomGen.GetRandInt(1, 5);

            // The cycle holds num_low - 1 short gaps, num_high long gaps and one more long gap, so
            // its length is num_low + num_high; the final long slot is the one IterateNextPlate
            // sends back to the core.
            for (int ndx = 0; ndx < (num_low - 1); ++ndx)
            {
                m_spawnPatternDistances.Add(low_dist);
            }

            for (int ndx = 0; ndx < (num_high); ++ndx)
            {
                m_spawnPatternDistances.Add(high_dist);
            }
            m_spawnPatternDistances.Add(high_dist);

            m_minCoreDist = RandomGen.GetRand(5.0f, 25.0f);
             m_maxCoreDist = RandomGen.GetRand(30.0f, 50.0f);

            //generate tones


            m_tones = new List<float>();

            SpawnStrategyTools.GenerateTones(m_tones,num_low,num_high);
            
            // Moves the first tone to the end, shifting the tones by one slot against the gap
            // list.
            m_tones.Add(m_tones.First());
            m_tones.RemoveAt(0);

        }


        private float GetNextPlateHeight()
        {
            return m_spawnPatternDistances[m_iSpawnPatternIndex];
            
        }

        private Vector3 GetNextPlateOffset(Vector3 corePos)
        {
            return m_DistanceFromCore;
        }



        /// <summary>
        /// Advances and wraps the cycle index. Landing on a long gap draws a new offset at a random
        /// XZ angle with a radius between the core limits. The final slot is the exception: it sets
        /// the offset to zero so that plate sits on the core. After short gaps the previous offset
        /// is kept.
        /// </summary>
        private void IterateNextPlate()
        {
            ++m_iSpawnPatternIndex;

            if (m_iSpawnPatternIndex >= m_spawnPatternDistances.Count)
            {
                m_iSpawnPatternIndex = 0;
            }


            if(m_spawnPatternDistances[m_iSpawnPatternIndex] > m_smallSpacing)
            { 

                float phi = RandomGen.GetRand(0, 2.0f * (float)Math.PI);
                if(m_iSpawnPatternIndex == (m_spawnPatternDistances.Count - 1))
                {
                    m_DistanceFromCore = new Vector3();
                }
                else {
                    m_DistanceFromCore = RandomGen.GetRand(m_minCoreDist, m_maxCoreDist) * new Vector3((float)Math.Sin(phi), 0, (float)Math.Cos(phi));

                }

            }

        }


        public void GeneratePath(System.Collections.Generic.List<Vector3> widePath, System.Collections.Generic.List<Vector3> platePoints, float startHeight, float endHeight,
            List<GameplayComponents.Target> targets, World sim, List<GameplayComponents.Obstacle> obstacles, Screens.GameScreen screen)
        {
            List<Vector3> obstacleplatePoints = new List<Vector3>();

            //generate corepoints
            int currentPointNdx = 0;

            // The first plate sits one slot-0 gap below startHeight. Each later plate sits the
            // next slot's gap lower, so an offset chosen in IterateNextPlate applies to the plate
            // after that gap.
            float curHeightPos = startHeight - GetNextPlateHeight();
            while (curHeightPos > endHeight)
            {
                // Walks forward to the segment whose lower end is at or below the current height.
                // This relies on widePath falling in Y, and the index never moves back. Stopping
                // at Count - 2 keeps currentPointNdx + 1 in range.
                while (currentPointNdx < widePath.Count - 2)
                {
                    if (widePath[currentPointNdx + 1].Y <= curHeightPos)
                    {
                        break;
                    }
                    ++currentPointNdx;
                }

                // Fraction of the way down the segment: with endpoints at Y 100 and 60 and a
                // height of 90, lerp is 10 / 40 = 0.25.
                float lerp = (widePath[currentPointNdx].Y - curHeightPos) / (widePath[currentPointNdx].Y - widePath[currentPointNdx + 1].Y);
                Vector3 newCorePoint = widePath[currentPointNdx] * (1.0f - lerp) + widePath[currentPointNdx + 1] * (lerp);


                platePoints.Add(newCorePoint + GetNextPlateOffset(newCorePoint));
                // Plate positions are collected separately for the obstacle passes run after the
                // loop.
                obstacleplatePoints.Add(platePoints.Last());
                float scoreVal = 10.0f;
                // Offset or wide-break plates are worth 50 instead of 10.
                if (m_DistanceFromCore.LengthSquared() > .5f)
                {
                    scoreVal = 50.0f;
                }
                else if (m_bWideBreaks == true)
                {
                    scoreVal = 50.0f;
                }

                targets.Add(new GameplayComponents.Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[m_iSpawnPatternIndex], scoreVal, 5.0f));


                IterateNextPlate();
                curHeightPos -= GetNextPlateHeight();
            }

            // Two basic obstacle passes use overlapping radius bands, 20 to 60 and 50 to 90.
            BasicObstacleStrategy strat1 = new BasicObstacleStrategy();
            strat1.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 20.0f, 60.0f);
            strat1.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 50.0f, 90.0f);

            // Wide-break paths get a blocking pass and skip the randomly chosen strategy.
            if (m_bWideBreaks)
            {
                BlockingObstacleStrategy blockingStrat = new BlockingObstacleStrategy();
                blockingStrat.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 20.0f, 60.0f);
                return;
            }

            int strategyNdx = RandomGen.GetRandInt(0, 4);
            ObstacleSpawnStrategy strat2 = null;
            switch (strategyNdx)
            {
                case 0:
                    strat2 = new BasicObstacleStrategy();
                    break;
                case 1:
                    strat2 = new CornerObstacleStrategy();
                    break;
                case 2:
                    strat2 = new SpiralObstacleStrategy();
                    break;
                case 3:
                    strat2 = new TunnelObstacleStrategy();
                    break;
            }

            // The null check skips the extra pass when the drawn index matches none of the four
            // cases.
            if (strat2 != null)
            {
                strat2.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 15.0f, 30.0f);
            }

        }

    }
}
