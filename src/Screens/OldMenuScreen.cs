/*
 * A start menu with two steps. First it waits for any controller to give input and makes that
 * controller the active menu controller. Then it offers creating a system-link session, joining
 * one, or playing solo, cycled with up and down. Draw shows the prompt for the current state plus
 * the last error text. Once a session exists, Update pumps it each frame and starts a game screen
 * when a second gamer appears. Failures to create, find or join a session, and session endings,
 * are reported through errorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avatar;
using Renderer;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using AvatarFreeFall;
using System.IO;

namespace Screens
{
    public class OldMenuScreen : Screen
    {
        /// <summary>
        /// Used as the local gamer limit both when creating and when searching for sessions.
        /// </summary>
        const int maxLocalGamers = 4;

        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Handed unchanged to each GameScreen this menu starts.
        /// </summary>
        World currentSimulation;
        /// <summary>
        /// Null until a create or join succeeds, and reset to null when the session ends or the
        /// game starts; Draw and Update branch on it.
        /// </summary>
        NetworkSession networkSession;
        /// <summary>
        /// Current entry: 0 create, 1 join, 2 solo.
        /// </summary>
        int m_iSelected;
        string errorMessage;
        
        public OldMenuScreen(World world) : base(false, false, false)
        {
            errorMessage = "";
            currentSimulation = world;

            m_iSelected = 0;
        }
        public override void Draw(TimeTracker gameTime)
        {
            // A negative index means no controller has claimed the menu yet.
            if (ControlManager.ActiveMenuIndex < 0)
            {
                SceneRenderer.DrawString(fonts.VeraSerif, "Press A to begin", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100);
            }
            else if (networkSession == null)
            {
                if(m_iSelected == 0)
                    SceneRenderer.DrawString(fonts.VeraSerif, "Create Session", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100);
                else if (m_iSelected == 1)
                    SceneRenderer.DrawString(fonts.VeraSerif, "Join Session", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100);
                else 
                    SceneRenderer.DrawString(fonts.VeraSerif, "Play Solo", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100);

            }
            else
            {
                SceneRenderer.DrawString(fonts.VeraSerif, "Waiting for players", SceneRenderer.GetCameraPosition() - new Vector2(200, 0), Color.Black, 100);
            }




            // Drawn in every state; stays empty until an error or a session end records text.
            SceneRenderer.DrawString(fonts.VeraSerif, errorMessage, SceneRenderer.GetCameraPosition() - new Vector2(200, -150), Color.Black, 100);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.ActiveMenuIndex < 0)
            {
                
                /**
                 * Basic input detection
                 **/
                if (ControlManager.DetectInput() >= 0)
                {
                    // The first controller to give input owns the menu from then on, and every
                    // later menu check reads this index.
                    ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
                }               
            }
            else
            {              
                /**
                 * Basic menu clicks down and up
                 **/

                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_iSelected++;
                    // Selection wraps both ways across the three entries: down from 2 goes to 0,
                    // and up from 0 goes to 2.
                    if (m_iSelected == 3)
                    {
                        m_iSelected = 0;
                    }
                }
                if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_iSelected--;
                    if (m_iSelected < 0)
                    {
                        m_iSelected = 2;
                    }
                }

                /**
                 * Machine functions to link with the menu screen
                 **/
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    if (m_iSelected == 0)
                        CreateSession();
                    else if (m_iSelected == 1)
                        JoinSession();
                    else
                    {
                        // Solo play pops this screen and starts a game screen with no session, for
                        // the menu controller's avatar.
                        ScreenStorage.PopScreen("");
                        RandomGen.Init();
                        new GameScreen(currentSimulation, new List<AvatarHandler> { new AvatarHandler(ControlManager.ActiveMenuIndex) }); 
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            if (ControlManager.ActiveMenuIndex >= 0)
            {
                if (networkSession == null)
                {
                    // With no session there is nothing to pump; the menu just waits for input.
                    return;
                }

                // Once any second gamer is present the game starts; until then the session must be
                // pumped each frame so joins and events are handled. The game screen plays without
                // this session, so it is left here.
                if (networkSession.AllGamers.Count > 1)
                {
                    networkSession.Dispose();
                    networkSession = null;
                    ScreenStorage.PopScreen("");
                    new GameScreen(currentSimulation, new List<AvatarHandler> { new AvatarHandler(ControlManager.ActiveMenuIndex) }); 
                }
                else
                {
                    // Update our current networking session.
                    networkSession.Update();
                }
            }
        }

        private void UpdateMenuScreen()
        {
            currentSimulation.Game.CheckSignIn();
        }
       
        private void CreateSession()
        {
            try
            {
                // Create a new session.
                networkSession = NetworkSession.Create(NetworkSessionType.SystemLink,
                                                       maxLocalGamers,
                                                       16);

                HookSessionEvents();
            }
            catch (Exception e)
            {
                // The message is shown by Draw, and the session stays null, so the menu remains
                // usable.
                errorMessage = e.Message;
            }
        }

        private void JoinSession()
        {
            try
            {
                // Search for sessions.
                using (AvailableNetworkSessionCollection availableSessions =
                             NetworkSession.Find(NetworkSessionType.SystemLink,
                                                 maxLocalGamers, null))
                {
                    if (availableSessions.Count == 0)
                    {
                        // No session is joined, so the menu stays on its selection screen.
                        errorMessage = "No network sessions found.";
                        return;
                    }

                    // Join the first session we found.
                    networkSession = NetworkSession.Join(availableSessions[0]);

                    // Hooked after the assignment, because HookSessionEvents reads networkSession.
                    HookSessionEvents();
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
        }

        private void HookSessionEvents()
        {
            // GamerJoined has an empty handler; Update notices new gamers by polling AllGamers.
            networkSession.GamerJoined += GamerJoinedEventHandler;

            networkSession.SessionEnded += SessionEndedEventHandler;
        }

        private void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            
        }

        private void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // The end reason becomes the error text, and the session is disposed and cleared so
            // Draw returns to the menu and Update stops pumping it.
            errorMessage = e.EndReason.ToString();

            networkSession.Dispose();
            networkSession = null;
        }

    }


}
