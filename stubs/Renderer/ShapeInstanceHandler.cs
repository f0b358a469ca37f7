// Stand-in for the rendering library the game draws through: draws one primitive once per
// registered matrix, in place of the library's hardware instancing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Primitives3D;

namespace Renderer3D
{
    /// <summary>
    /// Draws one primitive in one colour at every world matrix registered since the last ClearList.
    /// </summary>
    public class ShapeInstanceHandler
    {
        /// <summary>
        /// The technique that draws score rings: each ring's tier (0 bronze, 1 silver, 2 gold,
        /// 3 platinum) is added to M44 of its matrix, and the ring takes that tier's colour.
        /// </summary>
        private const string TargetsTechnique = "HardwareInstancedTargets";

        private static readonly Color[] TierColors =
        {
            new Color(205, 127, 50),
            new Color(192, 192, 200),
            new Color(255, 215, 0),
            new Color(160, 230, 255)
        };

        private GeometricPrimitive m_primitive;
        private List<Matrix> m_worlds = new List<Matrix>();
        private bool m_bTargets;

        /// <summary>
        /// effect names the library's effect to draw with; the stand-in draws every handler with
        /// BasicEffect, so it is not used.
        /// </summary>
        public ShapeInstanceHandler(byte effect, GeometricPrimitive prim)
        {
            m_primitive = prim;
            Color = Color.White;
        }

        public Color Color { get; set; }

        /// <summary>
        /// Selects the effect technique; "HardwareInstancedTargets" colours each shape by the
        /// tier carried in M44 of its matrix.
        /// </summary>
        public string InstancedTargetName
        {
            set { m_bTargets = value == TargetsTechnique; }
        }

        public void AddRegisteredShape(Matrix world)
        {
            m_worlds.Add(world);
        }

        public int NumAdded()
        {
            return m_worlds.Count;
        }

        public void ClearList()
        {
            m_worlds.Clear();
        }

        /// <summary>
        /// Draws the primitive at every registered matrix. A matrix's M44 beyond 1 is extra data (a
        /// ring's tier) and is taken out first. Glowing shapes are unlit and added onto the scene.
        /// </summary>
        public void Draw(Matrix view, Matrix proj, Vector3 camPos, bool glowing = false)
        {
            foreach (Matrix registered in m_worlds)
            {
                Matrix world = registered;
                int tier = (int)Math.Round(world.M44 - 1);
                world.M44 = 1;

                Color color = Color;
                Vector3 emissive = Vector3.Zero;
                if (m_bTargets)
                {
                    Color tierColor = TierColors[MathHelper.Clamp(tier, 0, TierColors.Length - 1)];
                    color = new Color(tierColor, Color.A);
                    emissive = tierColor.ToVector3() * 0.4f * GeometricPrimitive.Glow;
                }
                m_primitive.Draw(world, view, proj, color, emissive, glowing);
            }
        }
    }
}
