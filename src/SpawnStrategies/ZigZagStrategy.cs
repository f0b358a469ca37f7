using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameplayComponents;
using BEPUphysics.Entities;
using Screens;
using AvatarFreeFall;

namespace SpawnStrategies
{
    /// <summary>
    /// A strategy to create a zig zag path for our balls to follow
    /// </summary>
    public class ZigZagStrategy : SpawnStrategy
    {
        private List<float> m_tones;
        private bool m_bWideBreaks;

        public void Init()
        {
            // Produces six to twelve tones; targets cycle through them.
            int repeats = RandomGen.GetRandInt(6, 13);
            m_tones = new List<float>();
            m_bWideBreaks = RandomGen.GetRand(0f, 1f) < .2f;
            SpawnStrategyTools.GenerateTones(m_tones, repeats, 0);
        }

        /// <summary>
        /// Create a path for our balls to follow
        /// </summary>
        /// <param name="widePath">Path to follow</param>
        /// <param name="platePoints">positions</param>
        /// <param name="startHeight">Point along path to start</param>
        /// <param name="endHeight">Point along path to end</param>
        /// <param name="targets">The targets we are generating</param>
        /// <param name="sim">Physics World</param>
        /// <param name="obstacles">List of our obstacles we have generated</param>
        /// <param name="screen">Screen game is played on</param>
        public void GeneratePath(List<Vector3> widePath, List<Vector3> platePoints, float startHeight, float endHeight, List<Target> targets, World sim, List<Obstacle> obstacles, GameScreen screen)
        {
            Init();

            List<Vector3> holePath = new List<Vector3>();

            // Each gap is between 100 and 200.
            float minSpace = 100; 
            float maxSpace = 200; 
            float minDeviation = 20; 
            float maxDeviation = 40; 
            // Targets along the deviated path are spaced evenly by this one value; wide breaks
            // make it four times larger.
            float randSideSpace = RandomGen.GetRand(40, 80);

            if (m_bWideBreaks)
                randSideSpace *= 4;

            List<Vector3> sideDevPath = new List<Vector3>();
            
            int pathPosition = 0; //index into widePath
            float heightPosition = startHeight; //where we are along the path
            heightPosition -= RandomGen.GetRand(minSpace, maxSpace); // spacing from top
            while (heightPosition > endHeight)
            {
                while (pathPosition < widePath.Count - 2 && widePath[pathPosition + 1].Y > heightPosition) //go until heightPosition is located at the right spot in widepath, i.e. between pathPosition and pathPosition+1
                {
                    pathPosition++;
                }

                float lerp = (widePath[pathPosition].Y - heightPosition) / (widePath[pathPosition].Y - widePath[pathPosition + 1].Y); //used to blend positions together

                Vector3 corePos = widePath[pathPosition] * (1 - lerp) + widePath[pathPosition + 1] * lerp; //core Position, position imbetween wide path as determined by heightPosition


                float angle = RandomGen.GetRand(0f, MathHelper.TwoPi);
                float dist = RandomGen.GetRand(minDeviation, maxDeviation);
                // Each sample is pushed 20..40 units sideways in a random direction, giving the
                // zig-zag.
                sideDevPath.Add(corePos + (dist * new Vector3((float)Math.Sin(angle), 0, (float)Math.Cos(angle))));
                heightPosition -= RandomGen.GetRand(minSpace, maxSpace); // spacing from top
            }

            if (sideDevPath.Count > 1)
            {
                // The last point is pinned to endHeight so the second walk can reach the end of
                // the course.
                sideDevPath[sideDevPath.Count - 1] = new Vector3(sideDevPath.Last().X, endHeight, sideDevPath.Last().Z);
                pathPosition = 0; //index into widePath
                heightPosition = sideDevPath[0].Y; //where we are along the path, from its first point
                heightPosition -= randSideSpace; // spacing from top
                while (heightPosition > endHeight)
                {
                    while (pathPosition < sideDevPath.Count - 2 && sideDevPath[pathPosition + 1].Y > heightPosition) //go until heightPosition is located at the right spot in widepath, i.e. between pathPosition and pathPosition+1
                    {
                        pathPosition++;
                    }

                    float lerp = (sideDevPath[pathPosition].Y - heightPosition) / (sideDevPath[pathPosition].Y - sideDevPath[pathPosition + 1].Y); //used to blend positions together
                    Vector3 corePos = sideDevPath[pathPosition] * (1 - lerp) + sideDevPath[pathPosition + 1] * lerp; //core Position, position imbetween wide path as determined by heightPosition

                    platePoints.Add(corePos);
                    holePath.Add(platePoints.Last());

                    float scoreVal = 10;
                    if (m_bWideBreaks)
                        scoreVal = 50;

                    // The modulo lets the tone list repeat when there are more targets than tones.
                    targets.Add(new Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[(holePath.Count - 1) % m_tones.Count], scoreVal, 5));

                    heightPosition -= randSideSpace;
                }
            }

            BasicObstacleStrategy misc = new BasicObstacleStrategy();
            misc.GenerateObstaclePath(holePath, obstacles, screen, 20, 60);
            misc.GenerateObstaclePath(holePath, obstacles, screen, 50, 90);

            if (m_bWideBreaks) 
            {
                BlockingObstacleStrategy blocker = new BlockingObstacleStrategy();
                blocker.GenerateObstaclePath(holePath, obstacles, screen, 10, 30);
            }
            else
            {
            // Upper bound 3 means only the first three cases are ever picked here.
            int index = RandomGen.GetRandInt(0, 3);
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
    }
}
