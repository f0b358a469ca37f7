/*
 * Menu items that turn controller input into actions each time HandleInput runs. Two of them wrap
 * a delegate bound to one button of the active menu controller: one fires when the button is
 * pressed, the other whenever it is not held. The third drives an avatar's horizontal motion from
 * its left stick, damps its sideways velocity, and vibrates a local controller while the avatar is
 * curled.
 */
using System;
using Renderer;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Menu;
using Menu.Tools;
using Shapes;
using AvatarFreeFall;
using BEPUphysics.Entities.Prefabs;

namespace Menu.Tools
{
    public class GenericAcivator : MenuItem
    {
        public delegate void PressActivator();
        Buttons button;
        PressActivator activator;
        public GenericAcivator(GameScreen screen, Buttons b, PressActivator activate) : base(screen)
        {
            activator = activate;
            button = b;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, button))
            {
                activator();
            }
        }
    }
    public class GenericReleaseAcivator : MenuItem
    {
        public delegate void PressActivator();
        Buttons button;
        PressActivator activator;
        public GenericReleaseAcivator(GameScreen screen, Buttons b, PressActivator activate) : base(screen)
        {
            activator = activate;
            button = b;
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // Fires on every call in which the button is up, not once on release, so the delegate
            // runs each frame until the button is held.
            if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button))
            {
                activator();
            }
        }

    }

    public class CharacterMotionController : MenuItem
    {
        bool m_camLock;
        AvatarDoll m_player;
        Game1 m_game;

        public CharacterMotionController(GameScreen screen, AvatarDoll player, Game1 game)
            : base(screen)
        {
            m_game = game;
            m_player = player;
            m_camLock = false;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (!m_camLock)
            {
                // Zeroing Y means only horizontal speed is damped; falling speed is untouched.
                Vector3 horizVel = m_player.GetDefaultPart().LinearVelocity;
                horizVel.Y = 0;
                Vector2 leftStick = m_player.GetLeftStick();

                float brakingImpulse = -3000;

                /**
                 * Damping of the player's horizontal motion.
                 * Above a certain speed a full counter impulse is applied,
                 * within a lower band of speeds a reduced one.
                 **/
                if (horizVel.LengthSquared() > 10)
                {
                    // Squared speed above 10, i.e. speed over about 3.16, gets the full -3000 per
                    // second, opposite the motion and scaled by the frame time.
                    m_player.ApplyDirectionalVelocity(gameTime.FractionOfSecond * brakingImpulse * Vector3.Normalize(horizVel));
                }
                else if (horizVel.LengthSquared() < 5 && horizVel.LengthSquared() > .5)
                {
                    // In the band 0.5 to 5 the impulse is scaled by ((lengthSq - 0.4) / 10)
                    // squared. At lengthSq 4 that is 0.36 squared, about 0.13, or roughly -389 per
                    // second. Between 5 and 10, and below 0.5, no braking is applied.
                    float frac = (horizVel.LengthSquared() - .4f) / 10;
                    frac *= frac;
                    m_player.ApplyDirectionalVelocity(gameTime.FractionOfSecond * brakingImpulse * frac * Vector3.Normalize(horizVel));
                }
                /**
                 * If the player is curled, slow down the impulse by 50 percent.
                 **/
                float curlSlowFactor = 1;
                if (m_player.GetCurled())
                {
                    curlSlowFactor = .5f;
                }
                // Stick X maps to world X and stick Y to world Z, at up to 5000 per second, halved
                // while curled.
                m_player.ApplyDirectionalVelocity(curlSlowFactor * new Vector3(leftStick.X, 0, leftStick.Y) * gameTime.FractionOfSecond * 5000);
                /**
                 * Add a rumble in controller if the player is curled
                 **/
                if (m_player.IsLocal && m_player.GetCurled())
                {   
                    ControlManager.SetVibration(m_player.LocalPlayerIndex, .35f*gameTime.FractionOfSecond);
                }
                
            }
            
        }
    }
}
