// Stand-in for the rendering library the game draws through: simple meshes drawn lit in one
// colour with MonoGame's BasicEffect. The library's own instancing effect is kept but not used.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// A mesh in vertex and index buffers, drawn straight away with its own matrices. The shapes
    /// are centred on their origin and are unit-sized unless given sizes.
    /// </summary>
    public abstract class GeometricPrimitive
    {
        /// <summary>
        /// Slices around the Y axis of the round shapes.
        /// </summary>
        protected const int Slices = 24;

        private static Effect m_instancedEffect;
        private static BasicEffect m_effect;
        private static Vector3 m_lightPosition;
        private static float m_glowTime;

        private List<VertexPositionNormalTexture> m_vertices = new List<VertexPositionNormalTexture>();
        private List<ushort> m_indices = new List<ushort>();
        private int m_ringCount;
        private VertexBuffer m_vertexBuffer;
        private IndexBuffer m_indexBuffer;

        /// <summary>
        /// Keeps the library's instancing effect. The stand-in draws with BasicEffect instead.
        /// </summary>
        public static void InitEffect(Effect e)
        {
            m_instancedEffect = e;
        }

        /// <summary>
        /// Puts the light at pos: each shape is then lit from that point towards its centre.
        /// </summary>
        public static void MoveLight(Vector3 pos)
        {
            m_lightPosition = pos;
        }

        /// <summary>
        /// Moves the glow of the score rings on by the frame time.
        /// </summary>
        public static void UpdateGlow(TimeTracker t)
        {
            m_glowTime += t.FractionOfSecond;
        }

        /// <summary>
        /// The glow of the score rings, pulsing between 0 and 1 about once a second.
        /// </summary>
        internal static float Glow
        {
            get { return 0.5f + 0.5f * (float)Math.Sin(m_glowTime * MathHelper.TwoPi); }
        }

        /// <summary>
        /// The view and projection of the last shape drawn, used for the 3-D particles.
        /// </summary>
        internal static Matrix LastView { get; private set; }
        internal static Matrix LastProjection { get; private set; }

        /// <summary>
        /// Draws the shape lit in color. camPos is not needed: BasicEffect takes the eye from the
        /// view matrix.
        /// </summary>
        public void Draw(Matrix world, Matrix view, Matrix proj, Color color, Vector3 camPos)
        {
            Draw(world, view, proj, color, Vector3.Zero, false);
        }

        /// <summary>
        /// Draws the shape in color, adding emissive light. A shape whose colour is not opaque is
        /// blended with what is behind it. A glowing shape is unlit, added onto what is behind it,
        /// and does not hide what is drawn after it.
        /// </summary>
        internal void Draw(Matrix world, Matrix view, Matrix proj, Color color, Vector3 emissive, bool glowing)
        {
            GraphicsDevice device = m_vertexBuffer.GraphicsDevice;
            if (m_effect == null || m_effect.GraphicsDevice != device)
            {
                m_effect = new BasicEffect(device);
                m_effect.EnableDefaultLighting();
                m_effect.AmbientLightColor = new Vector3(0.35f);
                m_effect.SpecularColor = new Vector3(0.3f);
            }
            LastView = view;
            LastProjection = proj;

            m_effect.World = world;
            m_effect.View = view;
            m_effect.Projection = proj;
            m_effect.DiffuseColor = color.ToVector3();
            m_effect.Alpha = color.A / 255f;
            m_effect.EmissiveColor = emissive;
            m_effect.LightingEnabled = !glowing;
            Vector3 toShape = world.Translation - m_lightPosition;
            if (toShape != Vector3.Zero)
                m_effect.DirectionalLight0.Direction = Vector3.Normalize(toShape);

            device.BlendState = glowing ? BlendState.Additive : color.A < 255 ? BlendState.AlphaBlend : BlendState.Opaque;
            device.DepthStencilState = glowing ? DepthStencilState.DepthRead : DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SetVertexBuffer(m_vertexBuffer);
            device.Indices = m_indexBuffer;
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_indexBuffer.IndexCount / 3);
            }
        }

        /// <summary>
        /// Adds a flat rectangle facing along normal, spanning side1 and normal x side1, each
        /// scaled by size / 2 per axis.
        /// </summary>
        protected void AddFace(Vector3 normal, Vector3 side1, Vector3 size)
        {
            Vector3 side2 = Vector3.Cross(normal, side1);
            int first = m_vertices.Count;
            AddVertex((normal - side1 - side2) * size / 2, normal);
            AddVertex((normal - side1 + side2) * size / 2, normal);
            AddVertex((normal + side1 + side2) * size / 2, normal);
            AddVertex((normal + side1 - side2) * size / 2, normal);
            // Clockwise seen from outside, the front face for the default cull mode.
            AddTriangle(first, first + 1, first + 2);
            AddTriangle(first, first + 2, first + 3);
        }

        /// <summary>
        /// Adds a ring of Slices vertices around the Y axis at height y, with the surface normal
        /// given in (outwards, up) terms, and joins it to the ring added before it. Round shapes
        /// add their rings from top to bottom; a ring at the same place with a new normal makes
        /// a sharp edge.
        /// </summary>
        protected void AddRing(float radius, float y, Vector2 normal)
        {
            int first = m_vertices.Count;
            for (int i = 0; i < Slices; i++)
            {
                float angle = MathHelper.TwoPi * i / Slices;
                Vector3 outwards = new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
                AddVertex(outwards * radius + new Vector3(0, y, 0), Vector3.Normalize(outwards * normal.X + Vector3.Up * normal.Y));
            }
            if (m_ringCount > 0)
            {
                int above = first - Slices;
                for (int i = 0; i < Slices; i++)
                {
                    int next = (i + 1) % Slices;
                    AddTriangle(above + i, first + next, above + next);
                    AddTriangle(above + i, first + i, first + next);
                }
            }
            m_ringCount++;
        }

        /// <summary>
        /// Adds rings for the part of a sphere of the given radius centred at height y that lies
        /// between the angles from the top, fromAngle and toAngle (radians, 0 to pi).
        /// </summary>
        protected void AddSphereRings(float radius, float y, float fromAngle, float toAngle)
        {
            const int stacks = 8;
            for (int i = 0; i <= stacks; i++)
            {
                float angle = MathHelper.Lerp(fromAngle, toAngle, i / (float)stacks);
                Vector2 normal = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle));
                AddRing(radius * normal.X, y + radius * normal.Y, normal);
            }
        }

        /// <summary>
        /// Copies the mesh built so far into the device's buffers.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice device)
        {
            m_vertexBuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, m_vertices.Count, BufferUsage.WriteOnly);
            m_vertexBuffer.SetData(m_vertices.ToArray());
            m_indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, m_indices.Count, BufferUsage.WriteOnly);
            m_indexBuffer.SetData(m_indices.ToArray());
        }

        private void AddVertex(Vector3 position, Vector3 normal)
        {
            m_vertices.Add(new VertexPositionNormalTexture(position, normal, Vector2.Zero));
        }

        private void AddTriangle(int a, int b, int c)
        {
            m_indices.Add((ushort)a);
            m_indices.Add((ushort)b);
            m_indices.Add((ushort)c);
        }
    }

    /// <summary>
    /// A box centred on its origin.
    /// </summary>
    public class CubePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// A unit cube.
        /// </summary>
        public CubePrimitive(GraphicsDevice device)
            : this(device, 1)
        {
        }

        public CubePrimitive(GraphicsDevice device, float size)
            : this(device, size, size, size)
        {
        }

        /// <summary>
        /// A box w wide (X), h high (Y) and d deep (Z).
        /// </summary>
        public CubePrimitive(GraphicsDevice device, float w, float h, float d)
        {
            Vector3 size = new Vector3(w, h, d);
            AddFace(Vector3.Right, Vector3.Up, size);
            AddFace(Vector3.Left, Vector3.Up, size);
            AddFace(Vector3.Up, Vector3.Backward, size);
            AddFace(Vector3.Down, Vector3.Backward, size);
            AddFace(Vector3.Backward, Vector3.Right, size);
            AddFace(Vector3.Forward, Vector3.Right, size);
            InitializePrimitive(device);
        }
    }

    /// <summary>
    /// A sphere centred on its origin.
    /// </summary>
    public class SpherePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// A sphere of diameter 1.
        /// </summary>
        public SpherePrimitive(GraphicsDevice device)
            : this(device, 1)
        {
        }

        public SpherePrimitive(GraphicsDevice device, float diameter)
        {
            AddSphereRings(diameter / 2, 0, 0, MathHelper.Pi);
            InitializePrimitive(device);
        }
    }

    /// <summary>
    /// A closed cylinder along the Y axis, centred on its origin.
    /// </summary>
    public class CylinderPrimitive : GeometricPrimitive
    {
        /// <summary>
        /// A cylinder of height 1 and diameter 1.
        /// </summary>
        public CylinderPrimitive(GraphicsDevice device)
            : this(device, 1, 0.5f)
        {
        }

        public CylinderPrimitive(GraphicsDevice device, float height, float radius)
        {
            AddRing(0, height / 2, Vector2.UnitY);
            AddRing(radius, height / 2, Vector2.UnitY);
            AddRing(radius, height / 2, Vector2.UnitX);
            AddRing(radius, -height / 2, Vector2.UnitX);
            AddRing(radius, -height / 2, -Vector2.UnitY);
            AddRing(0, -height / 2, -Vector2.UnitY);
            InitializePrimitive(device);
        }
    }

    /// <summary>
    /// A cone along the Y axis with its origin at its centre of mass, as the physics cone has:
    /// the tip is 3/4 of the height above the origin and the base 1/4 below.
    /// </summary>
    public class ConePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// A cone of height 1 and base diameter 1.
        /// </summary>
        public ConePrimitive(GraphicsDevice device)
            : this(device, 1, 0.5f)
        {
        }

        public ConePrimitive(GraphicsDevice device, float height, float radius)
        {
            Vector2 side = Vector2.Normalize(new Vector2(height, radius));
            AddRing(0, height * 0.75f, side);
            AddRing(radius, -height * 0.25f, side);
            AddRing(radius, -height * 0.25f, -Vector2.UnitY);
            AddRing(0, -height * 0.25f, -Vector2.UnitY);
            InitializePrimitive(device);
        }
    }

    /// <summary>
    /// A capsule along the Y axis, centred on its origin: a cylinder of the given length with a
    /// half-sphere of the same radius on each end.
    /// </summary>
    public class PillPrimitive : GeometricPrimitive
    {
        /// <summary>
        /// A capsule of length 1 and diameter 1.
        /// </summary>
        public PillPrimitive(GraphicsDevice device)
            : this(device, 1, 0.5f)
        {
        }

        public PillPrimitive(GraphicsDevice device, float length, float radius)
        {
            AddSphereRings(radius, length / 2, 0, MathHelper.PiOver2);
            AddSphereRings(radius, -length / 2, MathHelper.PiOver2, MathHelper.Pi);
            InitializePrimitive(device);
        }
    }
}
