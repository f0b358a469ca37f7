// Stand-in for the rendering library the game draws through: simple 2-D particles that move,
// fade and are drawn over the scene.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Holds the live 2-D particles. Nothing else moves them, so Draw moves them on by the frame
    /// time before drawing them.
    /// </summary>
    public static class ParticleManager
    {
        private static List<Particle> m_particles = new List<Particle>();

        internal static void Add(Particle p)
        {
            m_particles.Add(p);
        }

        /// <summary>
        /// Moves the particles on, drops the ones that have lived out their time and draws the
        /// rest over the scene, in scene space.
        /// </summary>
        public static void Draw(TimeTracker t)
        {
            m_particles.RemoveAll(p => !p.Update(t.FractionOfSecond));
            foreach (BlendState blend in new[] { BlendState.AlphaBlend, BlendState.Additive })
            {
                SceneRenderer.Begin(blend);
                foreach (Particle p in m_particles)
                {
                    if ((blend == BlendState.Additive) == p.Additive)
                        p.Draw(SceneRenderer.Batch);
                }
                SceneRenderer.Batch.End();
            }
        }
    }

    /// <summary>
    /// Spawns 2-D particles into ParticleManager, all at once with CreateBurst or spawnRate per
    /// second through Update. Each particle picks its life, speed, direction, size and colours at
    /// random within the ranges given here.
    /// </summary>
    public class ParticleEmitter
    {
        private static Random m_random = new Random();

        private SpriteImage m_image;
        private bool m_fadesOut;
        private bool m_additive;
        private Color m_startColor1, m_startColor2, m_endColor1, m_endColor2;
        private Vector2 m_gravity;
        private float m_spin;
        private int m_minLife, m_maxLife;
        private float m_minSpeed, m_maxSpeed;
        private float m_angle, m_angleSpread;
        private int m_minSize, m_maxSize;
        private int m_spawnRate;
        private float m_spawnDue;

        /// <param name="image">The image each particle shows.</param>
        /// <param name="position">Where particles start, in scene units.</param>
        /// <param name="depth">The library's draw depth; the stand-in draws particles over the whole scene.</param>
        /// <param name="fadesOut">Whether particles fade to transparent over their life.</param>
        /// <param name="additive">Whether particles are drawn with additive blending.</param>
        /// <param name="startColor1">One end of the range of start colours.</param>
        /// <param name="startColor2">The other end of the range of start colours.</param>
        /// <param name="endColor1">One end of the range of end colours.</param>
        /// <param name="endColor2">The other end of the range of end colours.</param>
        /// <param name="gravity">Acceleration in scene units per second squared (+Y is down).</param>
        /// <param name="spin">Turning speed in radians per second.</param>
        /// <param name="unknown1">Meaning unknown (the game passes zero); not used.</param>
        /// <param name="minLife">Shortest life in milliseconds.</param>
        /// <param name="maxLife">Longest life in milliseconds.</param>
        /// <param name="minSpeed">Lowest start speed in scene units per second.</param>
        /// <param name="maxSpeed">Highest start speed in scene units per second.</param>
        /// <param name="angle">Direction of travel in radians, counter-clockwise from +X with Y up.</param>
        /// <param name="angleSpread">Width in radians of the range of directions around angle.</param>
        /// <param name="unknown2">Meaning unknown (the game passes zero); not used.</param>
        /// <param name="minSize">Smallest size in scene units.</param>
        /// <param name="maxSize">Largest size in scene units.</param>
        /// <param name="unknown3">Meaning unknown; not used.</param>
        /// <param name="unknown4">Meaning unknown; not used.</param>
        /// <param name="spawnRate">Particles per second spawned by Update.</param>
        public ParticleEmitter(SpriteImage image, Vector2 position, float depth, bool fadesOut, bool additive,
                               Color startColor1, Color startColor2, Color endColor1, Color endColor2,
                               Vector2 gravity, float spin, Vector2 unknown1, int minLife, int maxLife,
                               float minSpeed, float maxSpeed, float angle, float angleSpread, Vector2 unknown2,
                               int minSize, int maxSize, int unknown3, int unknown4, int spawnRate)
        {
            m_image = image;
            Position = position;
            m_fadesOut = fadesOut;
            m_additive = additive;
            m_startColor1 = startColor1;
            m_startColor2 = startColor2;
            m_endColor1 = endColor1;
            m_endColor2 = endColor2;
            m_gravity = gravity;
            m_spin = spin;
            m_minLife = minLife;
            m_maxLife = maxLife;
            m_minSpeed = minSpeed;
            m_maxSpeed = maxSpeed;
            m_angle = angle;
            m_angleSpread = angleSpread;
            m_minSize = minSize;
            m_maxSize = maxSize;
            m_spawnRate = spawnRate;
        }

        /// <summary>
        /// Where new particles start, in scene units.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// Spawns count particles at once.
        /// </summary>
        public void CreateBurst(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Spawn();
            }
        }

        /// <summary>
        /// Spawns the particles due at spawnRate per second over the frame time.
        /// </summary>
        public void Update(TimeTracker t)
        {
            m_spawnDue += m_spawnRate * t.FractionOfSecond;
            for (; m_spawnDue >= 1; m_spawnDue--)
            {
                Spawn();
            }
        }

        private void Spawn()
        {
            float direction = m_angle + Between(-m_angleSpread / 2, m_angleSpread / 2);
            // The angle is taken with Y up, and the scene's Y points down.
            Vector2 velocity = Between(m_minSpeed, m_maxSpeed) * new Vector2((float)Math.Cos(direction), -(float)Math.Sin(direction));
            ParticleManager.Add(new Particle(m_image, Position, velocity, m_gravity, m_spin,
                Between(m_minLife, m_maxLife) / 1000f, Between(m_minSize, m_maxSize),
                Color.Lerp(m_startColor1, m_startColor2, Between(0, 1)),
                Color.Lerp(m_endColor1, m_endColor2, Between(0, 1)),
                m_fadesOut, m_additive));
        }

        private static float Between(float min, float max)
        {
            return min + (float)m_random.NextDouble() * (max - min);
        }
    }

    /// <summary>
    /// One 2-D particle: it moves under gravity, turns, and blends from its start colour to its end
    /// colour over its life.
    /// </summary>
    internal class Particle
    {
        private SpriteImage m_image;
        private Vector2 m_position, m_velocity, m_gravity;
        private float m_rotation, m_spin;
        private float m_age, m_life;
        private float m_size;
        private Color m_startColor, m_endColor;
        private bool m_fadesOut;

        public Particle(SpriteImage image, Vector2 position, Vector2 velocity, Vector2 gravity, float spin, float life,
                        float size, Color startColor, Color endColor, bool fadesOut, bool additive)
        {
            m_image = image;
            m_position = position;
            m_velocity = velocity;
            m_gravity = gravity;
            m_spin = spin;
            m_life = life;
            m_size = size;
            m_startColor = startColor;
            m_endColor = endColor;
            m_fadesOut = fadesOut;
            Additive = additive;
        }

        public bool Additive { get; private set; }

        /// <summary>
        /// Moves the particle on by seconds; false once its life is over.
        /// </summary>
        public bool Update(float seconds)
        {
            m_age += seconds;
            m_position += m_velocity * seconds;
            m_velocity += m_gravity * seconds;
            m_rotation += m_spin * seconds;
            return m_age < m_life;
        }

        public void Draw(SpriteBatch batch)
        {
            float progress = m_age / m_life;
            Color color = Color.Lerp(m_startColor, m_endColor, progress);
            if (m_fadesOut)
                color *= 1 - progress;
            Texture2D texture = m_image.Texture;
            batch.Draw(texture, m_position, null, color, m_rotation, new Vector2(texture.Width, texture.Height) / 2,
                       m_size / texture.Width, SpriteEffects.None, 0);
        }
    }
}
