/*
 * Places target plates in clusters along a descending polyline, with each cluster shifted sideways
 * from the path by one random offset, and ends each cluster with a square wall of scored targets.
 * Init must run first to build the gap cycle, the tone list and the wall size. GeneratePath
 * interpolates core points from widePath, adds the cluster offset and calls IterateNextPlate,
 * which draws a new offset whenever the cycle wraps. The collected plate positions then feed two
 * basic obstacle passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using AvatarFreeFall;

namespace SpawnStrategies
{
    public class OffsetCoresStrategy : SpawnStrategy
    {
        private List<float> m_spawnPatternDistances;
        private int m_iSpawnPatternIndex;
        private Vector3 m_DistanceFromCore;
        private float m_minCoreDist;
        private float m_maxCoreDist;
        /// <summary>
        /// Half-width of the wall grid in cells; the wall has (2 * m_wallDim + 1) squared targets.
        /// </summary>
        int m_wallDim;
        /// <summary>
        /// Grid spacing between wall targets, never below 10.
        /// </summary>
        float m_wallPieceDist;
        private System.Collections.Generic.List<float> m_tones;

        public void Init()
        {

            m_spawnPatternDistances = new List<float>();
            m_iSpawnPatternIndex = 0;
            m_minCoreDist = RandomGen.GetRand(5.0f, 25.0f);
            m_maxCoreDist = RandomGen.GetRand(30.0f, 50.0f);
            float phi = RandomGen.GetRand(0, 2.0f * (float)Math.PI);
            // Offset for the first cluster: a random angle on the XZ plane and a radius between
            // the minimum and maximum core distances.
            m_DistanceFromCore = RandomGen.GetRand(m_minCoreDist, m_maxCoreDist) * new Vector3((float)Math.Sin(phi), 0, (float)Math.Cos(phi));
            
            float dist = RandomGen.GetRand(20.0f, 40.0f);
            float end_dist = RandomGen.GetRand(60.0f, 100.0f);
            int num_plates_to_generate = RandomGen.GetRandInt(5, 12);


            // The cycle starts with one long gap (60 to 100) that leads into a new cluster. Then
            // come num_plates_to_generate - 1 regular gaps and a gap 2 to 3 times regular before
            // the wall slot, for num_plates_to_generate + 1 slots in all.
            m_spawnPatternDistances.Add(end_dist);
            for (int ndx = 0; ndx < (num_plates_to_generate-1); ++ndx)
            {
                m_spawnPatternDistances.Add(dist);
            }

            m_spawnPatternDistances.Add(dist* RandomGen.GetRand(2.0f, 3.0f));


            m_tones = new System.Collections.Generic.List<float>();

            // Requests one tone per cycle slot; the rotation below then shifts the tones by one
            // slot.
            SpawnStrategyTools.GenerateTones(m_tones, num_plates_to_generate+1, 0);

            m_tones.Add(m_tones.First());
            m_tones.RemoveAt(0);


            m_wallDim = RandomGen.GetRandInt(1, 4);
            // Wider walls use tighter spacing, clamped at 10: dim 2 with a draw of 24 gives 12,
            // while dim 3 with 24 gives 8, which is raised to 10.
            m_wallPieceDist =Math.Max(10.0f, RandomGen.GetRand(10.0f, 30) / m_wallDim);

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
        /// Advances the slot, and on wrap also draws a fresh offset. Every plate in one cycle
        /// therefore shares an offset, and the wall plate (last slot) is followed by the next
        /// cluster after the long slot-0 gap.
        /// </summary>
        private void IterateNextPlate()
        {
            ++m_iSpawnPatternIndex;

            if (m_iSpawnPatternIndex >= m_spawnPatternDistances.Count)
            {
                m_iSpawnPatternIndex = 0;
                float phi = RandomGen.GetRand(0, 2.0f * (float)Math.PI);
                
                    m_DistanceFromCore = RandomGen.GetRand(m_minCoreDist, m_maxCoreDist) * new Vector3((float)Math.Sin(phi), 0, (float)Math.Cos(phi));


            }
        }


        public void GeneratePath(System.Collections.Generic.List<Vector3> widePath, System.Collections.Generic.List<Vector3> platePoints, float startHeight, float endHeight,
            List<GameplayComponents.Target> targets, World sim, List<GameplayComponents.Obstacle> obstacles, Screens.GameScreen screen)
        {
            List<Vector3> obstacleplatePoints = new List<Vector3>();
            List<float> vecWallScores = new List<float>();
          //generate corepoints
            int currentPointNdx = 0;

            // Each plate sits the next slot's gap below the previous one, and widePath must fall
            // in Y. The inner walk stops at Count - 2 so the + 1 index stays valid.
            float curHeightPos = startHeight - GetNextPlateHeight();
            while (curHeightPos > endHeight)
            {
                while (currentPointNdx < widePath.Count - 2)
                {
                    if (widePath[currentPointNdx + 1].Y <= curHeightPos)
                    {
                        break;
                    }
                    ++currentPointNdx;
                }

                // With segment ends at Y 80 and 40 and a height of 70, lerp is 0.25 and the point
                // lies a quarter of the way down from the upper end.
                float lerp = (widePath[currentPointNdx].Y - curHeightPos) / (widePath[currentPointNdx].Y - widePath[currentPointNdx + 1].Y);
                Vector3 newCorePoint = widePath[currentPointNdx] * (1.0f - lerp) + widePath[currentPointNdx + 1] * (lerp);


                platePoints.Add(newCorePoint + GetNextPlateOffset(newCorePoint));
                obstacleplatePoints.Add(platePoints.Last());

                // The last slot builds the wall: a score pool of one entry per cell, first entry
                // 100 and the rest 10 or 25.
                if (this.m_iSpawnPatternIndex == (this.m_spawnPatternDistances.Count - 1))
                {
                    vecWallScores.Clear();
                    vecWallScores.Add(100.0f);

                    // The pool holds one score per grid cell: with m_wallDim 1 that is 3 * 3 = 9
                    // entries, the 100 plus eight random 10s or 25s.
                    for (int iWallIter = 1; iWallIter < (m_wallDim * 2 + 1) * (m_wallDim * 2 + 1); ++iWallIter)
                    {
                        if (RandomGen.GetRand(0.0f, 1.0f) < .5f)
                        {
                            vecWallScores.Add(10.0f);

                        }
                        else
                        {

                            vecWallScores.Add(25.0f);
                        }
                    }


               
                    // Each outer cell draws and removes a random score, so after the loop exactly
                    // one score remains for the center cell.
                    for (int i = -m_wallDim; i <= m_wallDim; ++i)
                    {
                        for (int j = -m_wallDim; j <= m_wallDim; ++j)
                        {
                            if (i == 0 && j == 0)
                                continue;
                        
                            // The draw uses the shrinking pool size as its bound, and the entry
                            // used is removed below, so each score goes to one cell.
                            int index = RandomGen.GetRandInt(0, vecWallScores.Count);
                        
                            // Outer cells sit on the XZ plane around the plate at multiples of
                            // m_wallPieceDist; i = 1, j = -1 with spacing 12 puts a target 12
                            // along X and 12 back along Z.
                            targets.Add(new GameplayComponents.Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last() + m_wallPieceDist * new Vector3(i, 0, j), m_tones[m_iSpawnPatternIndex], vecWallScores[index], 5.0f));
                        
                            vecWallScores.RemoveAt(index);
                        }
                    }
                


                    // The center plate takes the last remaining score, which can be the 100 entry
                    // or a smaller one.
                    targets.Add(new GameplayComponents.Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[m_iSpawnPatternIndex], vecWallScores[0], 5.0f));


                }
                else
                    targets.Add(new GameplayComponents.Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[m_iSpawnPatternIndex], 10.0f, 5.0f));
                
            
                IterateNextPlate();
                curHeightPos -= GetNextPlateHeight();
            }




            // Only basic obstacles are added here, in two overlapping radius bands.
            BasicObstacleStrategy strat1 = new BasicObstacleStrategy();
            strat1.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 20.0f, 60.0f);
          strat1.GenerateObstaclePath(obstacleplatePoints, obstacles, screen, 50.0f, 90.0f);

        }



    }
}
