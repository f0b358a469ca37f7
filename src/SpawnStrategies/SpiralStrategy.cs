using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameplayComponents;
using BEPUphysics.Entities;
using AvatarFreeFall;

namespace SpawnStrategies
{
    /// <summary>
    /// Spawn Strategy for creating a spiral path
    /// </summary>
    /// 
    public class SpiralStrategy : SpawnStrategy
    {
        private List<float> m_spawnPatternDistances;
        private int m_iSpawnPatternIndex;
        private float m_fDistanceFromCore;
        private float m_fSpinSpeed;
        private float m_smallSpacing;
        private List<float> m_tones;
        private float m_fScore;
        private bool m_bWideBreaks;

        /// <summary>
        /// Generate our spiral path
        /// </summary>
        public void Init()
        {
            // Base score per target; GetNextPlateOffset overwrites it for each plate.
            m_fScore = 10;

            m_spawnPatternDistances = new List<float>(); //generates the successive gaps between plate spawns
            m_iSpawnPatternIndex = 0; //index into spawn pattern distances
            m_fDistanceFromCore = RandomGen.GetRand(20, 40); //how far away from the center should the plates roughly spawn
            float space = RandomGen.GetRand(30, 60);
            float bigSpace = RandomGen.GetRand(100, 300);

            // About one course in five gets wide breaks: four times the small spacing and every
            // target worth 50.
            m_bWideBreaks = RandomGen.GetRand(0f, 1f) < .2f;
            if (m_bWideBreaks)
            {
                space *= 4;
                m_fScore = 50;
            }

            m_smallSpacing = space;
            // The pattern holds repeats-1 small gaps, then bigSpaces+1 big gaps, so it always has
            // at least five entries (4 small + 2 big when both counts are minimal).
            int repeats = RandomGen.GetRandInt(5, 12);
            int bigSpaces = RandomGen.GetRandInt(1, 5);
            for (int x = 0; x < repeats - 1; x++)
                m_spawnPatternDistances.Add(space);

            for (int x = 0; x < bigSpaces; x++)
                m_spawnPatternDistances.Add(bigSpace);

            m_spawnPatternDistances.Add(bigSpace);


            m_tones = new List<float>();
            SpawnStrategyTools.GenerateTones(m_tones, repeats, bigSpaces);
            // The first tone moves to the end so tones line up with the pattern index used when
            // each plate is placed.
            m_tones.Add(m_tones.First());
            m_tones.RemoveAt(0);

            m_fSpinSpeed = RandomGen.GetRand(.01f, .1f); //how fast the plate spawn pattern should move around the center axiz
        }

        /// <summary>
        /// Generate a path for our Spiral path
        /// </summary>
        /// <param name="widePath">Path of lines that we will follow</param>
        /// <param name="platePoints">Position of our plates</param>
        /// <param name="startHeight">whereon the path to start</param>
        /// <param name="endHeight">where on the path to end</param>
        /// <param name="targets">targets we have generated</param>
        /// <param name="sim">Physics World</param>
        /// <param name="obstacles">Obtacles we have generated</param>
        /// <param name="screen">Screen game is played on</param>
        public void GeneratePath(List<Vector3> widePath, List<Vector3> platePoints, float startHeight, float endHeight, List<Target> targets, World sim, List<Obstacle> obstacles, Screens.GameScreen screen)
        {
            List<Vector3> holePath = new List<Vector3>();
            
            int pathPosition = 0; //index into widePath
            float heightPosition = startHeight; //where we are along the path
            // The first plate sits one pattern gap below the start height.
            heightPosition -= GetNextPlateHeight(); //spacing from top
            while (heightPosition > endHeight)
            {
                // Stops at Count-2 so pathPosition+1 is always valid; widePath needs at least two
                // points.
                while (pathPosition < widePath.Count - 2 && widePath[pathPosition + 1].Y > heightPosition) //go until heightPosition is located at the right spot in widepath, i.e. between pathPosition and pathPosition+1
                {
                    pathPosition++;
                }

                // Fraction of the way from point pathPosition down to the next one; for Y 100 to
                // 50 and height 80 this gives 0.4. Points with equal Y divide by zero.
                float lerp = (widePath[pathPosition].Y - heightPosition) / (widePath[pathPosition].Y - widePath[pathPosition + 1].Y); //used to blend positions together

                Vector3 corePos = widePath[pathPosition] * (1 - lerp) + widePath[pathPosition + 1] * lerp; //core Position, position imbetween wide path as determined by heightPosition
                // The offset is read before the pattern index advances, so it matches the gap just
                // stepped over.
                platePoints.Add(corePos + GetNextPlateOffset(corePos));
                holePath.Add(platePoints.Last());
                // The tone is indexed by the pattern index, so m_tones must have at least as many
                // entries as the pattern.
                targets.Add(new Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[m_iSpawnPatternIndex], m_fScore, 5));

                IterateNextPlate();
                heightPosition -= GetNextPlateHeight(); //find spacing rotation for next plate
            }

