/*
 * Puts a sphere of the given radius and mass 10 into the world's physics space and render list,
 * then draws a sphere primitive each frame at the body's pose, in the shape's colour, lit from the
 * camera position.
 */
namespace Shapes
{
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;
    using Primitives3D;

    /// <summary>
    /// A sphere of a fixed radius.
    /// </summary>
    public class SphereObj : ShapeController
    {
        private GeometricPrimitive m_sphere;
        private float m_radius;

        public SphereObj(AvatarFreeFall.World sim, Vector3 pos, float radius) : base(sim)
        {
            var sphere = new Sphere(pos, radius, 10.0f);
            m_entities.Add(sphere);
            sim.Space.Add(sphere);
            AddShapeToRender(sphere, sim);

            m_sphere = new SpherePrimitive(sim.Game.GraphicsDevice);
            m_radius = radius;

            m_objType = Screens.GameScreen.ENT_TYPES.SPHERE;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // The unit primitive has a diameter of 1.
            Matrix modMatrix = Matrix.CreateScale(m_radius * 2);
            // Scaling comes first, so the primitive is sized in its own frame before the body's
            // rotation and position carry it; for example, a radius of 0.5 gives a scale of 1.
            m_sphere.Draw(modMatrix * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_world.Game.Camera.Position);
        }

    } // SphereObj

} // Shapes
