using System;
using Microsoft.Xna.Framework;

/// <summary>
/// One frame's time, taken from XNA's GameTime once per Update and once per Draw.
/// </summary>
public class TimeTracker
{
    private int m_elapsedMilli;

    /// <summary>
    /// Milliseconds since the last frame.
    /// </summary>
    public int ElapsedMilli
    {
        get { return m_elapsedMilli; }
    }

    /// <summary>
    /// The same time as ElapsedMilli, in seconds.
    /// </summary>
    public float FractionOfSecond
    {
        get { return m_elapsedMilli / 1000f; }
    }

    public void Update(GameTime gameTime)
    {
        m_elapsedMilli = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
    }
}
