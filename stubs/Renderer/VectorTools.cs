// Stand-in for the rendering library the game draws through: its vector helpers.
using System;
using Microsoft.Xna.Framework;

namespace MathTools
{
    public static class VectorTools
    {
        /// <summary>
        /// The angle of v in radians, counter-clockwise from +X: atan2(v.Y, v.X).
        /// </summary>
        public static float GetAngleFromVector(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }
    }
}
