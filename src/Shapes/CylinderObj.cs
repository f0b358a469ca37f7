/*
 * Wraps one BEPU cylinder of mass 10 as an editable shape and registers it with the physics space
 * and the render list. Draw stretches a cylinder primitive to the entity's diameter and height,
 * and ScaleX and ScaleY add deltas to radius and height.
 */
namespace Shapes
{
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;
    using Primitives3D;
    
    public class CylinderObj : ShapeController
    {
        private GeometricPrimitive m_cylinder;
        public CylinderObj(AvatarFreeFall.World sim, Vector3 pos, float radius, float height) : base(sim)
        {
            // BEPU's Cylinder takes height before radius.
            var cyl = new Cylinder(pos,height,radius,10.0f);
            m_entities.Add(cyl);
            sim.Space.Add(cyl);
            AddShapeToRender(cyl, sim);

            m_cylinder = new CylinderPrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.GameScreen.ENT_TYPES.CYLINDER;
        }
        public override void Draw(TimeTracker gameTime)
        {
            Matrix modMatrix = Matrix.CreateScale(((Cylinder)m_entities[0]).Radius*2, ((Cylinder)m_entities[0]).Height, ((Cylinder)m_entities[0]).Radius*2);
            m_cylinder.Draw(modMatrix*m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color,m_world.Game.Camera.Position);
        }

        /// <summary>
        /// This resizes the live entity, so the next Draw picks up the new radius. A delta of -1 on
        /// radius 3 draws at diameter 4.
        /// </summary>
        public override void ScaleX(float f)
        {
            ((Cylinder)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            ((Cylinder)m_entities[0]).Height += f;
        }

    
    } // CylinderObj

} // Shapes
