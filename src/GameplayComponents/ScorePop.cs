using System;
using Microsoft.Xna.Framework;
using Renderer;

namespace GameplayComponents
{
    /// <summary>
    /// This class handles a simple UI of the score appearing after collecting a gem.
    /// </summary>
    public class ScorePop
    {

        /// <summary>
        /// The end size of the text
        /// </summary>
        private Vector2 m_vEndSize;

        /// <summary>
        /// The current size of the text
        /// </summary>
        private Vector2 m_vCurSize;

        /// <summary>
        /// The velocity of the score pop
        /// </summary>
        private Vector2 m_vVel;

        /// <summary>
        /// The position of the score pop
        /// </summary>
        private Vector2 m_vPos;

        /// <summary>
        /// The acceleration of the score pop
        /// </summary>
        private Vector2 m_vAccel;

        /// <summary>
        /// The current time of the score pop
        /// </summary>
        private float m_CurTime;

        /// <summary>
        /// The end time of the scorepop
        /// </summary>
        private float m_EndTime;

        /// <summary>
        /// The speed of turning
        /// </summary>
        private float m_turnSpeed;

        /// <summary>
        /// The text to render for scorepop
        /// </summary>
        private String m_text;

        /// <summary>
        /// Constructs a new score pop
        /// </summary>
        /// <param name="score">The level of reward i.e., 10,25,50 or 100</param>
        /// <param name="realScore">The value to display</param>
        /// <param name="startPos">The starting position</param>
        /// <param name="endSize">The base end size of the text</param>
        public ScorePop(int score, int realScore, Vector2 startPos,Vector2 endSize)
        {
            m_text = "+" + realScore;
            
            m_vPos = startPos;
            m_vCurSize = new Vector2(0.01f, 0.01f);

            float speed = 1.0f;

            // The reward tier sets a speed factor: 10 gives 0.5, 25 gives 0.75, 50 gives 1 and 100
            // gives 1.5. Any other score keeps 1.
            switch (score)
            {
                case 10: speed = 0.5f; break;
                case 25: speed = 0.75f; break;
                case 50: speed = 1.0f; break;
                case 100: speed = 1.5f; break;
            }



             // End size is 1 + (endSize * speed * 2 - 1) * 0.5 per axis. With endSize 2, tier 10
             // ends at 1.5 and tier 100 at 3.5.
             m_vEndSize = new Vector2(1, 1) + (endSize * speed / 0.5f - new Vector2(1, 1)) * 0.5f;

             // The pop starts rising at 450 with a random sideways drift between -200 and 200.
             // Pull-back is 500 / speed, so higher tiers fall back more slowly. They also live
             // longer, since the lifetime is 2 * speed seconds: 1 s for tier 10 and 3 s for tier
             // 100.
             m_vVel = new Vector2(RandomGen.GetRand(-200, 200), -450);

             m_vAccel = new Vector2(0, 500) / speed;


             m_turnSpeed = RandomGen.GetRand(-1, 1);


             m_CurTime = 0;

             m_EndTime = 2*speed;


        }


        /// <summary>
        /// Updates this scorepop.  
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeTracker gameTime)
        {
            m_CurTime += gameTime.FractionOfSecond;

            // Size grows linearly from zero to the end size over the lifetime. Draw fades alpha
            // from 255 to 0 and turns the text from 0 to turnSpeed radians over the same span.
            m_vCurSize = m_vEndSize * m_CurTime / m_EndTime;

            // Position moves with the velocity from before this frame's acceleration is applied.
            m_vPos += gameTime.FractionOfSecond * m_vVel;

            m_vVel += gameTime.FractionOfSecond * m_vAccel;
        }

        /// <summary>
        /// Draws this score pop
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw( TimeTracker gameTime)
        {
            Color c=Color.Black;
            c.A = (byte)(255 * (1.0f - m_CurTime / m_EndTime));
            SceneRenderer.DrawStringCentered(fonts.Modern,m_text, m_vPos,c, m_vCurSize, (m_CurTime/m_EndTime)*m_turnSpeed, 1000);
            
        }

        /// <summary>
        /// Returns true if this scorepop is active
        /// </summary>
        public bool Active
        {
            get
            {
                return (m_CurTime < m_EndTime);
            }
        }


    }
}
