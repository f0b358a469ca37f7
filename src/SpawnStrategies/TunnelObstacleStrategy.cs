/*
 * Builds a tunnel of kinematic obstacles along a path that descends in Y. GenerateObstaclePath
 * picks random per-tunnel settings through Init, then steps downward along the points and places a
 * ring of six identical entities around each interpolated position. All rings share one rendered
 * primitive and one ShapeInstanceHandler, and each entity is wrapped in an Obstacle appended to
 * the caller's list. GenerateEntity and GeneratePrim map a shape type to a BEPUphysics entity and
 * a Primitives3D mesh with the same dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameplayComponents;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using AvatarFreeFall;
using Primitives3D;
using BEPUphysics.MathExtensions;
using Renderer3D;
using Screens;
namespace SpawnStrategies
{
    public class TunnelObstacleStrategy : ObstacleSpawnStrategy
    {
        /// <summary>
        /// When true, each ring member is turned about Y by its angle around the ring, so all
        /// present the same side to the path; otherwise they all share m_defaultOrientation.
        /// </summary>
        bool m_facesCore;
        Matrix3X3 m_defaultOrientation;
        Color m_color;
        Vector3 m_Scales;
        float m_minDensityRange;
        float m_maxDensityRange;
        GameScreen.ENT_TYPES shapeType;
        /// <summary>
        /// A minCoreRadius under 50 gives scales of 2 to 5, otherwise 10 to 30. The X scale then
        /// picks the ring spacing: under 10 gives m_maxDensityRange of 40 to 80, otherwise 75 to
        /// 115.
        /// </summary>
        void Init(float minCoreRadius)
        {
            m_facesCore = RandomGen.GetRand(0, 1) < .5f;
            Matrix orient = Matrix.CreateFromYawPitchRoll(
                RandomGen.GetRand(0, MathHelper.TwoPi),
                RandomGen.GetRand(0, MathHelper.TwoPi),
                RandomGen.GetRand(0, MathHelper.TwoPi));
            Matrix3X3.CreateFromMatrix(ref orient, out m_defaultOrientation);
            m_color = new Color(RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1));
            if (minCoreRadius < 50)
                m_Scales = new Vector3(RandomGen.GetRand(2, 5), RandomGen.GetRand(2, 5), RandomGen.GetRand(2, 5));
            else
                m_Scales = new Vector3(RandomGen.GetRand(10, 30), RandomGen.GetRand(10, 30), RandomGen.GetRand(10, 30));
            if (m_Scales.X < 10)
            {
                m_minDensityRange = RandomGen.GetRand(20, 40);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(20, 40);
            }
            else
            {
                m_minDensityRange = RandomGen.GetRand(45, 55);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(30, 60);
            }
            shapeType = (GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 4);
        }
        public void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, GameScreen screen, float minCoreRadius, float maxCoreRadius)
        {
            // The physics space is stepped once before any new entities are created.
            screen.World.Space.Update();
            // Interpolation needs at least two points; with fewer, nothing is spawned.
            if (points.Count > 1)
            {
                Init(minCoreRadius);
                int pointIndex = 0;
                float y = points[0].Y;
                GeometricPrimitive rend = GeneratePrim(shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);
                ShapeInstanceHandler inst = new ShapeInstanceHandler(0, rend);
                inst.Color = ColorScapes.GetColor();
                // One radius is chosen per tunnel, so every ring has the same width.
                float radius = RandomGen.GetRand(minCoreRadius, maxCoreRadius);
                // The loop tests y before stepping down, so the last ring can land up to one
                // spacing below the final point.
                while (y > points.Last().Y)
                {
                    float angleOffset = 0;
                    y -= m_maxDensityRange;
                    // Advances to the segment whose lower end is at or below y; the Count - 2 cap
                    // keeps pointIndex + 1 valid.
                    while (pointIndex < points.Count - 2 && points[pointIndex + 1].Y > y)
                        ++pointIndex;
                    // For segment ends at Y 100 and 0 and y = 70, perc is 0.3 and pos is 70% of
                    // the upper point plus 30% of the lower. Below the final point, perc exceeds 1
                    // and pos extends along the last segment.
                    float perc = (points[pointIndex].Y - y) / (points[pointIndex].Y - points[pointIndex + 1].Y);
                    Vector3 pos = points[pointIndex] * (1 - perc) + points[pointIndex + 1] * perc;
                    // Six entities at 60 degree steps in the XZ plane around pos; angle 0 places
                    // one at +Z times radius.
                    for (int i = 0; i < 6; ++i)
                    {
                        Entity ent = GenerateEntity(shapeType,
                            screen.World, 
                            pos+ new Vector3((float)(radius*Math.Sin(angleOffset)),0,(float)(radius*Math.Cos(angleOffset))),
                            m_Scales.X, m_Scales.Y, m_Scales.Z
                            );
                        if (m_facesCore)
                        {
                            ent.OrientationMatrix =
                                m_defaultOrientation * Matrix3X3.CreateFromAxisAngle(new Vector3(0, 1, 0), angleOffset);
                        }
                        else
                        {
                            ent.OrientationMatrix = m_defaultOrientation;
                        }
                        // Kinematic entities in BEPUphysics are not moved by forces or collisions,
                        // so the ring keeps its shape.
                        ent.BecomeKinematic();
                        obstacles.Add(new Obstacle(inst, ent, screen.World.Space));
                        angleOffset += MathHelper.TwoPi / 6;
                    }
                }
            }
        }
        /// <summary>
        /// Every entity gets mass 10. The box uses all three dimensions, cone, capsule and cylinder
        /// use the first two, and the sphere and the fallback use only dim1.
        /// </summary>
        public static Entity GenerateEntity(GameScreen.ENT_TYPES entityType, World sim, Vector3 position, float dim1, float dim2, float dim3)
        {
            switch (entityType)
            {
                case GameScreen.ENT_TYPES.CUBE:
                    return new BEPUphysics.Entities.Prefabs.Box(position, dim1, dim2, dim3, 10);
                case GameScreen.ENT_TYPES.CONE:
                    return new BEPUphysics.Entities.Prefabs.Cone(position, dim1, dim2, 10);
                case GameScreen.ENT_TYPES.CAPSULE:
                    return new BEPUphysics.Entities.Prefabs.Capsule(position, dim1, dim2, 10);
                case GameScreen.ENT_TYPES.CYLINDER:
                    return new BEPUphysics.Entities.Prefabs.Cylinder(position, dim1, dim2, 10);
                case GameScreen.ENT_TYPES.SPHERE:
                    return new BEPUphysics.Entities.Prefabs.Sphere(position, dim1, 10);
                default:
                    return new BEPUphysics.Entities.Prefabs.Sphere(position, dim1, 10);
            }
        }
        /// <summary>
        /// The sphere mesh is given dim1 * 2, twice the value the matching Sphere entity receives.
        /// </summary>
        public static GeometricPrimitive GeneratePrim(GameScreen.ENT_TYPES entityType, Game1 game, float dim1, float dim2, float dim3)
        {
            switch (entityType)
            {
                case GameScreen.ENT_TYPES.CUBE:
                    return new CubePrimitive(game.GraphicsDevice, dim1, dim2, dim3);
                case GameScreen.ENT_TYPES.CONE:
                    return new ConePrimitive(game.GraphicsDevice, dim1, dim2);
                case GameScreen.ENT_TYPES.CAPSULE:
                    return new PillPrimitive(game.GraphicsDevice, dim1, dim2);
                case GameScreen.ENT_TYPES.CYLINDER:
                    return new CylinderPrimitive(game.GraphicsDevice, dim1, dim2);
                case GameScreen.ENT_TYPES.SPHERE:
                    return new SpherePrimitive(game.GraphicsDevice, dim1*2);
                default:
                    return new CubePrimitive(game.GraphicsDevice, dim1 * 2);
            }
        }
    }
}
