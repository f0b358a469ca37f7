/*
 * Builds a vertical wall of physics obstacles as rings of eight identical shapes. The rings are
 * 200 units apart and placed on a circle of radius 200 around the vertical axis. Init
 * re-randomises one shape type, size and tilt for each call of GenerateObstaclePath, so every
 * piece in one path matches. GenerateEntity makes the BEPUphysics body and GeneratePrim the
 * matching drawable mesh. Both are static and take the same shape type and dimensions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests.CollisionAlgorithms;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.PositionUpdating;
using BEPUphysics.OtherSolvers;

using Renderer3D;

using GameplayComponents;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.Collision;
using Screens;
using Primitives3D;
using AvatarFreeFall;

namespace SpawnStrategies
{
    class OuterWallStrategy
    {
        /// <summary>
        /// Init always sets this true, so each piece is yawed by its ring angle.
        /// </summary>
        private bool m_facesCore;

        private BEPUphysics.MathExtensions.Matrix3X3 m_defaultOrientation;

        private Vector3 m_Scales;

        private Color m_color;

        /// <summary>
        /// Vertical spacing between rings.
        /// </summary>
        private float m_maxDensityRange;

        private GameScreen.ENT_TYPES shapeType;

        private void Init()
        {
            m_facesCore = true;
            Matrix orientation = Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(0, MathHelper.TwoPi),
                                                               RandomGen.GetRand(0, MathHelper.TwoPi),
                                                               RandomGen.GetRand(0, MathHelper.TwoPi));
            BEPUphysics.MathExtensions.Matrix3X3.CreateFromMatrix(ref orientation, out m_defaultOrientation);

            m_color = new Color(RandomGen.GetRand(0, 1),
                                RandomGen.GetRand(0, 1),
                                RandomGen.GetRand(0, 1));

            m_Scales = new Vector3(RandomGen.GetRand(30f, 60f),
                                   RandomGen.GetRand(30f, 60f),
                                   RandomGen.GetRand(30f, 60f));
            m_maxDensityRange = 200;

            // The shape comes from casting the result of RandomGen.GetRandInt(0, 4) to a shape
            // type. A value that no case matches takes the default branches of GenerateEntity and
            // GeneratePrim.
            shapeType = (GameScreen.ENT_TYPES)RandomGen.GetRandInt(0, 4);
        }

        public void GenerateObstaclePath(float startHeight, float endHeight, List<Obstacle> obstacles, GameScreen screen)
        {
            screen.World.Space.Update(); //needed so prev matrices are stored
            // Must run before GeneratePrim, which reads the shapeType and m_Scales chosen here.
            Init();

            float curHeight = startHeight;

            // One mesh and one handler serve every obstacle in the path, since all pieces share
            // the same shape and size.
            GeometricPrimitive prim = GeneratePrim(shapeType, screen.World.Game, m_Scales.X, m_Scales.Y, m_Scales.Z);

            ShapeInstanceHandler handler = new ShapeInstanceHandler(0, prim);
            handler.Color = GameplayComponents.ColorScapes.GetColor();

            float ringRadius = 200f;
            // Rings start one spacing below startHeight and continue while the height is above
            // endHeight, so the last ring can pass it. A start of 0 and an end of -500 give rings
            // at -200, -400 and -600.
            while (curHeight > endHeight)
            {

                float angle = 0f;

                curHeight -= m_maxDensityRange;

                Vector3 ringOrigin = new Vector3(0, curHeight, 0);

                for (int ii = 0; ii < 8; ++ii)
                {

                    // Angle 0 places a piece at (0, h, 200); a quarter turn places it at (200, h,
                    // 0).
                    Entity new_entity = GenerateEntity(shapeType, screen.World, ringOrigin + new Vector3(
                        (float)(ringRadius * Math.Sin(angle)),
                        0f,
                        (float)(ringRadius * Math.Cos(angle))
                    ), m_Scales.X, m_Scales.Y, m_Scales.Z);

                    if (m_facesCore)
                    {
                        // Yawing by the ring angle after the shared tilt makes every piece
                        // present the same face toward the axis.
                        new_entity.OrientationMatrix = (m_defaultOrientation * BEPUphysics.MathExtensions.Matrix3X3.CreateFromAxisAngle(new Vector3(0, 1, 0), angle));
                    }
                    else

                        new_entity.OrientationMatrix = m_defaultOrientation;

                    // Kinematic bodies move only when code moves them, not through gravity or
                    // collisions, so the ring keeps its shape.
                    new_entity.BecomeKinematic();
                    
                    Obstacle newObstacle = new Obstacle(handler, new_entity, screen.World.Space);
                    obstacles.Add(newObstacle);


                    // Eight 45-degree steps complete the circle.
                    angle += MathHelper.TwoPi/8;

                }//end for
            }//end while
        }//end GenerateObstaclePath

        public static Entity GenerateEntity(GameScreen.ENT_TYPES entityType, World sim, Vector3 position, float dim1, float dim2, float dim3)
        {

            Entity entity;

            // Every body has mass 10. Box takes width, height and length from dim1 to dim3. Cone
            // and cylinder take height dim1 and radius dim2, capsule takes length dim1 and radius
            // dim2, and sphere takes radius dim1.
            switch (entityType)
            {
                case GameScreen.ENT_TYPES.CUBE:

                    entity = new Box(position, dim1, dim2, dim3, 10);

                    break;

                case GameScreen.ENT_TYPES.CONE:

                    entity = new Cone(position, dim1, dim2, 10);

                    break;

                case GameScreen.ENT_TYPES.CAPSULE:

                    entity = new Capsule(position, dim1, dim2, 10);

                    break;

                case GameScreen.ENT_TYPES.CYLINDER:

                    entity = new Cylinder(position, dim1, dim2, 10);

                    break;

                case GameScreen.ENT_TYPES.SPHERE:

                    entity = new Sphere(position, dim1, 10);

                    break;

                default:

                    entity = new Sphere(position, dim1, 10);
                    break;

            }//end switch

            return entity;
        }//end GenerateEntity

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

                    // SpherePrimitive takes a diameter, so dim1 * 2 matches the Sphere body of
                    // radius dim1.
                    return new SpherePrimitive(game.GraphicsDevice, dim1*2);
                

                default:

                    // Unmatched types draw a cube of size dim1 * 2.
                    return new CubePrimitive(game.GraphicsDevice, dim1*2);
                    

            }//end switch

        }//end GeneratePrim

    };
}
