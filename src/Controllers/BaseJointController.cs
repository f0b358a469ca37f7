/*
 * Builds a ball-and-socket joint between two physics entities, anchored halfway between two given
 * points, and drives its angle with three revolute motors on mutually perpendicular axes plus one
 * angular motor. JointsMode chooses which motors are active: servo angle control, velocity spin,
 * or only the angular motor. Every Update call adds up the vectors from the player-control tools
 * and the timed tool, then writes the sum as both the servo goals and the velocity goals, so the
 * active mode decides which of the two takes effect. Draw and CheckRay use the same point,
 * ConnectionA's position plus OffsetA, for the visual sphere and the pickable sphere.
 */
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Constraints.TwoEntity.Motors;
using Microsoft.Xna.Framework;

namespace Controllers
{
    public class BaseJointController
    {
        #region Private Member Variables

        Primitives3D.SpherePrimitive m_visualRep;//Visual representation of the controller.
        BoundingSphere m_collisionSphere;
        /// <summary>
        /// Created in the constructor and added to the world's space; every motor below is built on
        /// its two connections.
        /// </summary>
        BallSocketJoint m_joint;
        AvatarFreeFall.World m_world;
        /// <summary>
        /// Index 0 turns about the pos1-pos2 axis, and indices 1 and 2 about the two perpendiculars
        /// built from it; Update maps X, Y and Z to these indices in that order.
        /// </summary>
        RevoluteMotor[] m_motors;//The allows the user to control the angle of the joint.
        List<PlayerVector3Tool> m_motorControllers;//This allows the user to set conditions for determing the desired angles for the joints.
        TimedVector3Tool m_motorTimers;
        AngularMotor m_angleMotor;

        JOINT_MODE m_mode;
        int m_playerIndex;
        #endregion

        #region Constructor

        /// <summary>
        /// Example: pos1 (0,2,0) and pos2 (0,0,0) put the anchor at (0,1,0) and give the axis
        /// (0,2,0).
        /// </summary>
        public BaseJointController( AvatarFreeFall.World sim, BEPUphysics.Entities.Entity e1, BEPUphysics.Entities.Entity e2, Vector3 pos1, Vector3 pos2)
        {
            m_world = sim;
            Vector3 anchor = (pos1 + pos2) * 0.5f;

            m_joint = new BallSocketJoint( e1, e2, anchor);
            m_world.Space.Add( m_joint);

            m_visualRep = new Primitives3D.SpherePrimitive( sim.Game.GraphicsDevice, 0.3f);

            m_collisionSphere = new BoundingSphere( default(Vector3), 0.3f);


            //Setting the motors


            m_motors = new RevoluteMotor[3];
            Vector3 axis = pos1-pos2;
            m_motors[0] = new RevoluteMotor( m_joint.ConnectionA, m_joint.ConnectionB, axis);

            Vector3 n1, n2;
            // A vertical axis crossed with Y would give the zero vector, so X is used instead. For
            // axis (0,2,0), n1 = (0,2,0)×(1,0,0) = (0,0,-2), and n2 = (0,2,0)×(0,0,-2) = (-4,0,0),
            // which is perpendicular to both.
            if( axis.X == 0 && axis.Z == 0)//Vertical axis
            {
                Vector3 X = new Vector3( 1, 0, 0);
                n1 = Vector3.Cross( axis, X);
            }
            else//Axis facing elsewhere.
            {
                Vector3 Y = new Vector3( 0, 1, 0);
                n1 = Vector3.Cross(axis, Y);
            }

            // Crossing the axis with n1 makes n2 perpendicular to both, which completes the set of
            // three motor axes.
            n2 = Vector3.Cross( axis, n1);

            m_motors[1] = new RevoluteMotor( m_joint.ConnectionA, m_joint.ConnectionB, n1);
            m_motors[2] = new RevoluteMotor( m_joint.ConnectionA, m_joint.ConnectionB, n2);

            m_angleMotor = new AngularMotor( m_joint.ConnectionA, m_joint.ConnectionB);
            m_angleMotor.Settings.MaximumForce = 400;
            m_world.Space.Add(m_angleMotor);

            for( int k = 0; k < 3; k++)
            {
                RevoluteMotor m = m_motors[k];

                m_world.Space.Add( m);
                m.Settings.Mode = MotorMode.Servomechanism;
                m.Settings.MaximumForce = 400;
                // The revolute motors start inactive; only the JointsMode setter activates them,
                // for ANGLE or SPIN.
                m.IsActive = false;
            }


            //Setting the rest of components
            m_motorControllers = new List<PlayerVector3Tool>();
            m_motorTimers = new TimedVector3Tool();

            // The field is assigned directly, not through JointsMode, so the motor activity set
            // above stays unchanged.
            m_mode = JOINT_MODE.NONE;
            // Takes the menu's active index at construction time; Controller can change it later.
            m_playerIndex = ControlManager.ActiveMenuIndex;
        }

        #endregion

        #region IRender Implementation

