/*
 * Builds a wavy chain of target plates and the obstacles around them. Init randomizes the spacing
 * mode, lateral offset, spin and bounce rates and the tone list; GeneratePath relies on all of
 * these. GeneratePath steps downward from startHeight to endHeight in fixed gaps, interpolates a
 * point on the wide path at each height, shifts it sideways by a sine-shaped amount in a slowly
 * turning direction, and adds a plate point and a scored, toned Target there. The plate points
 * then serve as the path for two basic obstacle passes and one further pass, blocking or random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.MathExtensions;
using Renderer3D;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using GameplayComponents;

namespace SpawnStrategies
{
    public class WaveStrategy : SpawnStrategy
    {
        #region Private Variables

        /// <summary>
        /// Counts the plates placed so far; it selects each plate's tone and drives its offset.
        /// Init resets it to 0.
        /// </summary>
        private int m_iSpawnIndex;
        private float m_fDistanceFromCore;
        private float m_fStartAngle;
        private float m_fSpinSpeed;
        private float m_fBounceSpeed;
        private List<float> m_tones;
        private bool m_bWideBreaks;

        #endregion

        #region Public Functions
        
        public void Init()
        {
            m_iSpawnIndex = 0;
            m_fStartAngle = RandomGen.GetRand( 0, MathHelper.Pi * 2 );
            
            // Roughly one level in five uses wide breaks. These give 170-unit plate gaps and
            // targets worth 50, instead of 50 and 10.
            m_bWideBreaks = RandomGen.GetRand( 0, 1 ) < 0.2f;
            m_fDistanceFromCore = RandomGen.GetRand( 40.0F, 70.0F );
            m_fSpinSpeed = RandomGen.GetRand( -.2f, .2f );
            m_fBounceSpeed = RandomGen.GetRand( .3f, .6f );

            // Tone count for this level; plates reuse the tones in a cycle.
            int numTones = RandomGen.GetRandInt(6, 13);
            m_tones = new List<float>( numTones );
            SpawnStrategyTools.GenerateTones(m_tones, numTones, 0);//Don't include zero tone in random choices.
        }

        public void GeneratePath( List<Vector3> widePath, 
                                  List<Vector3> platePoints, float startHeight, float endHeight,
                                  List<Target> targets, AvatarFreeFall.World sim, 
                                  List<Obstacle> obstacles, Screens.GameScreen screen)
        {
            List<Vector3> smallPath = new List<Vector3>();

            int curWidePointIndex = 0;
            float y = startHeight;

            y -= GetNextPlateHeight();//For first iteration..or else you may get a plate 5 units into the path...this breaks many things.

            while( y > endHeight ) 
            {
                while( curWidePointIndex < widePath.Count - 2 && widePath[curWidePointIndex + 1].Y > y)
                {
                    curWidePointIndex++;
                }

                // Fraction of the way down the current wide-path segment, as in the obstacle
                // strategies. Example: Y values of 200 and 100 with y = 150 give 0.5, the
                // midpoint.
                float percDist = (widePath[curWidePointIndex].Y - y) / 
                                 (widePath[curWidePointIndex].Y - widePath[curWidePointIndex+1].Y);

                Vector3 startVec = widePath[curWidePointIndex];
                Vector3 endVec = widePath[curWidePointIndex+1];

                Vector3 lerpedPos = startVec * (1 - percDist) + endVec * percDist;

                platePoints.Add(lerpedPos + GetNextPlateOffset(lerpedPos));
                // A second list holding only this call's plates; the obstacle strategies below
                // follow it.
                smallPath.Add(platePoints.Last());

                float scoreVal = 10.0f;
                if( m_bWideBreaks )
                    scoreVal = 50.0f;

                // The tone is taken by index modulo count. Example: with 8 tones, the tenth plate
                // (index 9) uses tone 1.
                targets.Add(new Target(sim, screen.GetTargetInstanceHandler(), platePoints.Last(), m_tones[m_iSpawnIndex % m_tones.Count], scoreVal, 5.0f));
                // Must follow the Target creation, so that the tone and the next offset both use
                // the index of the following plate.
                IterateNextPlate();

                y -= GetNextPlateHeight();
            }


            //Basic obstacle generation
            BasicObstacleStrategy basicObs = new BasicObstacleStrategy();
            // Two basic passes at overlapping radius bands, 20-60 and 50-90, place obstacles near
            // and far from the plate chain.
            basicObs.GenerateObstaclePath( smallPath, obstacles, screen, 20.0f, 60.0f );
            basicObs.GenerateObstaclePath( smallPath, obstacles, screen, 50.0f, 90.0f );

            if( m_bWideBreaks )
            {
                BlockingObstacleStrategy blockObs = new BlockingObstacleStrategy();
                blockObs.GenerateObstaclePath( smallPath, obstacles, screen, 20.0f, 60.0f );
            }
            else
            {
                // A value with no matching case leaves o null, and no extra pass runs.
                int val = RandomGen.GetRandInt( 0, 4 );

                ObstacleSpawnStrategy o = null;
                switch( val )
                {
                    case 0:
                        o = new BasicObstacleStrategy();
                        break;
                    case 1:
                        o = new CornerObstacleStrategy();
                        break;
                    case 2:
                        o = new SpiralObstacleStrategy();
                        break;
                    case 3:
                        o = new TunnelObstacleStrategy();
                        break;
                }

                if( o != null)
                o.GenerateObstaclePath( smallPath, obstacles, screen, 15.0f, 30.0f );
            }
            
        }

        #endregion

        #region Private Functions

        private float GetNextPlateHeight()
        {
            if( m_bWideBreaks )
                return 170;

            return 50;
        }

        private Vector3 GetNextPlateOffset(Vector3 corePos)
        {
            float angle = m_fStartAngle + m_iSpawnIndex * m_fSpinSpeed;
            // The direction turns by the spin speed per plate, and the distance follows sin(index
            // × bounce), so plates swing across the path. Example: index 0 gives sin 0 = 0, a
            // plate on the path itself; index 3 with bounce 0.5 and distance 50 gives about 0.997
            // × 50 ≈ 49.9. Negative sine values put the plate on the opposite side.
            return (float)System.Math.Sin(m_iSpawnIndex * m_fBounceSpeed) * m_fDistanceFromCore * new Vector3((float)System.Math.Sin(angle), 0, (float)System.Math.Cos(angle));
        }

        private void IterateNextPlate()
        {
            m_iSpawnIndex ++;
        }

        #endregion
    }
}
