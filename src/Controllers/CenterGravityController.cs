using System;
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Motors;
using MathTools;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.SolverGroups;

namespace Controllers
{
    /// <summary>
    /// Controls pitch and yaw to control our center of gravity (controls the character like balancing a pole)
    /// </summary>
    public class CenterGravityController
    {
        /// <summary>
        /// List of all entities who are controlled by this controller
        /// </summary>
        List<Entity> m_entities;

        /// <summary>
        /// Servo motor for pitch
        /// </summary>
        RevoluteMotor m_pitchServo;

        /// <summary>
        /// Servo motor for yaw
        /// </summary>
        RevoluteMotor m_yawServo;

        /// <summary>
        /// Entity whose direction we want our center of gravity to align with. As he goes up/down, our center of gravity will move forward/backward
        /// </summary>
        Entity m_goal;

        /// <summary>
        /// Joint that attaches the entity to our composite (we are
        /// talking about this composite
        /// </summary>
        UniversalJoint m_jointGoal;

        /// <summary>
        /// Direction the head should be facing while doing this equatilibration snazz
        /// </summary>
        int m_dir;

        /// <summary>
        /// Constructor for our center of gravity. 
        /// </summary>
        /// <param name="m1">Pitch Servo</param>
        /// <param name="m2">Yaw Servo</param>
        /// <param name="desiredCenter">Our desired center (body will follow this)</param>
        /// <param name="j">Joint that connects desired center to our composite</param>
        /// <param name="direction">The intended center of forward as the object moves</param>
        public CenterGravityController(RevoluteMotor m1, RevoluteMotor m2, Entity desiredCenter, UniversalJoint j, int direction)
        {
            // Starts with no entities; until AddEntity is called the computed center of mass stays
            // at the origin.
            m_jointGoal = j;
            m_entities = new List<Entity>();
            m_pitchServo = m1;
            m_yawServo = m2;
            m_goal = desiredCenter;
            m_dir = direction;
        }

        /// <summary>
        /// Add an entity to the system
        /// </summary>
        /// <param name="e">Entity we are adding</param>
        public void AddEntity(Entity e)
        {
            m_entities.Add(e);
        }

        /// <summary>
        /// Update method for our phsyics controller
        /// </summary>
        /// <param name="gameTime">TimeTracker</param>
        public void Update(TimeTracker gameTime)
        {
            //Find our center of gravity
            float mass = 0;
            // Running mass-weighted average: each entity pulls the center toward its position by m
            // / (total mass so far). With masses 2 and 6 the second gets weight 6/8 = 0.75.
            Vector3 centerOfMass = new Vector3();
            for (int x = 0; x < m_entities.Count; x++)
            {
                float m = m_entities[x].Mass;
                Vector3 p = m_entities[x].Position + m_entities[x].CollisionInformation.Shape.ComputeCenter();

                // An entity with zero mass while the running mass is also zero gives 0/0 here and
                // a NaN center.
                float newMass = m + mass;
                float weight = m / newMass;
                centerOfMass = weight * p + (1 - weight) * centerOfMass;

                mass = newMass;
            }

            //Get the point our center of gravity is trying to reach
            Vector3 goalCenter = m_goal.Position + m_jointGoal.BallSocketJoint.OffsetB;
            Matrix headMatrix = BEPUphysics.MathExtensions.Matrix3X3.ToMatrix4X4(m_goal.OrientationMatrix);
            Vector3 goalDir = headMatrix.Forward;
            // Balancing is only attempted while the goal entity's up vector points mostly upward
            // (Y above 0.5).
            if (m_goal.OrientationMatrix.Up.Y > .5f)//We don't look like we are upside down (if we are right side up)
            {
                goalDir.Y = 0;
                // Forward is flattened onto the horizontal plane so the center of mass is
                // expressed in a yaw-only frame; this fails to normalize if forward is straight up
                // or down.
                Matrix goalOrient = Matrix.CreateWorld(new Vector3(), Vector3.Normalize(goalDir), new Vector3(0, 1, 0));
                centerOfMass = Vector3.Transform(centerOfMass, Matrix.Invert(goalOrient));
                goalCenter = Vector3.Transform(goalCenter, Quaternion.Inverse(m_goal.Orientation));

                //Maintain orientation
                float angle = VectorTools.GetAngleFromVector(new Vector2(centerOfMass.X - goalCenter.X, centerOfMass.Y - goalCenter.Y));
                // Shifted by a quarter turn so a center of mass directly above the goal maps to an
                // angle of zero.
                angle -= MathHelper.PiOver2;

                float dif = angle - m_yawServo.Settings.Servo.Goal;
                // Inside a 0.1 radian dead zone the sideways tilt of the goal decides the push
                // direction, so the yaw servo keeps moving instead of settling.
                if (MathHelper.Distance(dif, 0) < .1f)
                {
                    if (m_goal.OrientationMatrix.Up.X > 0.1f)
                        dif = -1;
                    else if (m_goal.OrientationMatrix.Up.X < -.1f)
                        dif = 1;
                }

                // The goal moves at a fixed rate of 2 radians per second toward the target; only
                // the sign of the error is used, not its size.
                m_yawServo.Settings.Servo.Goal += Math.Sign(dif) * gameTime.FractionOfSecond * 2;
                
                angle = VectorTools.GetAngleFromVector(new Vector2(centerOfMass.Z - goalCenter.Z, centerOfMass.Y - goalCenter.Y));
                angle -= MathHelper.PiOver2;
                // The pitch servo is stepped the same way by the sign of its own error.
                dif = angle - m_pitchServo.Settings.Servo.Goal;
                m_pitchServo.Settings.Servo.Goal += Math.Sign(dif) * gameTime.FractionOfSecond * 2;
            }
            else
            {//Keep looking at center if we are upside down
                // Upside down, the yaw servo is snapped back to center instead of stepped.
                m_yawServo.Settings.Servo.Goal = 0;
            }
        }
    }
}
