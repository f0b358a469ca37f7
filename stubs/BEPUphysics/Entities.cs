// Stand-in for BEPUphysics v1 (over Jitter2): entities, their prefab shapes, collidables,
// collision rules and collision events. Only the members the game uses are here.

using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes;
using BEPUphysics.Constraints;
using BEPUphysics.Entities;
using BEPUphysics.EntityStateManagement;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>
    /// A rigid body. It keeps its whole state (pose, velocities, kinematic flag, shape, collision
    /// rules and event handlers) while it is out of a space; while it is in one, a Jitter2
    /// RigidBody carries the pose and velocities. Each Add builds a new RigidBody, since Jitter2
    /// cannot take a removed body back.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// BEPU gives entities more inertia than their shape has, which steadies spinning.
        /// </summary>
        const float InertiaTensorScale = 2.5f;

        /// <summary>
        /// Fraction of linear velocity lost per second.
        /// </summary>
        const float LinearDamping = 0.03f;

        protected readonly RigidBodyShape shape;
        readonly float mass;
        bool isKinematic;
        float angularDamping = 0.15f;
        Vector3 position;
        Quaternion orientation = Quaternion.Identity;
        Vector3 linearVelocity;
        Vector3 angularVelocity;
        RigidBody body;
        readonly List<EntitySolverUpdateable> solverUpdateables = new List<EntitySolverUpdateable>();

        /// <summary>
        /// A mass of zero stands for BEPU's constructors without a mass, which make a kinematic
        /// entity.
        /// </summary>
        protected Entity(RigidBodyShape shape, Vector3 position, float mass)
        {
            this.shape = shape;
            this.position = position;
            this.mass = mass;
            isKinematic = mass <= 0;
            CollisionInformation = new EntityCollidable(this);
            BufferedStates = new EntityBufferedStates(this);
        }

        public EntityCollidable CollisionInformation { get; private set; }
        public EntityBufferedStates BufferedStates { get; private set; }
        public ISpace Space { get; private set; }
        public object Tag { get; set; }

        public float Mass
        {
            get { return mass; }
        }

        public bool IsActive
        {
            get { return body != null && body.IsActive; }
        }

        /// <summary>
        /// The constraints attached to this entity.
        /// </summary>
        public IReadOnlyList<EntitySolverUpdateable> SolverUpdateables
        {
            get { return solverUpdateables; }
        }

        public IReadOnlyList<EntitySolverUpdateable> Constraints
        {
            get { return solverUpdateables; }
        }

        internal RigidBody Body
        {
            get { return body; }
        }

        public Vector3 Position
        {
            get { return body == null ? position : body.Position.ToXna(); }
            set
            {
                position = value;
                if (body != null) body.Position = value.ToJitter();
            }
        }

        public Quaternion Orientation
        {
            get { return body == null ? orientation : body.Orientation.ToXna(); }
            set
            {
                orientation = value;
                if (body != null) body.Orientation = value.ToJitter();
            }
        }

        public Matrix3X3 OrientationMatrix
        {
            get
            {
                Matrix rotation = Matrix.CreateFromQuaternion(Orientation);
                Matrix3X3 result;
                Matrix3X3.CreateFromMatrix(ref rotation, out result);
                return result;
            }
            set { Orientation = Quaternion.CreateFromRotationMatrix(Matrix3X3.ToMatrix4X4(value)); }
        }

        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
            set
            {
                Vector3 scale;
                Quaternion rotation;
                Vector3 translation;
                value.Decompose(out scale, out rotation, out translation);
                Orientation = rotation;
                Position = translation;
            }
        }

        public Vector3 LinearVelocity
        {
            get { return body == null ? linearVelocity : body.Velocity.ToXna(); }
            set
            {
                linearVelocity = value;
                if (body != null) body.Velocity = value.ToJitter();
            }
        }

        public Vector3 AngularVelocity
        {
            get { return body == null ? angularVelocity : body.AngularVelocity.ToXna(); }
            set
            {
                angularVelocity = value;
                if (body != null) body.AngularVelocity = value.ToJitter();
            }
        }

        /// <summary>
        /// Fraction of angular velocity lost per second; 1 stops all spin every step.
        /// </summary>
        public float AngularDamping
        {
            get { return angularDamping; }
            set
            {
                angularDamping = value;
                if (body != null) body.Damping = StepDamping();
            }
        }

        /// <summary>
        /// Does nothing while the entity is out of a space or kinematic.
        /// </summary>
        public void ApplyImpulse(Vector3 location, Vector3 impulse)
        {
            if (body != null)
            {
                body.ApplyImpulse(impulse.ToJitter(), location.ToJitter(), true);
            }
        }

        /// <summary>
        /// Gives the entity infinite mass: it keeps its velocity and is no longer pushed.
        /// </summary>
        public void BecomeKinematic()
        {
            isKinematic = true;
            if (body != null) body.MotionType = MotionType.Kinematic;
        }

        internal void AddSolverUpdateable(EntitySolverUpdateable constraint)
        {
            solverUpdateables.Add(constraint);
        }

        /// <summary>
        /// Called by the shapes' size setters: a dynamic body in a space gets its mass properties
        /// again.
        /// </summary>
        protected void ShapeChanged()
        {
            if (body != null && !isKinematic) SetMassInertia();
        }

        internal void AddTo(Space space, Jitter2.World world)
        {
            body = world.CreateRigidBody();
            body.Tag = this;
            body.Position = position.ToJitter();
            body.Orientation = orientation.ToJitter();
            body.AddShape(shape, MassInertiaUpdateMode.Preserve);
            if (isKinematic)
            {
                body.MotionType = MotionType.Kinematic;
            }
            else
            {
                SetMassInertia();
            }
            body.Velocity = linearVelocity.ToJitter();
            body.AngularVelocity = angularVelocity.ToJitter();
            body.Damping = StepDamping();
            Space = space;
        }

        internal void RemoveFrom(Jitter2.World world)
        {
            position = Position;
            orientation = Orientation;
            linearVelocity = LinearVelocity;
            angularVelocity = AngularVelocity;
            world.Remove(body);
            body = null;
            Space = null;
        }

        /// <summary>
        /// The bounds of the shape at the entity's current pose.
        /// </summary>
        internal BoundingBox ComputeBoundingBox()
        {
            JBoundingBox box;
            shape.CalculateBoundingBox(Orientation.ToJitter(), Position.ToJitter(), out box);
            return new BoundingBox(box.Min.ToXna(), box.Max.ToXna());
        }

        void SetMassInertia()
        {
            JSymmetricMatrix inertia;
            JVector centerOfMass;
            float unitMass;
            shape.CalculateMassInertia(out inertia, out centerOfMass, out unitMass);
            inertia = JSymmetricMatrix.Multiply(inertia, mass / unitMass * InertiaTensorScale);
            body.SetMassInertia(inertia, mass, false);
        }

        /// <summary>
        /// BEPU damping is the fraction lost per second, Jitter2's the fraction lost per step.
        /// </summary>
        (float, float) StepDamping()
        {
            return (PerStep(LinearDamping), PerStep(angularDamping));
        }

        static float PerStep(float perSecond)
        {
            return 1 - (float)Math.Pow(1 - perSecond, BEPUphysics.Space.TimeStepDuration);
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    /// <summary>
    /// A box centred on its position; width, height and length are its full sizes along X, Y and Z.
    /// </summary>
    public class Box : Entity
    {
        public Box(Vector3 position, float width, float height, float length)
            : this(position, width, height, length, 0)
        {
        }

        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(new BoxShape(width, height, length), position, mass)
        {
        }

        BoxShape BoxShape
        {
            get { return (BoxShape)shape; }
        }

        public float Width
        {
            get { return BoxShape.Size.X; }
            set { Resize(new JVector(value, Height, Length)); }
        }

        public float Height
        {
            get { return BoxShape.Size.Y; }
            set { Resize(new JVector(Width, value, Length)); }
        }

        public float Length
        {
            get { return BoxShape.Size.Z; }
            set { Resize(new JVector(Width, Height, value)); }
        }

        void Resize(JVector size)
        {
            BoxShape.Size = size;
            ShapeChanged();
        }
    }

    /// <summary>
    /// A cylinder along Y, centred on its position.
    /// </summary>
    public class Cylinder : Entity
    {
        public Cylinder(Vector3 position, float height, float radius)
            : this(position, height, radius, 0)
        {
        }

        public Cylinder(Vector3 position, float height, float radius, float mass)
            : base(new CylinderShape(height, radius), position, mass)
        {
        }

        CylinderShape CylinderShape
        {
            get { return (CylinderShape)shape; }
        }

        public float Height
        {
            get { return CylinderShape.Height; }
            set
            {
                CylinderShape.Height = value;
                ShapeChanged();
            }
        }

        public float Radius
        {
            get { return CylinderShape.Radius; }
            set
            {
                CylinderShape.Radius = value;
                ShapeChanged();
            }
        }
    }

    /// <summary>
    /// A capsule along Y; the length is that of the middle part, without the caps.
    /// </summary>
    public class Capsule : Entity
    {
        public Capsule(Vector3 position, float length, float radius, float mass)
            : base(new CapsuleShape(radius, length), position, mass)
        {
        }

        CapsuleShape CapsuleShape
        {
            get { return (CapsuleShape)shape; }
        }

        public float Length
        {
            get { return CapsuleShape.Length; }
            set
            {
                CapsuleShape.Length = value;
                ShapeChanged();
            }
        }

        public float Radius
        {
            get { return CapsuleShape.Radius; }
            set
            {
                CapsuleShape.Radius = value;
                ShapeChanged();
            }
        }
    }

    /// <summary>
    /// A cone along Y, its tip up, centred on its centre of mass.
    /// </summary>
    public class Cone : Entity
    {
        public Cone(Vector3 position, float height, float radius, float mass)
            : base(new ConeShape(radius, height), position, mass)
        {
        }

        ConeShape ConeShape
        {
            get { return (ConeShape)shape; }
        }

        public float Height
        {
            get { return ConeShape.Height; }
            set
            {
                ConeShape.Height = value;
                ShapeChanged();
            }
        }

        public float Radius
        {
            get { return ConeShape.Radius; }
            set
            {
                ConeShape.Radius = value;
                ShapeChanged();
            }
        }
    }

    /// <summary>
    /// A sphere centred on its position.
    /// </summary>
    public class Sphere : Entity
    {
        public Sphere(Vector3 position, float radius, float mass)
            : base(new SphereShape(radius), position, mass)
        {
        }
    }
}

