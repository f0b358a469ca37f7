// Stand-in for BEPUphysics v1 (over Jitter2): joints, motors and limits between two entities.
// Each one is made of one or more Jitter2 constraints, created when it is added to a space.

using System.Collections.Generic;
using BEPUphysics.Constraints.TwoEntity;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using Jitter2.Dynamics.Constraints;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints
{
    /// <summary>
    /// Anything the solver works on. Its settings are handed to its Jitter2 constraints before
    /// every step.
    /// </summary>
    public abstract class SolverUpdateable
    {
        protected readonly List<Constraint> constraints = new List<Constraint>();

        protected SolverUpdateable()
        {
            IsActive = true;
        }

        public bool IsActive { get; set; }

        internal abstract void AddTo(Jitter2.World world);

        internal void RemoveFrom(Jitter2.World world)
        {
            foreach (Constraint constraint in constraints)
            {
                world.Remove(constraint);
            }
            constraints.Clear();
        }

        internal virtual void Update()
        {
            foreach (Constraint constraint in constraints)
            {
                Enable(constraint, IsActive);
            }
        }

        /// <summary>
        /// Jitter2 does not wake sleeping bodies when a constraint is switched on, so this does.
        /// </summary>
        protected static void Enable(Constraint constraint, bool enabled)
        {
            if (constraint.IsEnabled != enabled)
            {
                constraint.IsEnabled = enabled;
                constraint.Body1.SetActivationState(true);
                constraint.Body2.SetActivationState(true);
            }
        }
    }

    /// <summary>
    /// A solver updateable that acts on entities.
    /// </summary>
    public abstract class EntitySolverUpdateable : SolverUpdateable
    {
    }

    /// <summary>
    /// Solver settings shared by all constraints. Jitter2 has no minimum iteration count, so this
    /// is only kept.
    /// </summary>
    public static class SolverSettings
    {
        public static int DefaultMinimumIterations = 1;
    }
}

namespace BEPUphysics.Constraints.TwoEntity
{
    /// <summary>
    /// A constraint between two entities, which must both be in the space when it is added.
    /// </summary>
    public abstract class TwoEntityConstraint : EntitySolverUpdateable
    {
        protected TwoEntityConstraint(Entity connectionA, Entity connectionB)
        {
            ConnectionA = connectionA;
            ConnectionB = connectionB;
            connectionA.AddSolverUpdateable(this);
            connectionB.AddSolverUpdateable(this);
        }

        public Entity ConnectionA { get; private set; }
        public Entity ConnectionB { get; private set; }

        protected T Create<T>(Jitter2.World world) where T : Constraint, new()
        {
            T constraint = world.CreateConstraint<T>(ConnectionA.Body, ConnectionB.Body);
            constraints.Add(constraint);
            return constraint;
        }
    }
}

namespace BEPUphysics.Constraints.TwoEntity.Joints
{
    /// <summary>
    /// Keeps one point of each entity together, at the anchor given in world space.
    /// </summary>
    public class BallSocketJoint : TwoEntityConstraint
    {
        readonly Vector3 anchor;
        BallSocket ballSocket;

        public BallSocketJoint(Entity connectionA, Entity connectionB, Vector3 anchorLocation)
            : base(connectionA, connectionB)
        {
            anchor = anchorLocation;
        }

        /// <summary>
        /// From the centre of entity A to its anchor point, in world space.
        /// </summary>
        public Vector3 OffsetA
        {
            get { return ballSocket.Anchor1.ToXna() - ConnectionA.Position; }
        }

        public Vector3 OffsetB
        {
            get { return ballSocket.Anchor2.ToXna() - ConnectionB.Position; }
        }

        internal override void AddTo(Jitter2.World world)
        {
            ballSocket = Create<BallSocket>(world);
            ballSocket.Initialize(anchor.ToJitter());
        }
    }
}

namespace BEPUphysics.Constraints.TwoEntity.JointLimits
{
    /// <summary>
    /// Limits how far entity B twists against entity A about the two axes (given in world space).
    /// Zero twist is the pose when the limit is added to the space.
    /// </summary>
    public class TwistLimit : TwoEntityConstraint
    {
        readonly Vector3 axisA;
        readonly Vector3 axisB;
        readonly float minimumAngle;
        readonly float maximumAngle;

        public TwistLimit(Entity connectionA, Entity connectionB, Vector3 axisA, Vector3 axisB, float minimumAngle, float maximumAngle)
            : base(connectionA, connectionB)
        {
            this.axisA = axisA;
            this.axisB = axisB;
            this.minimumAngle = minimumAngle;
            this.maximumAngle = maximumAngle;
        }

