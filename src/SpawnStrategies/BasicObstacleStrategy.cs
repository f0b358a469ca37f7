/*
 * Scatters kinematic obstacles around a descending path of points, using one random style per
 * call. Init picks the shape type, dimensions, orientation and spacing range. GenerateObstaclePath
 * then steps down the points' heights and drops a cluster on a ring around each interpolated path
 * position. GenerateEntity and GeneratePrim switch on the same type, so the bodies and the single
 * mesh they all share are built from the same dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameplayComponents;
using BEPUphysics.Entities;
using Renderer3D;
using Primitives3D;
using BEPUphysics;
using Objects;
using RenderLibrary;
using BEPUphysics.Entities.Prefabs;
using AvatarFreeFall;

namespace SpawnStrategies
{
    /// <summary>
    /// Generates shapes of various colors, scales, and configurations
    /// </summary>
    /// 
    public class BasicObstacleStrategy : ObstacleSpawnStrategy
    {
        /// <summary>
        /// When true, each obstacle is first turned about Y by its ring angle and then given the
        /// shared orientation. Otherwise all obstacles share m_defaultOrientation unchanged.
        /// </summary>
        private bool m_facesCore;
        private BEPUphysics.MathExtensions.Matrix3X3 m_defaultOrientation;
        private bool m_snapToGrid;
        private Color m_color;
        Vector3 m_Scales;
        private float m_minDensityRange;
        private float m_maxDensityRange;
        Screens.GameScreen.ENT_TYPES shapeType;

        private void Init(float minCoreRadius)
        {
            m_facesCore = RandomGen.GetRand(0f, 1f) < .5f;
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(0f, MathHelper.TwoPi), RandomGen.GetRand(0f, MathHelper.TwoPi), RandomGen.GetRand(0f, MathHelper.TwoPi));
            BEPUphysics.MathExtensions.Matrix3X3.CreateFromMatrix(ref rotMat, out m_defaultOrientation);
            m_snapToGrid = RandomGen.GetRand(0f, 1f) < .2f;
            m_color = new Color(RandomGen.GetRand(0f, 1f), RandomGen.GetRand(0f, 1f), RandomGen.GetRand(0f, 1f));
            // Rings at radius 50 or more get obstacles of 10 to 30 per axis instead of 2 to 10.
            if (minCoreRadius < 50)
            {
                m_Scales = new Vector3(RandomGen.GetRand(2f, 10f), RandomGen.GetRand(2f, 10f), RandomGen.GetRand(2f, 10f));
            }
            else
            {
                m_Scales = new Vector3(RandomGen.GetRand(10f, 30f), RandomGen.GetRand(10f, 30f), RandomGen.GetRand(10f, 30f));
            }

            // Step spacing depends only on the X scale. For example, a minimum of 12 plus an extra
            // 15 gives steps between 12 and 27.
            if (m_Scales.X < 10)
            {
                m_minDensityRange = RandomGen.GetRand(8f, 20f);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10f, 20f);
            }
            else
            {
                m_minDensityRange = RandomGen.GetRand(15f, 30f);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10f, 50f);
            }

            shapeType = (Screens.GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 4);
        }

        /// <summary>
        /// Generate a Basic Obstaclr path
        /// </summary>
        /// <param name="points">List of postiions</param>
        /// <param name="obstacles">List of Obstacles we are placing</param>
        /// <param name="screen">Screen game is played on</param>
        /// <param name="minCoreRadius">Core Radius</param>
        /// <param name="maxCoreRadius">Max Core</param>
        public void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, Screens.GameScreen screen, float minCoreRadius, float maxCoreRadius)
        {
            screen.World.Space.Update();
            // With fewer than two points there is no segment to interpolate, so nothing is placed
            // and Init is skipped.
            if (points.Count > 1)
            {
                Init(minCoreRadius);
                int pathPosition = 0; //index into widePath
                float heightPosition = points[0].Y; //where we are along the path

                // One primitive and one handler serve every obstacle created by this call, so they
                // all share shape, size and colour.
                GeometricPrimitive prim = GeneratePrim(shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);
                ShapeInstanceHandler handler = new ShapeInstanceHandler(EffectManager.LightingEffect, prim);
                handler.Color = GameplayComponents.ColorScapes.GetColor();

                while (heightPosition > points.Last().Y)
                {
                    // The height drops before the lookup, so on the last pass it can fall below
                    // the final point. For example, points at Y 100 and 0 with height 5 and a drop
                    // of 10 give -5 and lerp 1.05, which extrapolates past the end.
                    heightPosition -= RandomGen.GetRand(m_minDensityRange, m_maxDensityRange);

                    // Point Y values are assumed to decrease along the list. The index only moves
                    // forward and stops at the last segment.
                    while (pathPosition < points.Count - 2 && points[pathPosition + 1].Y > heightPosition) //go until heightPosition is located at the right spot in widepath, i.e. between pathPosition and pathPosition+1
                    {
                        pathPosition++;
                    }

                    float lerp = (points[pathPosition].Y - heightPosition) / (points[pathPosition].Y - points[pathPosition + 1].Y); //used to blend positions together
                    Vector3 corePos = points[pathPosition] * (1 - lerp) + points[pathPosition + 1] * lerp; //core Position, position imbetween wide path as determined by heightPosition

                    float obstacleCount = RandomGen.GetRandInt(1, 4);
                    //blocking structures
                    for (int x = 0; x < obstacleCount; x++)
                    {
                        // Each obstacle sits at the core's height, at a random radius between
                        // minCoreRadius and maxCoreRadius and a random angle around it.
                        float dist = RandomGen.GetRand(minCoreRadius, maxCoreRadius);
                        float angle = RandomGen.GetRand(0f, MathHelper.TwoPi);
                        Entity e = GenerateEntity(shapeType, screen.World,
                            corePos + new Vector3((float)(dist * Math.Sin(angle)), 0, (float)(dist * Math.Cos(angle))),
                            m_Scales.X, m_Scales.Y, m_Scales.Z);
                        if (m_facesCore)
                        {
                            e.OrientationMatrix = BEPUphysics.MathExtensions.Matrix3X3.CreateFromAxisAngle(new Vector3(0f, 1f, 0f), angle) * m_defaultOrientation;
                        }
                        else
                        {
                            e.OrientationMatrix = m_defaultOrientation;
                        }
                        // Kinematic bodies are not moved by gravity or collisions.
                        e.BecomeKinematic();
                        obstacles.Add(new Obstacle(handler, e, screen.World.Space));
                    }
                }
            }
        }


        /// <summary>
        /// Always builds a body of mass 10. Box reads dim1, dim2 and dim3 as width, height and
        /// length. Cone, capsule and cylinder read dim1 as height or length and dim2 as radius.
        /// Sphere reads only dim1, as its radius.
        /// </summary>
        public static Entity GenerateEntity(Screens.GameScreen.ENT_TYPES entityType, World sim, Vector3 position, float dim1, float dim2, float dim3)
        {
            Entity ent;
            switch (entityType)
            {
                case Screens.GameScreen.ENT_TYPES.CUBE: ent = new Box(position, dim1, dim2, dim3, 10); break;

                case Screens.GameScreen.ENT_TYPES.CONE: ent = new Cone(position, dim1, dim2, 10); break;
                case Screens.GameScreen.ENT_TYPES.CAPSULE: ent = new Capsule(position, dim1, dim2, 10); break;
                case Screens.GameScreen.ENT_TYPES.CYLINDER: ent = new Cylinder(position, dim1, dim2, 10); break;
                case Screens.GameScreen.ENT_TYPES.SPHERE: ent = new Sphere(position, dim1, 10); break;
                default: ent = new Sphere(position, dim1, 10); break;
            }
            return ent;
        }

        public static GeometricPrimitive GeneratePrim(Screens.GameScreen.ENT_TYPES entityType, Game1 game, float dim1, float dim2, float dim3)
        {
            switch (entityType)
            {
                case Screens.GameScreen.ENT_TYPES.CUBE: return new CubePrimitive(game.GraphicsDevice, dim1, dim2, dim3);
                case Screens.GameScreen.ENT_TYPES.CONE: return new ConePrimitive(game.GraphicsDevice, dim1, dim2);
                case Screens.GameScreen.ENT_TYPES.CAPSULE: return new PillPrimitive(game.GraphicsDevice, dim1, dim2);
                case Screens.GameScreen.ENT_TYPES.CYLINDER: return new CylinderPrimitive(game.GraphicsDevice, dim1, dim2);
                // The sphere mesh gets dim1 doubled, while the sphere body uses dim1 as its
                // radius. The fallback here is a cube, unlike the sphere fallback in
                // GenerateEntity.
                case Screens.GameScreen.ENT_TYPES.SPHERE: return new SpherePrimitive(game.GraphicsDevice, dim1 * 2);
                default: return new CubePrimitive(game.GraphicsDevice, dim1 * 2);
            }
        }

    }

}
