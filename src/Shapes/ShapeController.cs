/*
 * Base class that pairs physics entities in a World's space with their rendering, plus a
 * box-shaped subclass. Subclass constructors create entities, add them to the space and register
 * them for drawing through AddShapeToRender. AddShapes then maps each entity to its controller and
 * to a sequential ID taken from a static counter shared by all controllers. WriteState and
 * ReadState save and restore each entity's motion, and Clean removes the entities and their
 * constraints from the space and from the lookup.
 */
using System.Collections.Generic;
using AvatarFreeFall;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using System.IO;

namespace Shapes
{
    /// <summary>
    /// Manages the display of and input to a physical object in a scene
    /// </summary>
    public abstract class ShapeController
    {
        /// <summary>
        /// Entities owned by this shape; index 0 is the part that GetDefaultPart returns, so it
        /// throws if the list is still empty.
        /// </summary>
        protected List<Entity> m_entities;
        protected World m_world;
        protected List<Primitives3D.GeometricPrimitive> m_drawItems;
        protected Color m_color;
        /// <summary>
        /// Next ID that AddShapes hands out; because it is static it keeps rising across every
        /// controller until it is reset through EntID.
        /// </summary>
        private static int entID = 0;
        protected Screens.GameScreen.ENT_TYPES m_objType;


        public ShapeController(World world)
        {
            m_drawItems = new List<Primitives3D.GeometricPrimitive>();
            m_entities = new List<Entity>();
            m_world = world;
            ScalesX = false;
            ScalesY = false;
            // Each colour channel is drawn independently by RandomGen.GetRandInt with bounds 0 and
            // 255, and alpha is fully opaque.
            m_color = new Color(RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), 255);
            m_objType = Screens.GameScreen.ENT_TYPES.CUBE;
        }

        public Screens.GameScreen.ENT_TYPES ObjectType
        {
            get { return m_objType; }
        }

        public static int EntID
        {
            get { return entID; }
            set { entID = value;  }
        }

        /// <summary>
        /// Gets the primary physics entity (e.g. what a mouse or similar device would grab when it picks up the shape)
        /// </summary>
        public virtual Entity GetDefaultPart()
        {
            return m_entities[0];
        }

        public virtual void Update(TimeTracker gameTime)
        {
        }
        public virtual void Draw(TimeTracker gameTime)
        {
        }

        public void ChangeColor(Color c)
        {
            m_color = c;
        }
        public Color Color
        {
            get { return m_color; }
        }

        protected void AddShapeToRender(Entity b, World sim)
        {
            // Entities tagged with the marker string get no model, and their tag is cleared; any
            // other tag, including null, gets a model.
            if (b.Tag as string != "noDisplayObject")
                sim.Game.ModelDrawer.Add(b);
            else
                b.Tag = null;

            Game1 game = sim.Game;
            foreach (EntitySolverUpdateable u in b.SolverUpdateables)
            {
                // Each solver item attached to the entity gets a line display when the constraint
                // drawer returns one, shown only while the item is active.
                BEPUphysicsDrawer.Lines.LineDisplayObjectBase l = game.ConstraintDrawer.Add(u);
                if (l != null)
                    l.IsDrawing = u.IsActive;
            }

        }

        public virtual void OnDrop(Entity e)
        {
        }
        public virtual void OnGrab(Entity e)
        {
        }

        /// <summary>
        /// Each entity is added under the current entID to both maps, and Dictionary.Add throws on
        /// an existing key. The counter must therefore not be reset to an ID still in use, and a
        /// controller must not be added twice. Example: with entID at 5 and two entities, they get
        /// 5 and 6 and entID ends at 7.
        /// </summary>
        public void AddShapes(Dictionary<Entity, ShapeController> dictionary, Dictionary<int, Entity> entityIDs, Dictionary<Entity, int> IDEntities)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                dictionary.Add(m_entities[i], this);