        internal override void AddTo(Jitter2.World world)
        {
            Create<TwistAngle>(world).Initialize(axisA.ToJitter(), axisB.ToJitter(),
                new AngularLimit(JAngle.FromRadian(minimumAngle), JAngle.FromRadian(maximumAngle)));
        }
    }
}

namespace BEPUphysics.Constraints.TwoEntity.Motors
{
    /// <summary>
    /// What a motor drives: a velocity, or (as a servo) a goal position.
    /// </summary>
    public enum MotorMode
    {
        VelocityMotor,
        Servomechanism
    }

    /// <summary>
    /// Settings every motor has. MaximumForce caps the torque the motor may use.
    /// </summary>
    public class MotorSettings
    {
        public MotorSettings()
        {
            MaximumForce = float.MaxValue;
        }

        public MotorMode Mode { get; set; }
        public float MaximumForce { get; set; }
    }

    /// <summary>
    /// Settings of a motor about one axis.
    /// </summary>
    public class MotorSettings1D : MotorSettings
    {
        public MotorSettings1D()
        {
            Servo = new ServoSettings1D();
            VelocityMotor = new VelocityMotorSettings1D();
        }

        public ServoSettings1D Servo { get; private set; }
        public VelocityMotorSettings1D VelocityMotor { get; private set; }
    }

    /// <summary>
    /// The angle, in radians, a servo turns its joint to.
    /// </summary>
    public class ServoSettings1D
    {
        public float Goal { get; set; }
    }

    /// <summary>
    /// The angular speed, in radians per second, a velocity motor drives its joint at.
    /// </summary>
    public class VelocityMotorSettings1D
    {
        public float GoalVelocity { get; set; }
    }

    /// <summary>
    /// Turns entity B against entity A about one axis (in world space): as a servo to the goal
    /// angle, where zero is the pose when the motor is added to the space and a positive angle
    /// turns B right-handedly about the axis; or as a velocity motor.
    /// </summary>
    public class RevoluteMotor : TwoEntityConstraint
    {
        readonly Vector3 axis;
        TwistServo servo;
        Jitter2.Dynamics.Constraints.AngularMotor velocityMotor;

        public RevoluteMotor(Entity connectionA, Entity connectionB, Vector3 freeAxis)
            : base(connectionA, connectionB)
        {
            axis = Vector3.Normalize(freeAxis);
            Settings = new MotorSettings1D();
        }

        public MotorSettings1D Settings { get; private set; }

        internal override void AddTo(Jitter2.World world)
        {
            servo = Create<TwistServo>(world);
            servo.Initialize(axis.ToJitter(), JAngle.FromRadian(0));
            velocityMotor = Create<Jitter2.Dynamics.Constraints.AngularMotor>(world);
            velocityMotor.Initialize(axis.ToJitter());
        }

        internal override void Update()
        {
            Enable(servo, IsActive && Settings.Mode == MotorMode.Servomechanism);
            Enable(velocityMotor, IsActive && Settings.Mode == MotorMode.VelocityMotor);
            servo.MaximumTorque = Settings.MaximumForce;
            servo.TargetAngle = JAngle.FromRadian(Settings.Servo.Goal);
            velocityMotor.MaximumTorque = Settings.MaximumForce;
            velocityMotor.TargetVelocity = Settings.VelocityMotor.GoalVelocity;
        }
    }

    /// <summary>
    /// Drives the relative spin of two entities toward zero, with at most MaximumForce of torque
    /// about each world axis: a friction that keeps a limp joint from flopping freely. Jitter2's
    /// angular motor works about one axis, so this is three of them, on the world axes.
    /// </summary>
    public class AngularMotor : TwoEntityConstraint
    {
        public AngularMotor(Entity connectionA, Entity connectionB)
            : base(connectionA, connectionB)
        {
            Settings = new MotorSettings();
        }

        public MotorSettings Settings { get; private set; }

        internal override void AddTo(Jitter2.World world)
        {
            Create<Jitter2.Dynamics.Constraints.AngularMotor>(world).Initialize(JVector.UnitX);
            Create<Jitter2.Dynamics.Constraints.AngularMotor>(world).Initialize(JVector.UnitY);
            Create<Jitter2.Dynamics.Constraints.AngularMotor>(world).Initialize(JVector.UnitZ);
        }

        internal override void Update()
        {
            base.Update();
            foreach (Jitter2.Dynamics.Constraints.AngularMotor motor in constraints)
            {
                motor.MaximumTorque = Settings.MaximumForce;
            }
        }
    }
}

namespace BEPUphysics.Constraints.SolverGroups
{
    /// <summary>
    /// A ball socket joint plus a swivel hinge; only its ball socket is read.
    /// </summary>
    public class UniversalJoint
    {
        public BallSocketJoint BallSocketJoint { get; private set; }
    }
}
