/*
 * Draws speed streaks: 100 thin boxes are scattered over a 500-unit column below the start height.
 * Each Draw scrolls them vertically by the speed, recycles any that rise above the player, and
 * renders them through one instance handler.
 */
namespace GameplayComponents
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Primitives3D;
    using Renderer;
    using Renderer3D;
    using System.Collections.Generic;

    public class ParticleStreamers
    {
        private const float STREAM_LEN = 500;
        private const int STREAM_COUNT = 100;
        private const float DIST = 150;
        private ShapeInstanceHandler m_streamsRenderer;
        private List<Vector3> m_relativePositions;
        public ParticleStreamers(float startheight, GraphicsDevice d)
        {
            m_streamsRenderer = new ShapeInstanceHandler(0, new CubePrimitive(d, 0.4f, 20.0f, 0.4f));
            m_streamsRenderer.Color = new Color(1,1,1,1);
            m_relativePositions = new List<Vector3>();
            for (int i = 0; i < STREAM_COUNT; ++i)
            {
                m_relativePositions.Add(new Vector3(RandomGen.GetRand(-DIST, DIST), startheight - i / (float)STREAM_COUNT * STREAM_LEN, RandomGen.GetRand(-20, 20)));
            }
        }
        public void Draw(TimeTracker gameTime, float speed, Vector3 playerPos, Matrix view, Matrix proj, Vector3 camPos)
        {
            // Opacity grows with downward speed: at -100 alpha is 0.45, and from -200 on it caps
            // at 0.9.
            m_streamsRenderer.Color = new Color(1, 1, 1, 0.9f * Math.Min(1,-speed / 200));
            for (int i = 0; i < m_relativePositions.Count; ++i )
            {
                m_relativePositions[i] -= new Vector3(0, speed * gameTime.FractionOfSecond, 0);
                Vector3 curPos = m_relativePositions[i];
                // The instance is queued at its current position before the wrap test, so a
                // recycled streak still draws once above the player.
                m_streamsRenderer.AddRegisteredShape(Matrix.CreateTranslation(curPos));
                if (curPos.Y > playerPos.Y + 10)
                {
                    // Recycling drops the streak a full stream length and picks new X and Z values
                    // within ±150.
                    curPos.Y -= STREAM_LEN;
                    curPos.X = RandomGen.GetRand(-DIST,DIST);
                    curPos.Z = RandomGen.GetRand(-DIST, DIST);
                    m_relativePositions[i] = curPos;
                }
            }
            m_streamsRenderer.Draw(view, proj, camPos, true);
            // Clearing after drawing limits the instance list to this frame's streaks.
            m_streamsRenderer.ClearList();
        }
    }
} // GameplayComponents
