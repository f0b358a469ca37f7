/*
 * Wraps one BEPU Capsule as a ShapeController, which the rest of the class always reads as
 * m_entities[0], and draws it with a pill mesh scaled each frame to the capsule's current size.
 */
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Primitives3D;
using RenderLibrary;
using Renderer3D;
using AvatarFreeFall;

namespace Shapes
{
    /// <summary>
    /// Shape controller for capsule
    /// </summary>
    public class CapsuleObj: ShapeController
    {
        private GeometricPrimitive m_pill;

        public CapsuleObj(World sim, Vector3 pos, float radius, float length)
            : base(sim)
        {
            // BEPU's Capsule takes length before radius, the reverse of this constructor's
            // parameter order.
            Capsule c = new Capsule(pos, length, radius, 10);
            m_entities.Add(c);
            sim.Space.Add(c);
            

            AddShapeToRender(c, sim);

            m_pill = new PillPrimitive(sim.Game.GraphicsDevice);
            m_drawItems.Add(m_pill);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.GameScreen.ENT_TYPES.CAPSULE;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Scale is diameter on X and Z and length on Y; for example, radius 1.5 and length 4
            // give (3, 4, 3).
            Matrix scaleMat = Matrix.CreateScale(((Capsule)m_entities[0]).Radius * 2, ((Capsule)m_entities[0]).Length, ((Capsule)m_entities[0]).Radius * 2);

            m_pill.Draw(scaleMat * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_world.Game.Camera.Position);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Scaling adds to the dimension rather than multiplying: X grows the radius and Y grows
        /// the length.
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
