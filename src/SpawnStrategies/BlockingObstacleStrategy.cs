/*
 * Spawns one kinematic obstacle per segment of a descending path. Init picks a random shape type,
 * size and orientation shared by the whole run, and one primitive and instance handler are built
 * for that shape. Each obstacle sits at the height midway between consecutive path points,
 * interpolated onto the path. The static factories map a shape type to a physics entity and to a
 * primitive.
 */
namespace SpawnStrategies
{
    using System.Collections.Generic;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.MathExtensions;
    using GameplayComponents;
    using Microsoft.Xna.Framework;
    using Primitives3D;
    using Renderer3D;
    using Screens;

    public class BlockingObstacleStrategy : ObstacleSpawnStrategy
    {
        /// <summary>
        /// Set per run by a coin flip in Init. When it is set, each obstacle's orientation gains
        /// the running Y-axis turn.
        /// </summary>
        private bool m_facesCore;
        private Matrix3X3 m_defaultOrientation;
        private Color m_color;

        private Vector3 m_Scales;

        private GameScreen.ENT_TYPES shapeType;

        private void Init(float minCoreRadius)
        {
            m_facesCore = RandomGen.GetRand(0.0f, 1.0f) < 0.5f;
            Matrix m = Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(0, MathHelper.TwoPi), RandomGen.GetRand(0, MathHelper.TwoPi), RandomGen.GetRand(0, MathHelper.TwoPi));
            Matrix3X3.CreateFromMatrix(ref m, out m_defaultOrientation);
            m_color = new Color(RandomGen.GetRand(0.0f, 1.0f), RandomGen.GetRand(0.0f, 1.0f), RandomGen.GetRand(0.0f, 1.0f));
            // Small cores get a long first dimension of 3 × (4 to 10), with 2–10 for the other
            // two. Larger cores use wider ranges, halving the draw for the second and third
            // dimensions.
            if (minCoreRadius < 50)
            {
                m_Scales = new Vector3(3.0f * RandomGen.GetRand(4, 10), RandomGen.GetRand(2, 10), RandomGen.GetRand(2, 10));
            }
            else
            {
                m_Scales = new Vector3(3.0f * RandomGen.GetRand(10, 30), RandomGen.GetRand(10, 30) / 2, RandomGen.GetRand(10, 30) / 2);
            }
            shapeType = (GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 3);
        }

        public void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, GameScreen screen, float minCoreRadius, float maxCoreRadius)
        {
            // Advances the physics space once before any obstacle of this run is created.
            screen.World.Space.Update();
            if (points.Count > 1)
            {
                Init(minCoreRadius);
                int curIntercept = 0;
                float heightOffset = points[0].Y;
                GeometricPrimitive p = GeneratePrim(shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);
                // Every obstacle of the run shares this handler and its primitive.
                ShapeInstanceHandler handler = new ShapeInstanceHandler(0, p);
                handler.Color = ColorScapes.GetColor();
                float theta = 0.0f;
                for (int startPoint = 0; startPoint < points.Count - 1; )
                {
                    // The height midway along the current pair: points with Y 100 and 80 give 90.
                    heightOffset = (points[startPoint] + points[startPoint + 1]).Y / 2;
                    ++startPoint;
                    // curIntercept never resets and stops at Count - 2, so the search assumes Y
                    // falls along the path. It advances while the next point is still above the
                    // target height.
                    for (; curIntercept < points.Count - 2 && points[curIntercept + 1].Y > heightOffset; ++curIntercept)
                    {
                    }
                    // With points at Y 100, 80 and 40, the second pair's height of 60 puts
                    // curIntercept at 1 and gives t = (80 - 60) / (80 - 40) = 0.5.
                    float t = (points[curIntercept].Y - heightOffset) / (points[curIntercept].Y - points[curIntercept + 1].Y);
                    Vector3 curPos = points[curIntercept] * (1 - t) + points[curIntercept + 1] * t;
                        
                    Entity e = GenerateEntity(shapeType, screen.World, curPos, m_Scales.X, m_Scales.Y, m_Scales.Z);
                    if (m_facesCore)
                    {
                        e.OrientationMatrix = Matrix3X3.CreateFromAxisAngle(new Vector3(0, 1, 0), theta) * m_defaultOrientation;
                    }
                    else
                    {
                        e.OrientationMatrix = m_defaultOrientation;
                    }
                    e.BecomeKinematic();
                    obstacles.Add(new Obstacle(handler, e, screen.World.Space));
                    // Adding π/4 per obstacle turns facing obstacles a full circle every eight
                    // obstacles.
                    theta += MathHelper.Pi / 4;
                }
            }
        }

        public static Entity GenerateEntity(GameScreen.ENT_TYPES entityType, AvatarFreeFall.World sim, Vector3 position, float dim1, float dim2, float dim3)
        {
            // The argument meanings follow each BEPU constructor. Box uses all three as width,
            // height and length, Cone and Cylinder take height then radius, Capsule takes length
            // then radius, and Sphere takes only a radius. Unmatched types become a sphere.
            switch (entityType)
            {
                case GameScreen.ENT_TYPES.CUBE:
                    return new Box(position, dim1, dim2, dim3, 10.0f);
                case GameScreen.ENT_TYPES.CONE:
                    return new Cone(position, dim1, dim2, 10.0f);
                case GameScreen.ENT_TYPES.CAPSULE:
                    return new Capsule(position, dim1, dim2, 10.0f);
                case GameScreen.ENT_TYPES.CYLINDER:
                    return new Cylinder(position, dim1, dim2, 10.0f);
                case GameScreen.ENT_TYPES.SPHERE:
                    return new Sphere(position, dim1, 10.0f);
                default:
                    return new Sphere(position, dim1, 10.0f);
            }
        }

        public static GeometricPrimitive GeneratePrim(GameScreen.ENT_TYPES entityType, AvatarFreeFall.Game1 game, float dim1, float dim2, float dim3)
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
                    // The sphere primitive receives twice dim1, which a sphere entity takes as its
                    // radius. Unmatched types get a cube sized dim1 * 2.
                    return new SpherePrimitive(game.GraphicsDevice, dim1 * 2);
                default:
                    return new CubePrimitive(game.GraphicsDevice, dim1 * 2);
            }
        }
    } // BlockingObstacleStrategy

} // SpawnStrategies