                entityIDs.Add(entID, m_entities[i]);
                IDEntities.Add(m_entities[i], entID);

                ++entID;
            }
        }

        public bool ScalesX { get; set; }
        public bool ScalesY { get; set; }
        public virtual void ScaleX(float f)
        {
        }
        public virtual void ScaleY(float f)
        {
        }
        public virtual void ScaleZ(float f)
        {
        }


        public void Clean(World sim,  Dictionary<Entity, ShapeController> dictionary)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                // The constraint collection is copied first so the loop does not enumerate a
                // collection that removal may change; the loop variable casts each item to
                // TwoEntityConstraint.
                foreach (TwoEntityConstraint c in new List<EntitySolverUpdateable>(m_entities[i].Constraints))
                    sim.Space.Remove(c);
                sim.Space.Remove(m_entities[i]);
                dictionary.Remove(m_entities[i]);
            }
        }

        /// <summary>
        /// Writes the object type as an int, then 13 floats per entity: position, orientation X Y Z
        /// W, angular velocity and linear velocity. A one-box cube takes 4 + 13 × 4 = 56 bytes.
        /// </summary>
        public void WriteState(BinaryWriter writer)
        {
            writer.Write((int)ObjectType);

            for (int i = 0; i < m_entities.Count; ++i)
            {
                writer.Write(m_entities[i].Position.X);
                writer.Write(m_entities[i].Position.Y);
                writer.Write(m_entities[i].Position.Z);

                writer.Write(m_entities[i].Orientation.X);
                writer.Write(m_entities[i].Orientation.Y);
                writer.Write(m_entities[i].Orientation.Z);
                writer.Write(m_entities[i].Orientation.W);

                writer.Write(m_entities[i].AngularVelocity.X);
                writer.Write(m_entities[i].AngularVelocity.Y);
                writer.Write(m_entities[i].AngularVelocity.Z);

                writer.Write(m_entities[i].LinearVelocity.X);
                writer.Write(m_entities[i].LinearVelocity.Y);
                writer.Write(m_entities[i].LinearVelocity.Z);
            }
        }

        /// <summary>
        /// Reads only the per-entity floats, in WriteState's order. The caller must already have
        /// consumed the type int, and the shape must have as many entities as when it was written.
        /// </summary>
        public void ReadState(BinaryReader reader)
        {
            for (int i = 0; i < m_entities.Count; ++i)
            {
                m_entities[i].Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                m_entities[i].Orientation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                m_entities[i].AngularVelocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                m_entities[i].LinearVelocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }
    }


    public class CubeObj : ShapeController
    {
        Primitives3D.GeometricPrimitive m_cube;

        public CubeObj(World sim, Vector3 pos, float width, float height, float length)
            : base(sim)
        {
            Box box = new Box(pos, width, height, length, 10f);
            m_entities.Add(box);
            sim.Space.Add(box);

            AddShapeToRender(box, sim);

            m_cube = new Primitives3D.CubePrimitive(sim.Game.GraphicsDevice);

            ScalesX = true;
            ScalesY = true;

            m_objType = Screens.GameScreen.ENT_TYPES.CUBE;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // The unit cube mesh is stretched to the box's current dimensions before the world
            // transform is applied, so scaling shows without rebuilding the mesh.
            Matrix scale = Matrix.CreateScale(
                ((Box)m_entities[0]).Width,
                ((Box)m_entities[0]).Height,
                ((Box)m_entities[0]).Length);

            m_cube.Draw(scale * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_world.Game.Camera.Position);
        }

        /// <summary>
        /// Adds f to the width rather than multiplying it, so a negative f shrinks the box.
        /// </summary>
        public override void ScaleX(float f)
        {
            ((Box)m_entities[0]).Width += f;
        }

        public override void ScaleY(float f)
        {
            ((Box)m_entities[0]).Height += f;
        }

        public override void ScaleZ(float f)
        {
            ((Box)m_entities[0]).Length += f;
        }
    }
}
