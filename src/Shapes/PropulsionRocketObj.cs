/*
 * A capsule-shaped physics object that pushes itself along its own up axis on every update. It
 * adds one capsule to the world's space and to the renderer. It draws that capsule with a pill
 * primitive sized from the capsule's current radius and length, and lets width and length grow or
 * shrink through the scale hooks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Primitives3D;
using Controllers;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.EntityStateManagement;
using AvatarFreeFall;
using Screens;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysicsDrawer.Models;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.BroadPhaseEntries;
using Renderer;
using GameplayComponents;
using BEPUphysics.Constraints;

namespace Shapes
{
    public class PropulsionRocketObj : ShapeController
    {
        GeometricPrimitive m_pill;

        // radius is half the width
        public PropulsionRocketObj(World sim, Vector3 pos, float radius, float length) : base(sim)
        {
            // The last argument is the capsule's mass.
            Capsule capsule = new Capsule(pos, length, radius, 10f); 
            m_entities.Add(capsule);
            sim.Space.Add(capsule);
            AddShapeToRender(capsule, sim);
            m_pill = new PillPrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = GameScreen.ENT_TYPES.ROCKET;
        }

        public override void Draw(TimeTracker gameTime) {
            World sim = m_world;

            // Scaled by diameter, length and diameter, so the drawn pill follows any changes made
            // by ScaleX and ScaleY.
            Matrix scale = Matrix.CreateScale(((Capsule)m_entities[0]).Radius * 2, ((Capsule)m_entities[0]).Length, ((Capsule)m_entities[0]).Radius * 2);
            m_pill.Draw(scale * (m_entities[0].WorldTransform), sim.Game.Camera.ViewMatrix, sim.Game.Camera.ProjectionMatrix, m_color, sim.Game.Camera.Position);
        }

        public override void Update(TimeTracker gameTime)
        {
            // Applied at the capsule's position along its local up, 2000 times the frame's
            // fraction of a second, so the push adds up to about 2000 per second at any frame
            // rate.
            m_entities[0].ApplyImpulse(m_entities[0].Position, m_entities[0].OrientationMatrix.Up * 2000.0f * gameTime.FractionOfSecond);
        }

        /// <summary>
        /// Adds f to the radius, so negative values shrink the capsule.
        /// </summary>
        public override void ScaleX(float f)
        {
            ((Capsule)m_entities[0]).Radius += f;
        }
        public override void ScaleY(float f)
        {
            ((Capsule)m_entities[0]).Length += f;
        }
    }
}