        public void Draw( TimeTracker gameTime )
        {
            Matrix M = Matrix.CreateTranslation( this.m_joint.ConnectionA.Position + m_joint.OffsetA);

            m_visualRep.Draw( M, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, Color.Pink, m_world.Game.Camera.Position);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Example: a controller returns (0.5,0,0) and the timers return (0.2,0.1,0), so all goals
        /// become (0.7,0.1,0). Each call overwrites any values set earlier through MotorSpin or
        /// GoalRev.
        /// </summary>
        public void Update( TimeTracker gameTime )
        {
            Vector3 val = new Vector3();

            for (int k = 0; k < m_motorControllers.Count; k++)
            {
                val += m_motorControllers[k].GetVal(gameTime);
            }

            val += m_motorTimers.GetVal( gameTime);


            m_motors[0].Settings.Servo.Goal = val.X;
            m_motors[1].Settings.Servo.Goal = val.Y;
            m_motors[2].Settings.Servo.Goal = val.Z;

            m_motors[0].Settings.VelocityMotor.GoalVelocity = val.X;
            m_motors[1].Settings.VelocityMotor.GoalVelocity = val.Y;
            m_motors[2].Settings.VelocityMotor.GoalVelocity = val.Z;
        }

        /// <summary>
        /// Moves the sphere to the joint's current point before the test, so a joint that has moved
        /// can still be picked.
        /// </summary>
        public bool CheckRay( Ray r)//This allows the player to interact with this joint. Mainly used to select and de-select the joint.
        {
            m_collisionSphere.Center = this.m_joint.ConnectionA.Position + m_joint.OffsetA;
            float? t = -1.0f;
            // The out value is null when the ray misses, which replaces the initial -1.
            r.Intersects( ref m_collisionSphere, out t);

            if( t != null)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Public Properties

        public int Controller
        {
            get
            {
                return m_playerIndex;
            }
            set
            {
                m_playerIndex = value;
            }
        }

        /// <summary>
        /// The ANGLE and SPIN branches switch the same three revolute motors into servo or velocity
        /// mode and turn the angular motor off. NONE does the reverse. Any other value only stores
        /// the mode.
        /// </summary>
        public JOINT_MODE JointsMode
        {
            set
            {
                m_mode = value;
                if( m_mode == JOINT_MODE.ANGLE)
                {
                    m_motors[0].Settings.Mode = MotorMode.Servomechanism;
                    m_motors[1].Settings.Mode = MotorMode.Servomechanism;
                    m_motors[2].Settings.Mode = MotorMode.Servomechanism;

                    m_motors[0].IsActive = true;
                    m_motors[1].IsActive = true;
                    m_motors[2].IsActive = true;

                    m_angleMotor.IsActive = false;
                }
                else if( m_mode == JOINT_MODE.NONE)
                {
                    m_motors[0].IsActive = false;
                    m_motors[1].IsActive = false;
                    m_motors[2].IsActive = false;

                    m_angleMotor.IsActive = true;
                }
                else if( m_mode == JOINT_MODE.SPIN)
                {
                    m_motors[0].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[1].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[2].Settings.Mode = MotorMode.VelocityMotor;

                    m_motors[0].IsActive = true;
                    m_motors[1].IsActive = true;
                    m_motors[2].IsActive = true;

                    m_angleMotor.IsActive = false;
                }
            }
            get
            {
                return m_mode;
            }
        }

        /// <summary>
        /// Reads and writes the velocity goals of the three revolute motors; these act only in SPIN
        /// mode and are overwritten on the next Update.
        /// </summary>
        public Vector3 MotorSpin
        {
            set
            {
                m_motors[0].Settings.VelocityMotor.GoalVelocity = value.X;
                m_motors[1].Settings.VelocityMotor.GoalVelocity = value.Y;
                m_motors[2].Settings.VelocityMotor.GoalVelocity = value.Z;
            }
            get
            {
                return new Vector3( m_motors[0].Settings.VelocityMotor.GoalVelocity, m_motors[1].Settings.VelocityMotor.GoalVelocity,m_motors[2].Settings.VelocityMotor.GoalVelocity);
            }
        }

        /// <summary>
        /// The getter reads only the angular motor. The constructor and this setter give all four
        /// motors the same maximum force, so that one value stands for all of them.
        /// </summary>
        public float Tension
        {
            get
            {
                return m_angleMotor.Settings.MaximumForce;
            }

            set
            {
                m_angleMotor.Settings.MaximumForce = value;

                for( int k = 0; k < 3; k++)
                {
                    m_motors[k].Settings.MaximumForce = value;
                }
            }
        }

        /// <summary>
        /// Servo targets for the three revolute motors; they act only in ANGLE mode and are
        /// overwritten on the next Update.
        /// </summary>
        public Vector3 GoalRev
        {
            set
            {
                m_motors[0].Settings.Servo.Goal = value.X;
                m_motors[1].Settings.Servo.Goal = value.Y;
                m_motors[2].Settings.Servo.Goal = value.Z;
            }

            get
            {
                return new Vector3(m_motors[0].Settings.Servo.Goal, m_motors[1].Settings.Servo.Goal, m_motors[2].Settings.Servo.Goal);
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Switches to SPIN and toggles the spin direction based on X alone. Example: starting from
        /// X = 0 the spin becomes (3,0,0), the next call gives (-3,0,0), and the call after that
        /// (3,0,0) again.
        /// </summary>
        public void AddActivate()
        {
            JointsMode = JOINT_MODE.SPIN;

            if( MotorSpin.X != 0)
            {
                MotorSpin = -MotorSpin;
            }
            else
            {
                MotorSpin = new Vector3( 3, 0, 0);
            }
        }

        /// <summary>
        /// Each added tool contributes one term to the sum that Update computes.
        /// </summary>
        public void AddControllerAction( Shapes.AvatarDoll player, CONTROL_TYPES t, Vector3 def, Vector3 goal)
        {
            this.m_motorControllers.Add(new PlayerVector3Tool(player, t, def, goal));
        }

        /// <summary>
        /// Passes the offset and goal to the single timed tool, whose value Update adds to the
        /// controller sum.
        /// </summary>
        public void AddTimerAction( int timeOffset, Vector3 def, Vector3 goal)
        {
            this.m_motorTimers.AddState( timeOffset, goal );
        }

        #endregion
    }
}
