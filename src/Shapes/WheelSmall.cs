/*
 * Puts a cylinder of mass 10, radius 1 and height 0.5 into the world's physics space and render
 * list, then draws a cylinder primitive each frame at the body's pose, in the shape's colour.
 */
namespace Shapes
{
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;
    using Primitives3D;

    /// <summary>
    /// A small wheel: a short, wide cylinder of a fixed size.
    /// </summary>
    public class WheelSmall : ShapeController
    {
        private const float RADIUS = 1.0f;
        private const float HEIGHT = .5f;

        private GeometricPrimitive m_wheel;

        public WheelSmall(AvatarFreeFall.World sim, Vector3 pos) : base(sim)
        {
            var wheel = new Cylinder(pos, HEIGHT, RADIUS, 10.0f);
            m_entities.Add(wheel);
            sim.Space.Add(wheel);
            AddShapeToRender(wheel, sim);

            m_wheel = new CylinderPrimitive(sim.Game.GraphicsDevice);

            m_objType = Screens.GameScreen.ENT_TYPES.WHEEL_SMALL;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // The diameter of 2 goes across X and Z and HEIGHT along Y, the cylinder's axis,
            // before the body's transform turns and places it.
            Matrix modMatrix = Matrix.CreateScale(RADIUS * 2, HEIGHT, RADIUS * 2);
            m_wheel.Draw(modMatrix * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_world.Game.Camera.Position);
        }

    } // WheelSmall

} // Shapes
