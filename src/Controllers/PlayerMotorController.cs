using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Constraints.TwoEntity.Motors;

namespace Controllers
{
    /// <summary>
    /// Controls how a servo motor (1 DOF ball-socket connecting 1 body to the composite avatar)
    /// will act)
    /// </summary>
    /// 
    public class PlayerMotorController
    {
        /// <summary>
        /// Servo motor we are connected to
        /// </summary>
        RevoluteMotor m_motor;

        /// <summary>
        /// Button that will make the joint move
        /// </summary>
        CONTROL_TYPES m_activator;


        /// <summary>
        /// Default position that the servo will go to when we release the control trigger
        /// </summary>
        float m_defaultPos;

        /// <summary>
        /// Position that the servo will go to when we activate the control trigger
        /// </summary>
        float m_activatePos;

        /// <summary>
        /// Se to true once the user has released the control
        /// </summary>
        bool m_bReleased;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="m">Servo Motor we control</param>
        /// <param name="t">Button that will activate the motor</param>
        /// <param name="defaultVal">value that will return to on deactivation</param>
        /// <param name="activate">value that will be reached on activation</param>
        public PlayerMotorController(RevoluteMotor m, CONTROL_TYPES t, float defaultVal, float activate)
        {
            // Motor and activator are fixed for the controller's lifetime; only the servo goal
            // changes in Update.
            m_motor = m;
            m_activator = t;
            m_defaultPos = defaultVal;
            m_activatePos = activate;

            // Starts unreleased so the first idle Update drives the servo to the default position
            // once.
            m_bReleased = false;
        }

        /// <summary>
        /// Update for our motor
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeTracker gameTime)
        {
            // Stays 0 for any control type not listed below, so such a controller only ever
            // returns to default.
            float activateVal = 0;
            switch (m_activator)
            {
                // Buttons give 0 or 1, while triggers and stick halves give a 0..1 amount; each
                // stick axis is split into two one-sided controls by clamping the opposite sign to
                // 0.
                case CONTROL_TYPES.A: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A) ? 1 : 0); break;
                case CONTROL_TYPES.B: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B) ? 1 : 0); break;
                case CONTROL_TYPES.X: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.X) ? 1 : 0); break;
                case CONTROL_TYPES.Y: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Y) ? 1 : 0); break;
                case CONTROL_TYPES.LB: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) ? 1 : 0); break;
                case CONTROL_TYPES.RB: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) ? 1 : 0); break;
                case CONTROL_TYPES.LS: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick) ? 1 : 0); break;
                case CONTROL_TYPES.RS: activateVal = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightStick) ? 1 : 0); break;
                case CONTROL_TYPES.LT: activateVal = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger); break;
                case CONTROL_TYPES.RT: activateVal = ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger); break;
                case CONTROL_TYPES.LS_LEFT: activateVal = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X); break;
                case CONTROL_TYPES.LS_RIGHT: activateVal = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X); break;
                case CONTROL_TYPES.LS_UP: activateVal = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y); break;
                case CONTROL_TYPES.LS_DOWN: activateVal = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y); break;
                case CONTROL_TYPES.RS_LEFT: activateVal = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).X); break;
                case CONTROL_TYPES.RS_RIGHT: activateVal = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).X); break;
                case CONTROL_TYPES.RS_UP: activateVal = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y); break;
                case CONTROL_TYPES.RS_DOWN: activateVal = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y); break;
            }


            // The goal scales with how far the control is pushed: activatePos 1.2 at half trigger
            // (0.5) gives a goal of 0.6.
            if (activateVal > 0)
            {
                m_motor.Settings.Servo.Goal = m_activatePos * activateVal;
                m_bReleased = false;
            }
            else
            {
                // The default goal is written once per release, so other code can move this servo
                // while the control is idle without being overwritten every frame.
                if (!m_bReleased)
                {
                    m_motor.Settings.Servo.Goal = m_defaultPos;
                    m_bReleased = true;
                }
            }
        }
    }
}