            BasicObstacleStrategy misc = new BasicObstacleStrategy();
            // Two rings of scattered obstacles at different radii surround the plate path.
            misc.GenerateObstaclePath(holePath, obstacles, screen, 20, 60);
            misc.GenerateObstaclePath(holePath, obstacles, screen, 50, 90);

            if (m_bWideBreaks)
            {
                BlockingObstacleStrategy blocker = new BlockingObstacleStrategy();
                blocker.GenerateObstaclePath(holePath, obstacles, screen, 20, 60);
            }
            else
            {
                // Upper bound 4 lets all four cases occur here.
                int index = RandomGen.GetRandInt(0, 4);
                ObstacleSpawnStrategy strat = null;
                switch (index)
                {
                    case 0:
                        strat = new BasicObstacleStrategy(); break;
                    case 1:
                        strat = new CornerObstacleStrategy(); break;
                    case 2:
                        strat = new SpiralObstacleStrategy(); break;
                    case 3:
                        strat = new TunnelObstacleStrategy(); break;
                }
                if (strat != null)
                    strat.GenerateObstaclePath(holePath, obstacles, screen, 15, 30);
            }
        }

        /// <summary>
        /// Get height that we will be near next plate
        /// </summary>
        /// <returns>Height</returns>
        private float GetNextPlateHeight()
        {
            return m_spawnPatternDistances[m_iSpawnPatternIndex];
        }

        /// <summary>
        /// Gets a random depth into your path (not used)
        /// </summary>
        /// <param name="corePos">position</param>
        /// <returns>Random Offset</returns>
        private Vector3 GetNextPlateOffset(Vector3 corePos)
        {
            // Plates after a big gap land at a random angle and random distance up to the core
            // radius and are worth 50.
            if (m_spawnPatternDistances[m_iSpawnPatternIndex] > m_smallSpacing)
            {
                m_fScore = 50;
                float radAngle = RandomGen.GetRand(0, 2 * (float)Math.PI); //determines angle on the ring around the core for the next plate to spawn at.
                return RandomGen.GetRand(0, m_fDistanceFromCore) * new Vector3((float)Math.Sin(radAngle), 0, (float)Math.Cos(radAngle));
            }
            else
            {
                m_fScore = 10;
                if (m_bWideBreaks)
                    m_fScore = 50;
                // Plates after small gaps lie on a ring whose angle advances by spinSpeed turns
                // per pattern step, forming the spiral; with spinSpeed 0.05, index 5 is a quarter
                // turn.
                float radAngle = 2 * (float)Math.PI * m_iSpawnPatternIndex * m_fSpinSpeed; //determines angle on the ring around the core for the next plate to spawn at.
                return m_fDistanceFromCore * new Vector3((float)Math.Sin(radAngle), 0, (float)Math.Cos(radAngle));
            }
        }

        /// <summary>
        /// Iterate index for next plate
        /// </summary>
        private void IterateNextPlate()
        {
            // Wraps so the pattern repeats for as long as the path needs plates.
            m_iSpawnPatternIndex++;
            if (m_iSpawnPatternIndex >= m_spawnPatternDistances.Count)
                m_iSpawnPatternIndex = 0; //loop around i.e. list [2,6,10], indeces [0,1,2,0,1,...]
        }

    }
}
