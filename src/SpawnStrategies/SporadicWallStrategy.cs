/*
 * Lays plates down a descending path, spaced by random vertical gaps and offset sideways from the
 * path. Each plate gets a target, and every few plates a square grid of extra targets is added
 * around it. Init draws the random parameters and tone list and must run before GeneratePath.
 * GeneratePath walks down from startHeight toward endHeight, interpolating along widePath, then
 * passes the points it generated to BasicObstacleStrategy for two obstacle passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SpawnStrategies
{
    public class SporadicWallStrategy : SpawnStrategy
    {
        int m_iCountdownStart;
        /// <summary>
        /// Decremented on each plate and kept across GeneratePath calls, so a wall lands once every
        /// m_iCountdownStart + 1 plates. With a start of 3 the counter goes 2, 1, 0, -1: the fourth
        /// plate gets the wall and the counter resets to 3.
        /// </summary>
        int m_iCountdown;

        float m_fMaxCoreDist;
        int m_wallDim;
        float m_wallPieceDist;

        float m_minDistanceBetween;
        float m_maxDistanceBetween;

        List<float> m_tones;

        public void Init()
        {
            m_iCountdownStart = RandomGen.GetRandInt(3, 8);
            m_iCountdown = m_iCountdownStart;

            m_fMaxCoreDist = RandomGen.GetRand(80.0f, 200.0f);

            m_wallDim = RandomGen.GetRandInt(1, 4);
            // Spacing shrinks as the grid grows but never drops below 10. Dimension 2 with a draw
            // of 24 gives 12; dimension 3 with a draw of 24 gives 8, which is raised to 10.
            m_wallPieceDist = System.Math.Max(10.0f, RandomGen.GetRand(10.0f, 30.0f) / m_wallDim);

            m_minDistanceBetween = RandomGen.GetRand(30.0f, 70.0f);
            m_maxDistanceBetween = RandomGen.GetRand(70.0f, 150.0f);

            int numTones = RandomGen.GetRandInt(4, 9);
            m_tones = new List<float>();
            SpawnStrategyTools.GenerateTones(m_tones, 0, numTones);
        }

        public void GeneratePath(
            List<Vector3> widePath, List<Vector3> platePoints,
            float startHeight, float endHeight,
            List<GameplayComponents.Target> targets, AvatarFreeFall.World sim, List<GameplayComponents.Obstacle> obstacles,
            Screens.GameScreen screen)
        {
            List<int> scores = new List<int>();
            List<Vector3> corePathPoints = new List<Vector3>();

            int wideSearchIndex = 0;
            float currHeight = startHeight;
            currHeight -= GetNextPlateHeight();
            while (currHeight > endHeight)
            {
                // Moves to the segment whose lower end is at or below the current height, but
                // never past the second-last point, so widePath needs at least two points and is
                // read as descending.
                while (wideSearchIndex < widePath.Count - 2 &&
                    widePath[wideSearchIndex + 1].Y > currHeight)
                {
                    ++wideSearchIndex;
                }

                // Fraction of the way down the segment. With points at Y 100 and 60 and currHeight
                // 90, toPlus1 is 0.25, and corePos is 75% of the upper point plus 25% of the
                // lower.
                float toPlus1 = (widePath[wideSearchIndex].Y - currHeight) /
                    (widePath[wideSearchIndex].Y - widePath[wideSearchIndex + 1].Y);

                Vector3 corePos = widePath[wideSearchIndex] * (1.0f - toPlus1) + widePath[wideSearchIndex + 1] * toPlus1;

                platePoints.Add(corePos + GetNextPlateOffset(corePos));

                corePathPoints.Add(platePoints.Last());

                // Tones repeat in a cycle, indexed by the plate's position within this call.
                float tone = m_tones[(corePathPoints.Count - 1) % m_tones.Count];

                scores.Add(50);
                --m_iCountdown;
                if (m_iCountdown < 0)
                {
                    // Replaces the plain 50 score with a pool holding one 100 and random 10s and
                    // 25s, one score per grid cell; dimension 1 gives 9 scores.
                    scores.Clear();
                    scores.Add(100);
                    for (int i = 1; i < (m_wallDim * 2 + 1) * (m_wallDim * 2 + 1); ++i)
                    {
                        if (RandomGen.GetRand(0.0f, 1.0f) < 0.5f)
                            scores.Add(10);
                        else
                            scores.Add(25);
                    }

                    m_iCountdown = m_iCountdownStart;
                    for (int i = -m_wallDim; i <= m_wallDim; ++i)
                    {
                        for (int j = -m_wallDim; j <= m_wallDim; ++j)
                        {
                            if (i != 0 || j != 0)
                            {
                                // Each ring target takes a random score out of the pool. After
                                // every ring cell is filled, exactly one score is left at index 0
                                // for the centre target, and it may or may not be the 100.
                                int randIndex = RandomGen.GetRandInt(0, scores.Count);
                                targets.Add(new GameplayComponents.Target(
                                    sim,
                                    screen.GetTargetInstanceHandler(),
                                    platePoints.Last() + new Vector3(i * m_wallPieceDist, 0.0f, j * m_wallPieceDist),
                                    tone,
                                    scores[randIndex],
                                    5.0f));
                                scores.RemoveAt(randIndex);
                            }
                        }
                    }
                }

                targets.Add(new GameplayComponents.Target(
                    sim,
                    screen.GetTargetInstanceHandler(),
                    platePoints.Last(),
                    tone,
                    scores[0],
                    5.0f));
              
                scores.Clear();
                currHeight -= GetNextPlateHeight();
            }

            BasicObstacleStrategy obstacleGen = new BasicObstacleStrategy();
            obstacleGen.GenerateObstaclePath(corePathPoints, obstacles, screen, 20.0f, 60.0f);
            obstacleGen.GenerateObstaclePath(corePathPoints, obstacles, screen, 50.0f, 90.0f);
        }

        private float GetNextPlateHeight()
        {
            return RandomGen.GetRand(m_minDistanceBetween, m_maxDistanceBetween);
        }

        private Vector3 GetNextPlateOffset(Vector3 corePos)
        {
            float randomTheta = RandomGen.GetRand(0.0f, (float)System.Math.PI * 2);
            // The offset lies in the horizontal plane, with a random direction and a length up to
            // m_fMaxCoreDist, so the plate keeps the height taken from the path.
            return RandomGen.GetRand(0.0f, m_fMaxCoreDist) * new Vector3((float)System.Math.Sin(randomTheta), 0.0f, (float)System.Math.Cos(randomTheta));
        }
    }
}
