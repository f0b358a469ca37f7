using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer;
using MathTools;

namespace Screens
{
    /// <summary>
    /// This class defines a particle effect which emits a line of particles around a rectangle.
    /// </summary>
    public class ParticleRect
    {
        /// <summary>
        /// A list of emitters
        /// </summary>
        private List<ParticleEmitter> m_emitters;

        /// <summary>
        /// Constructs a new instance of a rectangle glittering particle effect.
        /// </summary>
        /// <param name="r">The regtangle to place the particle effect around</param>
        /// <param name="numEmitters">The number of emitters to use</param>
        /// <param name="spawnRate">The rate at which to spawn particles</param>
        /// <param name="minSpeed">The min speed</param>
        /// <param name="maxSpeed">The max speed</param>
        /// <param name="depth">The depth</param>
        public ParticleRect(Rectangle r,int numEmitters,int spawnRate,float minSpeed,float maxSpeed,float depth)
        {
            // Emitters are spaced evenly around the perimeter: along the top edge left to right,
            // down the right edge, along the bottom right to left, then up the left edge. For
            // example, a 100x50 rectangle with 6 emitters gives a spacing of 50, and the third
            // emitter starts at (Right, Top).
            int perimiter = (r.Width + r.Height) * 2;

            SpriteImage img = TextureContainer.GetImage("images/particle");

            m_emitters = new List<ParticleEmitter>();

            for (int i = 0; i < numEmitters; i++)
            {
                // Emitter i sits i / numEmitters of the way around, so the last one stops one
                // spacing short of the first. A numEmitters of zero creates no emitters.
                float distanceAlongPerimeter=((float)i/numEmitters)*perimiter;

                float angle = 0;
                Vector2 startPos =new Vector2();


                if (distanceAlongPerimeter < r.Width)
                {
                    startPos = new Vector2(r.Left + distanceAlongPerimeter, r.Top);
                   
                }
                else if (distanceAlongPerimeter < r.Width + r.Height)
                {
                    startPos = new Vector2(r.Right, r.Top + distanceAlongPerimeter - r.Width);
                   
                }
                else if (distanceAlongPerimeter < r.Width + r.Height + r.Width)
                {
                    startPos = new Vector2(r.Right-(distanceAlongPerimeter - r.Width-r.Height), r.Bottom);
                   
                }
                else
                {
                    startPos = new Vector2(r.Left, r.Bottom - (distanceAlongPerimeter-r.Width-r.Height-r.Width));
                   
                }

                
                //Calculate the angle
                Vector2 vBase=startPos-new Vector2(r.Center.X,r.Center.Y);
                // Y is negated so the angle is taken with Y pointing up rather than screen-down.
                // Adding π turns the centre-to-point angle by half a turn.
                vBase.Y=-vBase.Y;
                angle = VectorTools.GetAngleFromVector(vBase)+MathHelper.Pi;













                m_emitters.Add(new ParticleEmitter(img, startPos, depth, true, true, Color.Red, Color.Yellow, Color.Red, Color.Yellow, new Vector2(0, 200), -0.1f, new Vector2(), 300, 1000, minSpeed, maxSpeed, angle, 1.5f, new Vector2(), 10, 60, 100, 0, spawnRate));
            }
        }


        /// <summary>
        /// Calls the update function on the relevant emitters
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeTracker gameTime)
        {
            // Emitters are only updated here, in list order.
            for (int i = 0; i < m_emitters.Count; i++)
            {
                m_emitters[i].Update(gameTime);
            }

        }


    }


}