namespace BEPUphysics.BroadPhaseSystems
{
    /// <summary>
    /// Something the broad phase sorts by bounding box.
    /// </summary>
    public abstract class BroadPhaseEntry
    {
        protected BroadPhaseEntry()
        {
            CollisionRules = new CollisionRules();
        }

        public CollisionRules CollisionRules { get; private set; }

        public abstract BoundingBox BoundingBox { get; }
    }
}

namespace BEPUphysics.Collidables
{
    /// <summary>
    /// A broad phase entry that can collide.
    /// </summary>
    public abstract class Collidable : BroadPhaseEntry
    {
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    /// <summary>
    /// The collision side of an entity: one per entity, the same object for the entity's whole
    /// life, in and out of spaces.
    /// </summary>
    public class EntityCollidable : Collidable
    {
        internal EntityCollidable(Entity entity)
        {
            Entity = entity;
            Shape = new EntityShape();
            Events = new ContactEventManager<EntityCollidable>();
        }

        public Entity Entity { get; private set; }
        public EntityShape Shape { get; private set; }
        public ContactEventManager<EntityCollidable> Events { get; private set; }

        public override BoundingBox BoundingBox
        {
            get { return Entity.ComputeBoundingBox(); }
        }
    }
}

namespace BEPUphysics.Collidables.Events
{
    /// <summary>
    /// Handles a collision that has just begun.
    /// </summary>
    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    /// <summary>
    /// The collision events of one collidable. The space raises them after its step.
    /// </summary>
    public class ContactEventManager<T>
    {
        /// <summary>
        /// Raised when the collidable starts touching another one.
        /// </summary>
        public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;

