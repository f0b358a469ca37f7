/*
 * Produces a Vector3 each frame for animating a 3D object. TimedVector3Tool loops through
 * keyframes of cumulative times and vectors. It advances its own millisecond clock by each frame's
 * elapsed time and interpolates linearly between neighbouring keys. PlayerVector3Tool reads one
 * control of the active menu controller, or the avatar's curl state, and returns an activated
 * vector scaled by how far that control is pressed, or a default vector when it is not. Both are
 * polled through GetVal once per frame, and the timed tool's clock only moves when GetVal is
 * called.
 */
using System;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework.Input;
using GameplayComponents;

namespace Controllers
{
    /**
     * a class for a timed vector that moves linearly over time.
     **/
    public class TimedVector3Tool
    {
        /// <summary>
        /// Milliseconds into the current loop, pulled back by one loop length once it reaches the
        /// last keyframe time.
        /// </summary>
        int m_iTimer;
        /// <summary>
        /// Cumulative keyframe times in milliseconds; index i pairs with m_angles[i].
        /// </summary>
        List<int> m_times;
        List<Vector3> m_angles;

        /**
         * Constructer doesn't need anything.
         **/
        public TimedVector3Tool() {
            m_iTimer = 0;
            m_times = new List<int>();
            m_angles = new List<Vector3>();
            // Seeds a zero-vector key at time 0, so the first added state blends from the zero
            // vector and each loop starts there.
            m_times.Add(0);
            m_angles.Add(new Vector3());
        }


        /**
         * Add a state that is an offset from the previous added timestate.
         **/
        public void AddState(int offset, Vector3 pos) {
            if (m_times.Count > 0)
            {
                // Offsets are relative: AddState(500, A) then AddState(250, B) stores times 0,
                // 500, 750. The Count check always passes because the constructor adds a key.
                offset += m_times.Last();
            }
            m_times.Add(offset);
            m_angles.Add(pos);
        }

        /**
         * GetVal gets the current state based on the time elapsed since it was last called.
         **/
        public Vector3 GetVal(TimeTracker gameTime) {
            m_iTimer += gameTime.ElapsedMilli;


            // With no states added the last time is 0, so nothing is subtracted, the search below
            // never matches and the zero vector is returned.
            if (m_iTimer >= m_times.Last())
            {
                m_iTimer -= m_times.Last();
            }

            // Finds the first key later than the clock and blends from the key before it. With
            // times 0, 500, 1000 and vectors 0, A, B, a clock of 750 stops at i = 2: frac = (750 -
            // 500) / 500 = 0.5, giving A + 0.5(B - A).
            for (int i = 0; i < m_times.Count; i++)
            {
                if (m_iTimer < m_times[i])
                {
                    //Get the fraction it is between the last one and the next one.
                    float frac = (m_iTimer - m_times[i - 1]) / (float)(m_times[i] - m_times[i - 1]);
                    return m_angles[i - 1] + frac * (m_angles[i] - m_angles[i - 1]);
                }
            }
            return new Vector3();
        }
    }
        /**
         * This class controls what the position of a 3D object is dependent on whether or not the player
         * has input on that particular object control.
         **/
    public class PlayerVector3Tool
    {
        /// <summary>
        /// A control outside the handled cases leaves the multiplier at 0, so the default vector is
        /// returned.
        /// </summary>
        CONTROL_TYPES m_activator;
        Vector3 m_defaultPos;
        Vector3 m_activatePos;
        bool m_bReleased;
        /// <summary>
        /// Only consulted for CONTROL_TYPES.A; when it is null, that case reads the A button
        /// instead.
        /// </summary>
        Shapes.AvatarDoll m_player;
        /**
         * The constructor needs a player it controls, a control tyope, and the two vector we are altering between.
         **/
        public PlayerVector3Tool(Shapes.AvatarDoll player, CONTROL_TYPES t, Vector3 defaultVal, Vector3 activate)
        {

            m_player = player;
            m_activator = t;
            m_defaultPos = defaultVal;
            m_activatePos = activate;
            m_bReleased = false;
        }
        /**
         * Get the value of the vector based on the current input state.
         **/
        public Vector3 GetVal(TimeTracker gameTime) {
            float mod = 0;
            switch (m_activator)
            {
                case CONTROL_TYPES.A:
                    // With an avatar, A follows the curled state rather than the raw button.
                    if(m_player!=null)
                        mod = m_player.GetCurled() ? 1 : 0;
                    if (m_player == null)
                        mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.B:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.X:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.X)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.Y:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Y)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.LB:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.RB:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.LS:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftStick)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.RS:
                    mod = (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightStick)) ? 1 : 0;
                    break;
                case CONTROL_TYPES.LT:
                    // Triggers and stick directions give analog multipliers. Math.Max keeps only
                    // the named direction, e.g. a left stick X of -0.6 gives 0.6 for LS_LEFT and 0
                    // for LS_RIGHT.
                    mod = (ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger));
                    break;
                case CONTROL_TYPES.RT:
                    mod = (ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger));
                    break;
                case CONTROL_TYPES.LS_LEFT:
                    mod = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.LS_RIGHT:
                    mod = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.LS_UP:
                    mod = Math.Max(0, ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                    break;
                case CONTROL_TYPES.LS_DOWN:
                    mod = Math.Max(0, -ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y);
                    break;
                case CONTROL_TYPES.RS_LEFT:
                    mod = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.RS_RIGHT:
                    mod = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).X);
                    break;
                case CONTROL_TYPES.RS_UP:
                    mod = Math.Max(0, ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;
                case CONTROL_TYPES.RS_DOWN:
                    mod = Math.Max(0, -ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
                    break;
            }

            // The activate vector is scaled rather than blended with the default: a trigger at
            // 0.25 returns a quarter of m_activatePos, not a point a quarter of the way from
            // m_defaultPos.
            if (mod > 0)
            {
                m_bReleased = false;
                return m_activatePos * mod;
            }
            else
            {
                if (!m_bReleased)
                {
                    m_bReleased = true;
                }
            }
            return m_defaultPos;
        }
    }
}
