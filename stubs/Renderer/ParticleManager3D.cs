// Stand-in for the rendering library the game draws through: simple 3-D particles drawn as
// small spheres. SceneRenderer moves them in its Update and draws them in RenderScene.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer;

namespace Renderer3D
{
    /// <summary>
    /// A pool of 3-D particles. They are drawn with the view and projection of the last 3-D shape
    /// drawn in the frame, which is the game camera's during play.
    /// </summary>
    public static class ParticleManager3D
    {
        private static List<Particle3D> m_particles = new List<Particle3D>();
        private static GeometricPrimitive m_shape;

        /// <summary>
        /// A particle that is not in use; it shows once Initialize is called on it.
        /// </summary>
        public static Particle3D GetParticle()
        {
            Particle3D particle = m_particles.Find(p => !p.Active);
            if (particle == null)
            {
                particle = new Particle3D();
                m_particles.Add(particle);
            }
            return particle;
        }

        internal static void Update(TimeTracker t)
        {
            foreach (Particle3D p in m_particles)
            {
                p.Update(t.FractionOfSecond);
            }
        }

        internal static void Draw(GraphicsDevice device)
        {
            if (!m_particles.Exists(p => p.Active))
                return;
            if (m_shape == null)
                m_shape = new SpherePrimitive(device);
            foreach (Particle3D p in m_particles)
            {
                if (p.Active)
                    p.Draw(m_shape);
            }
        }
    }

    /// <summary>
    /// One 3-D particle: it moves under gravity while its size and colour blend from their start
    /// to their end values over its life.
    /// </summary>
    public class Particle3D
    {
        private Vector3 m_position, m_velocity, m_gravity;
        private float m_age, m_life;
        private bool m_fadesOut, m_additive;
        private Color m_startColor, m_fadeColor;
        private float m_startSize, m_endSize;

        internal bool Active { get; private set; }

        /// <summary>
        /// Starts the particle. image is what the library would draw it with; the stand-in draws a
        /// sphere, so it is not used (the game passes null). Sizes are diameters in world units.
        /// </summary>
        public void Initialize(SpriteImage image, Vector3 position, int totalTimeMs, Vector3 velocity, bool fadesOut,
                               Color startColor, Color fadeColor, float startSize, float endSize, bool additive, Vector3 gravity)
        {
            m_position = position;
            m_life = totalTimeMs / 1000f;
            m_age = 0;
            m_velocity = velocity;
            m_fadesOut = fadesOut;
            m_startColor = startColor;
            m_fadeColor = fadeColor;
            m_startSize = startSize;
            m_endSize = endSize;
            m_additive = additive;
            m_gravity = gravity;
            Active = true;
        }

        internal void Update(float seconds)
        {
            m_age += seconds;
            m_position += m_velocity * seconds;
            m_velocity += m_gravity * seconds;
            Active = Active && m_age < m_life;
        }

        internal void Draw(GeometricPrimitive shape)
        {
            float progress = m_age / m_life;
            Color color = Color.Lerp(m_startColor, m_fadeColor, progress);
            if (m_fadesOut)
                color.A = (byte)(255 * (1 - progress));
            Matrix world = Matrix.CreateScale(MathHelper.Lerp(m_startSize, m_endSize, progress)) * Matrix.CreateTranslation(m_position);
            shape.Draw(world, GeometricPrimitive.LastView, GeometricPrimitive.LastProjection, color, Vector3.Zero, m_additive);
        }
    }
}
