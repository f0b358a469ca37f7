/*
 * Places a run of kinematic obstacles down a descending path of points, each one pushed out
 * sideways to a fixed radius from the path. Init randomizes, once per call, the orientation, size,
 * vertical spacing and shape. GenerateObstaclePath then steps downward, interpolates a point on
 * the path at each height, and adds an obstacle at an angle that grows by π+0.25 each step, so
 * consecutive obstacles land on opposite sides while the pattern slowly turns. Every obstacle from
 * one call shares one primitive and one instance handler. The static GenerateEntity and
 * GeneratePrim map a shape type to a physics entity and a drawable primitive.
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
    public class SpiralObstacleStrategy : ObstacleSpawnStrategy
    {
        #region Private Member Variables

        /// <summary>
        /// Chosen with even odds in Init; when true, each obstacle is also rotated about Y by its
        /// own placement angle.
        /// </summary>
        private bool m_facesCore;
        private Matrix3X3 m_defaultOrientation;
        private Color m_color;

        //Density parameters.
        private Vector3 m_Scales;

        private float m_minDensityRange;
        private float m_maxDensityRange;

        private Screens.GameScreen.ENT_TYPES shapeType;
        #endregion

        #region Public Functions

        /// <summary>
        /// GenerateObstaclePath calls this first, since every field it reads is set here.
        /// </summary>
        void Init(float minCoreRadius)
        {
            m_facesCore = RandomGen.GetRand(0.0f, 1.0f) < 0.5f;

            Matrix rand = Matrix.CreateFromYawPitchRoll(
                RandomGen.GetRand(0, MathHelper.TwoPi),
                RandomGen.GetRand(0, MathHelper.TwoPi),
                RandomGen.GetRand(0, MathHelper.TwoPi));

            Matrix3X3.CreateFromMatrix(ref rand, out m_defaultOrientation);

            m_color = new Color(RandomGen.GetRand( 0, 1 ), RandomGen.GetRand( 0, 1 ), RandomGen.GetRand( 0, 1 ) );

            // A core radius under 50 gives sizes of 2 to 10 on each axis; otherwise sizes are 10
            // to 30.
            if (minCoreRadius < 50)
            {
                m_Scales = new Vector3(
                    RandomGen.GetRand(2f, 10f),
                    RandomGen.GetRand(2f, 10f),
                    RandomGen.GetRand(2f, 10f));//small
            }
            else
            {
                m_Scales = new Vector3(
                    RandomGen.GetRand(10f, 30f),
                    RandomGen.GetRand(10f, 30f),
                    RandomGen.GetRand(10f, 30f));//big
            }
            
            
            // The spacing band depends only on the X size. Example: a min of 8 and an extra of 12
            // make each downward step between 8 and 20.
            if (m_Scales.X < 10)
            {
                m_minDensityRange = RandomGen.GetRand(5.0F, 15.0F);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10.0F, 20.0F);
            }
            else
            {
                m_minDensityRange = RandomGen.GetRand(15.0F, 30.0F);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10.0F, 50.0F);
            }
            

            // The one shape type used for both the primitive and every entity in this run.
            shapeType = (Screens.GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 4);
        }

        public void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, Screens.GameScreen screen, float minCoreRadius, float maxCoreRadius)
        {
            screen.World.Space.Update();

            // Interpolation needs a pair of points, so a path with fewer than two produces no
            // obstacles.
            if (points.Count > 1)
            {
                Init(minCoreRadius);
                int curPointIndex = 0;

                float y = points[0].Y;

                // Built once from the random sizes and shared by every obstacle added in this
                // call.
                Primitives3D.GeometricPrimitive prim = GeneratePrim( shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);
                ShapeInstanceHandler instance = new ShapeInstanceHandler(0, prim);
                instance.Color = GameplayComponents.ColorScapes.GetColor();

                // The radius and starting angle are fixed for the call; only the angle changes per
                // obstacle.
                float dist = RandomGen.GetRand( minCoreRadius, maxCoreRadius );
                float randCircle = RandomGen.GetRand( 0, MathHelper.TwoPi );
                while( y > points.Last().Y )
                {
                    y -= RandomGen.GetRand(m_minDensityRange, m_maxDensityRange);

                    //Make sure we are between the proper points.
                    while( curPointIndex < points.Count - 2 && points[curPointIndex + 1].Y > y)
                    {
                        curPointIndex++;
                    }

                    // Fraction of the way down the current segment. Example: segment Y values of
                    // 100 and 60 with y = 90 give (100-90)/(100-60) = 0.25. The final step can
                    // take y below the last point, which pushes the fraction past 1 and carries
                    // the position beyond it.
                    float percDist = (points[curPointIndex].Y - y) / 
                                        (points[curPointIndex].Y - points[curPointIndex+1].Y);

                    Vector3 startVec = points[curPointIndex];
                    Vector3 endVec = points[curPointIndex+1];

                    Vector3 lerpedPos = startVec * (1 - percDist) + endVec * percDist;
                    // The offset lies on a horizontal circle around the path point. Example: dist
                    // 30 at angle 0 gives (0,0,30).
                    Entity e = ( GenerateEntity( shapeType, screen.World, lerpedPos + new Vector3( (float)(dist * System.Math.Sin( randCircle )), 0, (float)(dist * System.Math.Cos( randCircle ))) , m_Scales.X, m_Scales.Y, m_Scales.Z));
                    
                    if ( m_facesCore )
                    {
                        // Adds a yaw equal to the placement angle, so the obstacle turns together
                        // with its position around the vertical.
                        e.OrientationMatrix = m_defaultOrientation * Matrix3X3.CreateFromAxisAngle( new Vector3( 0, 1, 0 ), randCircle);
                    }
                    else
                    {
                        e.OrientationMatrix = m_defaultOrientation;
                    }

                    // Kinematic entities are not moved by gravity or collisions, so the obstacle
                    // stays where it was placed.
                    e.BecomeKinematic();
                    obstacles.Add( new Obstacle( instance, e, screen.World.Space ) );
                    // The two increments total π+0.25 per step. Example: 0, then π+0.25, then
                    // 2π+0.5, so every second obstacle returns to nearly the same side, 0.5 rad
                    // further around.
                    randCircle += .25f;

                    randCircle += MathHelper.Pi;
                }
            }

        }

        /// <summary>
        /// Every shape gets mass 10; only the box uses dim3. Types without a case produce a sphere.
        /// </summary>
        public static Entity GenerateEntity( Screens.GameScreen.ENT_TYPES entityType, AvatarFreeFall.World sim, Vector3 position, float dim1, float dim2, float dim3)
        {
                switch( entityType)
                {
                    case Screens.GameScreen.ENT_TYPES.CUBE:
                            return new Box( position, dim1, dim2 ,dim3, 10.0f);

                    case Screens.GameScreen.ENT_TYPES.CONE:
                            return new Cone( position, dim1, dim2, 10.0f );


                    case Screens.GameScreen.ENT_TYPES.CAPSULE:
                            return new Capsule( position, dim1, dim2, 10.0f );

                    case Screens.GameScreen.ENT_TYPES.CYLINDER:
                            return new Cylinder( position, dim1, dim2, 10.0f );

                    case Screens.GameScreen.ENT_TYPES.SPHERE:
                            return new Sphere( position, dim1, 10.0f);
                        
                    default:
                            return new Sphere( position, dim1, 10.0f );
                }
        }

        /// <summary>
        /// The sphere primitive receives twice dim1, while GenerateEntity gives the sphere entity
        /// dim1 itself.
        /// </summary>
        public static Primitives3D.GeometricPrimitive GeneratePrim( Screens.GameScreen.ENT_TYPES entityType, AvatarFreeFall.Game1 game, float dim1, float dim2, float dim3)
        {
            switch( entityType)
                {
                    case Screens.GameScreen.ENT_TYPES.CUBE:
                            return new Primitives3D.CubePrimitive( game.GraphicsDevice, dim1, dim2, dim3 );

                    case Screens.GameScreen.ENT_TYPES.CONE:
                            return new Primitives3D.ConePrimitive( game.GraphicsDevice, dim1, dim2 );


                    case Screens.GameScreen.ENT_TYPES.CAPSULE:
                            return new Primitives3D.PillPrimitive( game.GraphicsDevice, dim1, dim2 );

                    case Screens.GameScreen.ENT_TYPES.CYLINDER:
                            return new Primitives3D.CylinderPrimitive( game.GraphicsDevice, dim1, dim2 );

                    case Screens.GameScreen.ENT_TYPES.SPHERE:
                            return new Primitives3D.SpherePrimitive( game.GraphicsDevice, dim1 * 2 );
                        
                    default:
                            return new Primitives3D.CubePrimitive( game.GraphicsDevice, dim1 * 2 );
                }
        }
        #endregion
        
    }
}
