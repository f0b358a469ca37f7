/*
 * Loops a revolute motor's servo goal through keyframes added as (milliseconds, angle) pairs.
 * Update advances a timer, wraps it at the last key's time and interpolates between the two
 * neighbouring keys.
 */
namespace Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using BEPUphysics.Constraints.TwoEntity.Motors;

    public class TimedMotorController
    {
        /// <summary>
        /// Key times in milliseconds, parallel by index to m_angles and expected in ascending
        /// order. Update reads the last key, so at least one state must be added before it runs.
        /// </summary>
        private List<int> m_times;
        private List<float> m_angles;
        private RevoluteMotor m_motor;

        private int m_iTimer;
        
        public TimedMotorController(RevoluteMotor motor)
        {
            m_times = new List<int>();
            m_angles = new List<float>();
            m_motor = motor;
            m_iTimer = 0;
        }
        public void AddState(int time, float val)
        {
            m_times.Add(time);
            m_angles.Add(val);
        }
        public void Update(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;
            // Wraps the cycle: with a last key of 2000 ms, a timer of 2100 becomes 100.
            if (m_iTimer >= m_times.Last())
            {
                m_iTimer -= m_times.Last();
            }
            for (int i = 0; i < m_times.Count; ++i)
            {
                if (m_iTimer < m_times[i])
                {
                    // Fraction of the way from key i - 1 to key i. Keys (0, 0) and (1000, 1) at a
                    // timer of 250 give t = 0.25 and a goal of 0.25.
                    float t = (m_iTimer - m_times[i - 1]) / (float)(m_times[i] - m_times[i - 1]);
                    m_motor.Settings.Servo.Goal = m_angles[i - 1] + t * (m_angles[i] - m_angles[i - 1]);
                    break;
                }
            }
        }
    } // TimedMotorController

} // Controllers
