/*
 * Scatters kinematic obstacles down a descending path at random vertical gaps, each pushed
 * sideways from the path by one radius drawn between the core bounds. Init fixes the run's shape
 * type, size, gap range and orientation. The angle around the path turns by π after each obstacle,
 * so placements usually alternate sides, and it is occasionally redrawn. One primitive and
 * instance handler serve every obstacle of the run.
 */
namespace SpawnStrategies
{
    using System.Collections.Generic;
    using System.Linq;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.MathExtensions;
    using GameplayComponents;
    using Microsoft.Xna.Framework;
    using Primitives3D;
    using Renderer3D;
    using Screens;

    public class CornerObstacleStrategy : ObstacleSpawnStrategy
    {
        private bool m_facesCore;
        private Matrix3X3 m_defaultOrientation;
        private Color m_color;
        private Vector3 m_Scales;
        /// <summary>
        /// Bounds of the vertical gap between consecutive obstacles; larger shapes get wider
        /// spacing.
        /// </summary>
        private float m_minDensityRange, m_maxDensityRange;
        private GameScreen.ENT_TYPES shapeType;
        private void Init(float minCoreRadius)
        {
            m_facesCore = RandomGen.GetRand(0.0f, 1.0f) < 0.5f;
            Matrix m = Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(0, MathHelper.TwoPi), RandomGen.GetRand(0, MathHelper.TwoPi), RandomGen.GetRand(0, MathHelper.TwoPi));
            Matrix3X3.CreateFromMatrix(ref m, out m_defaultOrientation);
            m_color = new Color(RandomGen.GetRand(0.0f, 1.0f), RandomGen.GetRand(0.0f, 1.0f), RandomGen.GetRand(0.0f, 1.0f));
            if (minCoreRadius < 50)
            {
                m_Scales = new Vector3(RandomGen.GetRand(2, 10), RandomGen.GetRand(2, 10), RandomGen.GetRand(2, 10));
            }
            else
            {
                m_Scales = new Vector3(RandomGen.GetRand(10, 30), RandomGen.GetRand(10, 30), RandomGen.GetRand(10, 30));
            }
            // For X under 10 the minimum gap is 5–15 and the maximum adds 10–20, so a minimum of 8
            // plus 12 gives gaps of 8 to 20. Wider shapes use 15–30 plus 10–50.
            if (m_Scales.X < 10)
            {
                m_minDensityRange = RandomGen.GetRand(5.0f, 15.0f);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10.0f, 20.0f);
            }
            else
            {
                m_minDensityRange = RandomGen.GetRand(15.0f, 30.0f);
                m_maxDensityRange = m_minDensityRange + RandomGen.GetRand(10.0f, 50.0f);
            }
            shapeType = (GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 4);
        }

        public void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, GameScreen screen, float minCoreRadius, float maxCoreRadius)
        {
            screen.World.Space.Update();
            if (points.Count > 1)
            {
                Init(minCoreRadius);
                int curIntercept = 0;
                float heightOffset = points[0].Y;
                GeometricPrimitive p = GeneratePrim(shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);
                ShapeInstanceHandler handler = new ShapeInstanceHandler(0,p);
                handler.Color = ColorScapes.GetColor();

                // One radius serves the whole run, so every obstacle sits the same horizontal
                // distance from its path point.
                float radius = RandomGen.GetRand(minCoreRadius, maxCoreRadius);
                float theta = RandomGen.GetRand(0, MathHelper.TwoPi);
                // The loop runs while the current height is above the last point, so the step
                // taken in the final pass can end below it.
                while (heightOffset > points.Last().Y)
                {
                    heightOffset -= RandomGen.GetRand(m_minDensityRange, m_maxDensityRange);
                    // The search only moves forward: curIntercept stops on the segment containing
                    // the height, capped at Count - 2, which assumes Y falls along the path.
                    for (; curIntercept < points.Count - 2 && points[curIntercept + 1].Y > heightOffset; ++curIntercept)
                    {
                    }
                    // With points at Y 100, 50 and 0, a height of 80 gives t = (100 - 80) / 50 =
                    // 0.4. A final height of -10 gives t = 1.2, which extrapolates past the last
                    // point along the last segment.
                    float t = (points[curIntercept].Y - heightOffset) / (points[curIntercept].Y - points[curIntercept + 1].Y);
                    Vector3 curPos = points[curIntercept] * (1 - t) + points[curIntercept + 1] * t;
                    // The offset is (r sin θ, 0, r cos θ). With r = 60 and θ = 0 the obstacle sits
                    // at +60 on Z, and after the π turn it sits at -60.
                    Entity e = GenerateEntity(shapeType,screen.World, curPos + new Vector3((float)(radius * System.Math.Sin(theta)), 0, (float)(radius * System.Math.Cos(theta))), m_Scales.X, m_Scales.Y, m_Scales.Z);
                    if (m_facesCore)
                    {
                        // Facing obstacles add a Y-axis rotation by the same θ, so their
                        // orientation follows their side of the path.
                        e.OrientationMatrix = Matrix3X3.CreateFromAxisAngle(new Vector3(0, 1, 0), theta) * m_defaultOrientation;
                    }
                    else
                    {
                        e.OrientationMatrix = m_defaultOrientation;
                    }
                    e.BecomeKinematic();
                    obstacles.Add(new Obstacle(handler, e,screen.World.Space));
                    
                    // When this draw falls below 0.1, the angle is redrawn, which breaks the
                    // alternation.
                    if (RandomGen.GetRand(0, 1) < 0.1f)
                    {
                        theta = RandomGen.GetRand(0, MathHelper.TwoPi);
                    }
                    theta += MathHelper.Pi;
                }
            }
            
        }

        public static Entity GenerateEntity(GameScreen.ENT_TYPES entityType, AvatarFreeFall.World sim, Vector3 position, float dim1, float dim2, float dim3)
        {
            // dim1 and dim2 mean different sizes per BEPU type: width, height and length for Box;
            // height and radius for Cone and Cylinder; length and radius for Capsule. Sphere uses
            // a radius alone, and unmatched types also become a sphere.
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
                    // Twice dim1 goes to the sphere primitive, compared with the radius dim1 given
                    // to a sphere entity. Unmatched types draw as a cube of dim1 * 2.
                    return new SpherePrimitive(game.GraphicsDevice, dim1 * 2);
                default:
                    return new CubePrimitive(game.GraphicsDevice, dim1 * 2);
            }
        }
    } // CornerObstacleStrategy

} // SpawnStrategies
