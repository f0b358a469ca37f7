/*
 * Wraps one BEPU cone of mass 10 as an editable shape and registers it with the physics space and
 * the render list. Draw stretches a cone primitive to the entity's current radius and height, and
 * ScaleX and ScaleY add deltas to those dimensions.
 */
namespace Shapes
{
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;
    using Primitives3D;
    
    public class ConeObj : ShapeController
    {
        private GeometricPrimitive m_cone;

        public ConeObj(AvatarFreeFall.World sim, Vector3 pos, float radius, float height) : base(sim)
        {
            // BEPU's Cone takes height before radius, which is why the arguments are swapped here.
            var cone = new Cone(pos, height, radius, 10.0f);
            m_entities.Add(cone);
            sim.Space.Add(cone);
            AddShapeToRender(cone,sim);
            m_cone = new ConePrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.GameScreen.ENT_TYPES.CONE;
        }
        public override void Draw(TimeTracker gameTime)
        {
            // A radius of 3 and a height of 5 give a scale of (6, 5, 6).
            Matrix modMatrix = Matrix.CreateScale(((Cone)m_entities[0]).Radius*2, ((Cone)m_entities[0]).Height, ((Cone)m_entities[0]).Radius*2);
            m_cone.Draw(modMatrix*m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix,m_color,m_world.Game.Camera.Position);
        }

        public override void ScaleX(float f)
        {
            ((Cone)m_entities[0]).Radius += f;
        }

        public override void ScaleY(float f)
        {
            ((Cone)m_entities[0]).Height += f;
        }
    
    } // ConeObj
	
} // Shapes
