// Stand-in for BEPUphysics v1 (over Jitter2): the space, its stages, ray casts and collision events.
// Only the members the game uses are here; the physics work is done by a Jitter2 World.

using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints;
using BEPUphysics.DeactivationManagement;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// The part of a space that obstacles and targets hold on to: they add and remove their own
    /// entity as the player falls past them.
    /// </summary>
    public interface ISpace
    {
        void Add(Entity entity);
        void Remove(Entity entity);
        bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, out RayCastResult result);
    }

    /// <summary>
    /// Holds entities and constraints and steps them through a Jitter2 World. Each Update is one
    /// fixed step; collision events found during the step are raised after it.
    /// </summary>
    public class Space : ISpace, IDisposable, INarrowPhaseFilter, IBroadPhaseFilter
    {
        /// <summary>
        /// Length of the one step every Update takes, in seconds.
        /// </summary>
        internal const float TimeStepDuration = 1f / 60f;

        readonly Jitter2.World world;
        readonly List<Entity> entities = new List<Entity>();

        // Pairs that touch after the current step and after the step before, keyed by their shape
        // ids, smaller first. The narrow phase filter fills the first one, possibly from several
        // threads at once.
        Dictionary<(ulong, ulong), CollidablePairHandler> touching = new Dictionary<(ulong, ulong), CollidablePairHandler>();
        Dictionary<(ulong, ulong), CollidablePairHandler> touchedBefore = new Dictionary<(ulong, ulong), CollidablePairHandler>();

        public Space()
        {
            world = new Jitter2.World();
            world.NarrowPhaseFilter = this;
            world.BroadPhaseFilter = this;
            ThreadManager = new ThreadManager();
            ForceUpdater = new ForceUpdater(world);
            Solver = new Solver(world);
            NarrowPhase = new NarrowPhase();
            DeactivationManager = new DeactivationManager(world);
        }

        public ThreadManager ThreadManager { get; private set; }
        public ForceUpdater ForceUpdater { get; private set; }
        public Solver Solver { get; private set; }
        public NarrowPhase NarrowPhase { get; private set; }
        public DeactivationManager DeactivationManager { get; private set; }

        public IReadOnlyList<Entity> Entities
        {
            get { return entities; }
        }

        public void Add(Entity entity)
        {
            entity.AddTo(this, world);
            entities.Add(entity);
        }

        public void Remove(Entity entity)
        {
            entity.RemoveFrom(world);
            entities.Remove(entity);
        }

        public void Add(SolverUpdateable constraint)
        {
            constraint.AddTo(world);
            Solver.solverUpdateables.Add(constraint);
        }

        public void Remove(SolverUpdateable constraint)
        {
            constraint.RemoveFrom(world);
            Solver.solverUpdateables.Remove(constraint);
        }

        /// <summary>
        /// Takes one step of TimeStepDuration, then raises InitialCollisionDetected for every pair
        /// that touches now and did not touch after the previous step (on both collidables, each
        /// as the sender).
        /// </summary>
        public void Update()
        {
            foreach (SolverUpdateable constraint in Solver.solverUpdateables)
            {
                constraint.Update();
            }

            world.Step(TimeStepDuration, ThreadManager.ThreadCount > 0);

            // A solid pair keeps touching while Jitter2 keeps its contacts, even in a step where the
            // narrow phase found no new contact point.
            Jitter2.Dynamics.Arbiter arbiter;
            foreach (KeyValuePair<(ulong, ulong), CollidablePairHandler> pair in touchedBefore)
            {
                if (!touching.ContainsKey(pair.Key) && world.GetArbiter(pair.Key.Item1, pair.Key.Item2, out arbiter))
                {
                    touching.Add(pair.Key, pair.Value);
                }
            }

            NarrowPhase.pairs.Clear();
            foreach (KeyValuePair<(ulong, ulong), CollidablePairHandler> pair in touching)
            {
                CollidablePairHandler handler = pair.Value;
                NarrowPhase.pairs.Add(handler);
                if (!touchedBefore.ContainsKey(pair.Key))
                {
                    handler.CollidableA.Events.RaiseInitialCollisionDetected(handler.CollidableA, handler.CollidableB, handler);
                    handler.CollidableB.Events.RaiseInitialCollisionDetected(handler.CollidableB, handler.CollidableA, handler);
                }
            }

            Dictionary<(ulong, ulong), CollidablePairHandler> swap = touchedBefore;
            touchedBefore = touching;
            touching = swap;
            touching.Clear();
        }

        public bool RayCast(Ray ray, out RayCastResult result)
        {
            return RayCast(ray, float.MaxValue, entry => true, out result);
        }

        /// <summary>
        /// Finds the nearest entity the ray hits within maximumLength (in units of the ray's
        /// direction) that the filter accepts.
        /// </summary>
        public bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, out RayCastResult result)
        {
            IDynamicTreeProxy proxy;
            JVector normal;
            float lambda;
            bool hit = world.DynamicTree.RayCast(ray.Position.ToJitter(), ray.Direction.ToJitter(), maximumLength,
                candidate => filter(EntityOf(candidate).CollisionInformation), null, out proxy, out normal, out lambda);

            result = new RayCastResult();
            if (hit)
            {
                result.HitData.T = lambda;
                result.HitObject = EntityOf(proxy).CollisionInformation;
            }
            return hit;
        }

        public void Dispose()
        {
            world.Dispose();
        }

        static Entity EntityOf(IDynamicTreeProxy proxy)
        {
            return (Entity)((RigidBodyShape)proxy).RigidBody.Tag;
        }

        /// <summary>
        /// Pairs whose collision rules ask for no contacts at all never reach the narrow phase.
        /// </summary>
        bool IBroadPhaseFilter.Filter(IDynamicTreeProxy proxyA, IDynamicTreeProxy proxyB)
        {
            return CollisionRules.GetRule(EntityOf(proxyA), EntityOf(proxyB)) <= CollisionRule.NoSolver;
        }

        /// <summary>
        /// Records the touching pair for the events, and drops the contact of NoSolver pairs so
        /// the bodies pass through each other.
        /// </summary>
        bool INarrowPhaseFilter.Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB, ref JVector normal, ref float penetration)
        {
            Entity a = EntityOf(shapeA);
            Entity b = EntityOf(shapeB);
            CollidablePairHandler handler = new CollidablePairHandler(a.CollisionInformation, b.CollisionInformation, pointA.ToXna(), normal.ToXna());
            lock (touching)
            {
                touching[shapeA.ShapeId < shapeB.ShapeId ? (shapeA.ShapeId, shapeB.ShapeId) : (shapeB.ShapeId, shapeA.ShapeId)] = handler;
            }
            return CollisionRules.GetRule(a, b) < CollisionRule.NoSolver;
        }
    }

    /// <summary>
    /// Where a ray hit: the hit point is the ray's position plus T times its direction.
    /// </summary>
    public struct RayHit
    {
        public float T;
    }

    /// <summary>
    /// The nearest hit of a ray cast.
    /// </summary>
    public struct RayCastResult
    {
        public RayHit HitData;
        public BroadPhaseEntry HitObject;
    }

    /// <summary>
    /// Worker threads of a space. Jitter2 has one shared thread pool and no per-thread start-up
    /// hook, so each added thread only raises the pool's thread count; the initialization
    /// delegate is not run.
    /// </summary>
    public class ThreadManager
    {
        internal int ThreadCount { get; private set; }

        public void AddThread(Action<object> initialization, object initializationInformation)
        {
            ThreadCount++;
            Jitter2.Parallelization.ThreadPool.Instance.ChangeThreadCount(ThreadCount + 1);
        }
    }

    /// <summary>
    /// Applies gravity to the space's dynamic entities.
    /// </summary>
    public class ForceUpdater
    {
        readonly Jitter2.World world;

        internal ForceUpdater(Jitter2.World world)
        {
            this.world = world;
        }

        public Vector3 Gravity
        {
            get { return world.Gravity.ToXna(); }
            set { world.Gravity = value.ToJitter(); }
        }
    }

    /// <summary>
    /// Solves the space's constraints.
    /// </summary>
    public class Solver
    {
        readonly Jitter2.World world;
        internal readonly List<SolverUpdateable> solverUpdateables = new List<SolverUpdateable>();

        internal Solver(Jitter2.World world)
        {
            this.world = world;
        }

        public IReadOnlyList<SolverUpdateable> SolverUpdateables
        {
            get { return solverUpdateables; }
        }

        /// <summary>
        /// Solver iterations per step; Jitter2's relaxation iterations are left as they are.
        /// </summary>
        public int IterationLimit
        {
            get { return world.SolverIterations.solver; }
            set { world.SolverIterations = (value, world.SolverIterations.relaxation); }
        }
    }

    /// <summary>
    /// The pairs of entities that touched during the last step.
    /// </summary>
    public class NarrowPhase
    {
        internal readonly List<INarrowPhasePair> pairs = new List<INarrowPhasePair>();

        public IReadOnlyList<INarrowPhasePair> Pairs
        {
            get { return pairs; }
        }
    }

    /// <summary>
    /// The simulation islands: groups of bodies that touch or are joined, which sleep together.
    /// </summary>
    public class DeactivationManager
    {
        readonly Jitter2.World world;

        internal DeactivationManager(Jitter2.World world)
        {
            this.world = world;
        }

        public IReadOnlyList<SimulationIsland> SimulationIslands
        {
            get
            {
                return world.Islands.Select(island => new SimulationIsland(world.Islands.IsActive(island),
                    island.Bodies.Select(body => (Entity)body.Tag).ToList())).ToList();
            }
        }
    }

    /// <summary>
    /// Converts between XNA's vectors and quaternions and Jitter2's; the components map one to one.
    /// </summary>
    internal static class JitterConversion
    {
        public static JVector ToJitter(this Vector3 v)
        {
            return new JVector(v.X, v.Y, v.Z);
        }

        public static Vector3 ToXna(this JVector v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static JQuaternion ToJitter(this Quaternion q)
        {
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion ToXna(this JQuaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }
}

namespace BEPUphysics.DeactivationManagement
{
    using BEPUphysics.Entities;

    /// <summary>
    /// A group of entities that touch or are joined, and whether it is awake.
    /// </summary>
    public class SimulationIsland
    {
        internal SimulationIsland(bool isActive, List<Entity> members)
        {
            IsActive = isActive;
            Members = members;
        }

        public bool IsActive { get; private set; }
        public IReadOnlyList<Entity> Members { get; private set; }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.CollisionTests;

    /// <summary>
    /// A pair of collidables in the narrow phase.
    /// </summary>
    public interface INarrowPhasePair
    {
    }

    /// <summary>
    /// Two entities that touch, with a contact Jitter2 reported for them.
    /// </summary>
    public class CollidablePairHandler : INarrowPhasePair
    {
        internal CollidablePairHandler(EntityCollidable collidableA, EntityCollidable collidableB, Vector3 position, Vector3 normal)
        {
            CollidableA = collidableA;
            CollidableB = collidableB;
            Contacts = new List<ContactInformation> { new ContactInformation { Contact = new Contact { Position = position, Normal = normal } } };
        }

        internal EntityCollidable CollidableA { get; private set; }
        internal EntityCollidable CollidableB { get; private set; }
        public IReadOnlyList<ContactInformation> Contacts { get; private set; }
    }

    /// <summary>
    /// One contact of a pair.
    /// </summary>
    public struct ContactInformation
    {
        public Contact Contact;
    }
}

namespace BEPUphysics.CollisionTests
{
    /// <summary>
    /// A contact point in world space and the collision normal there.
    /// </summary>
    public class Contact
    {
        public Vector3 Position;
        public Vector3 Normal;
    }
}