        internal void RaiseInitialCollisionDetected(T sender, Collidable other, CollidablePairHandler pair)
        {
            if (InitialCollisionDetected != null) InitialCollisionDetected(sender, other, pair);
        }
    }
}

namespace BEPUphysics.CollisionRuleManagement
{
    /// <summary>
    /// How far a pair goes through collision handling. The order matters: each rule stops more
    /// than the one before it.
    /// </summary>
    public enum CollisionRule
    {
        Defer,
        Normal,
        NoSolver,
        NoNarrowPhaseUpdate,
        NoNarrowPhasePair,
        NoBroadPhase
    }

    /// <summary>
    /// The collision rule of one entry, and the rules set for it with particular other entries.
    /// </summary>
    public class CollisionRules
    {
        readonly Dictionary<CollisionRules, CollisionRule> specific = new Dictionary<CollisionRules, CollisionRule>();

        public CollisionRule Personal { get; set; }

        /// <summary>
        /// Sets the rule between two entities, over their personal rules.
        /// </summary>
        public static void AddRule(Entity ownerA, Entity ownerB, CollisionRule rule)
        {
            ownerA.CollisionInformation.CollisionRules.specific[ownerB.CollisionInformation.CollisionRules] = rule;
        }

        /// <summary>
        /// A rule set for the pair wins; otherwise the stricter personal rule.
        /// </summary>
        internal static CollisionRule GetRule(Entity a, Entity b)
        {
            CollisionRules rulesA = a.CollisionInformation.CollisionRules;
            CollisionRules rulesB = b.CollisionInformation.CollisionRules;
            CollisionRule rule;
            if (rulesA.specific.TryGetValue(rulesB, out rule) || rulesB.specific.TryGetValue(rulesA, out rule))
            {
                return rule;
            }
            return (CollisionRule)Math.Max((int)rulesA.Personal, (int)rulesB.Personal);
        }
    }
}

namespace BEPUphysics.CollisionShapes
{
    /// <summary>
    /// The shape of an entity. Every prefab shape is centred on its entity's centre of mass.
    /// </summary>
    public class EntityShape
    {
        public Vector3 ComputeCenter()
        {
            return Vector3.Zero;
        }
    }
}

namespace BEPUphysics.EntityStateManagement
{
    /// <summary>
    /// Earlier and in-between poses of an entity. Space.Update takes whole steps and nothing is
    /// interpolated, so the interpolated state is the entity itself.
    /// </summary>
    public class EntityBufferedStates
    {
        internal EntityBufferedStates(Entity entity)
        {
            InterpolatedStates = entity;
        }

        public Entity InterpolatedStates { get; private set; }
    }
}
