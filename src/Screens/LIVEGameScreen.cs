/*
 * Live multiplayer menu where the player can search for sessions, create a public or invite-only
 * session, or return to the main menu. Two flags pick the mode. With neither set, the menu takes
 * input and any error text is drawn. While browsing, the lists built by FindGame are drawn as a
 * scrolling list that the pad moves through and joins from. A successful join or create replaces
 * this screen with the lobby or the join-in-progress screen, depending on session state. Update
 * also watches for an accepted invite, which rebuilds the world before joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using GameplayComponents;
using Renderer;
using AvatarFreeFall;

namespace Screens
{
    public class LIVEGameScreen : Screen
    {
        // Bg
        private SpriteInstance m_bg;

        // state flags
        private bool m_bIsBrowsingServers;
        /// <summary>
        /// Set for the length of a create attempt and cleared only on failure, so meanwhile Draw
        /// hides the error text and HandleInput ignores the menu.
        /// </summary>
        private bool m_bIsCreatingServer;

        /// <summary>
        /// m_iIndex1 is not read in this class; m_iSelectedServer is the highlighted row in the
        /// server list.
        /// </summary>
        private int m_iIndex1;
        private int m_iSelectedServer;

        // states drawing
        private RandomPieceDrawer m_pieceDrawer;
        private Menu.SelectionMenu m_menu;            // Menu when shit is live
        /// <summary>
        /// m_joinSprites, m_connectionSprites and m_joinTexts are parallel lists whose entry x
        /// belongs to available session x; FindGame rebuilds them, and they are read only while
        /// browsing is set.
        /// </summary>
        private List<SpriteInstance> m_joinSprites;   // For finding games
        private List<SpriteInstance> m_connectionSprites;
        private List<string> m_joinTexts;

        /// <summary>
        /// Drawn centred when neither browsing nor creating; it starts empty and is set when a
        /// search finds no sessions.
        /// </summary>
        private string m_errorMsg;

        private World m_sim;

        public LIVEGameScreen(World sim, RandomPieceDrawer pieceDrawer)
            : base(false, false, false)
        {
            m_sim = sim;
            m_pieceDrawer = pieceDrawer;

            m_bIsBrowsingServers = false;
            m_bIsCreatingServer = false;

            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;

            m_menu = new Menu.SelectionMenu();
            m_menu.AddItem("Find Game", FindGame);
            m_menu.AddItem("Create Game", CreateGame);
            m_menu.AddItem("Create Invite-Only Game",CreatePrivateGame);
            m_menu.AddItem("Return to Menu", Cancel);
            m_menu.Offset = new Vector2(-200, -100);
            m_menu.Scale = .7f;

            m_iIndex1 = 0;
            m_iSelectedServer = 0;

            m_errorMsg = "";
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_pieceDrawer.Draw(gameTime);
            m_bg.Draw(gameTime);
            m_menu.Draw(gameTime);
            if (m_bIsBrowsingServers)
            {
                // Rows are laid out 50 apart and shifted so the selected row sits at y = 30; with
                // row 2 selected, y starts at -70, so row 0 lands at -70 and row 4 at 130.
                float y = -m_iSelectedServer * 50 + 30;
                for (int x = 0; x < m_joinSprites.Count; x++)
                {
                    m_joinSprites[x].Position = new Vector2(180, y + x * 50);

                    // Only rows between -150 and 250 are drawn; the selected row is widened to 0.8
                    // of its image width with its text scaled to match, and the other rows use
                    // 0.5.
                    if (m_joinSprites[x].Position.Y > -150 && m_joinSprites[x].Position.Y < 250)
                    {
                        float scale = .5f;
                        if (x == m_iSelectedServer)
                            scale = .8f;
                        m_joinSprites[x].WidthScale = m_joinSprites[x].GetSpriteImage().Width * scale;
                        m_joinSprites[x].Draw(gameTime);
                        SceneRenderer.DrawStringCentered(fonts.BIG_MENU_FONT, m_joinTexts[x], m_joinSprites[x].Position, Color.Black, new Vector2(scale, scale), 100);
                    }

                    // draw the connection strength
                    
                    m_connectionSprites[x].WidthScale = 35;
                    m_connectionSprites[x].Position = m_joinSprites[x].Position + new Vector2(m_joinSprites[x].SurfaceScale.X / 2 - 80, 0);
                    Vector3 redVal = Color.Red.ToVector3();
                    Vector3 greenVal = Color.Lime.ToVector3();
                    // The value is divided by 500 and capped at 1, then used to blend lime toward
                    // red: 0 gives lime, 250 an even mix, and 500 or more full red, while a
                    // negative value shows gray instead.
                    float factor = Math.Min(NetworkHandler.SessionSpeed(x) / 500f, 1);
                    if (factor < 0)
                        m_connectionSprites[x].Color = Color.Gray;
                    else
                        m_connectionSprites[x].Color = new Color(redVal * factor + greenVal * (1 - factor));
                    m_connectionSprites[x].Draw(gameTime);
                }
            }
            else if (!m_bIsCreatingServer)
            {
                SceneRenderer.DrawStringCentered(fonts.BIG_MENU_FONT, m_errorMsg, new Vector2(), Color.Black, 100);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The menu receives input only in the idle mode; while creating, nothing is handled
            // here.
            if (!m_bIsCreatingServer && !m_bIsBrowsingServers)
                m_menu.HandleInput(gameTime);
            else if (m_bIsBrowsingServers)
            {
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    m_bIsBrowsingServers = false;
                    return;
                }
                // Selection wraps: moving down past the last row returns to 0, and moving up from
                // 0 goes to the last row.
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_iSelectedServer += 1;
                    if (m_iSelectedServer >= m_joinSprites.Count)
                        m_iSelectedServer = 0;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_iSelectedServer--;
                    if (m_iSelectedServer < 0)
                        m_iSelectedServer = m_joinSprites.Count - 1;
                }
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    // The selected row index is passed as the session index, matching the order in
                    // which FindGame built the lists.
                    if (NetworkHandler.JoinSession(m_iSelectedServer))
                    {
                        ScreenStorage.PopScreen("");
                        // After a successful join, the session state picks the next screen: the
                        // lobby while still in the lobby state, otherwise the join-in-progress
                        // screen.
                        if (NetworkHandler.GetPureState() == NetworkSessionState.Lobby)
                            new LIVELobby(m_sim, m_pieceDrawer, -1);
                        else
                            new LIVEJoinInProgress(m_sim, m_pieceDrawer);
                    }
                    else
                    {
                        new GenericErrScreen(ControlManager.ActiveMenuIndex, "Unable to join server",m_sim.Game);
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_pieceDrawer.Update(gameTime);
            m_menu.Update(gameTime);
            NetworkHandler.Update(gameTime, true);

            if (NetworkHandler.IsInvited())
            {
                // Accepting an invite reinitialises the world, which disposes the current physics
                // space and builds a new one, before this screen is replaced; the next screen gets
                // a new piece drawer, not the existing one.
                if (NetworkHandler.JoinInvitedSession())
                {
                    m_sim.Init();
                    ScreenStorage.PopScreen("");
                    if (NetworkHandler.GetPureState() == NetworkSessionState.Lobby)
                        new LIVELobby(m_sim, new RandomPieceDrawer(m_sim.Game), -1);
                    else
                        new LIVEJoinInProgress(m_sim, new RandomPieceDrawer(m_sim.Game));
                }
            }
        }

        public void FindGame()
        {
            // Polls once and takes the count. Each session then gets a button sprite, a gray
            // connection marker and a label made of the host name, four spaces and the open
            // counts. Selection resets to the first row.
            NetworkHandler.PollAvailableSessions();
            int sessionCount = NetworkHandler.NumAvailableSessions();
            m_joinSprites = new List<SpriteInstance>();
            m_connectionSprites = new List<SpriteInstance>();
            m_joinTexts = new List<string>();
            m_iSelectedServer = 0;
            for (int x = 0; x < sessionCount; x++)
            {
                m_joinSprites.Add(TextureContainer.GetSprite("images/buttonTex", new Vector2(), 100));
                m_joinSprites.Last<SpriteInstance>().FlatColor = true;
                m_connectionSprites.Add(TextureContainer.GetSprite("images/whitesquare", new Vector2(), 100+40));
                m_connectionSprites.Last<SpriteInstance>().FlatColor = true;
                m_connectionSprites.Last<SpriteInstance>().Color = Color.Gray;

                m_joinTexts.Add(NetworkHandler.GetServerHostName(x) + "    " + NetworkHandler.OpenCounts(x));
            }

            // With no sessions, browsing mode is not entered and the message appears in the idle
            // view instead.
            if (sessionCount == 0)
                m_errorMsg = "No Servers Found";
            else
                m_bIsBrowsingServers = true;
        }

        public void CreateGame()
        {
            CreateGameInner(false);
        }
        
        public void CreatePrivateGame()
        {
            CreateGameInner(true);
        }
        
        public void CreateGameInner(bool isPrivate)
        {
            // On success this screen is popped and the lobby opens with the same world and piece
            // drawer.
            m_bIsCreatingServer = true;
            bool startWaiting=false;

            if (isPrivate)
                startWaiting=NetworkHandler.CreatePrivateSession();
            else
                startWaiting=NetworkHandler.CreateSession();

            if (startWaiting)
            {
                ScreenStorage.PopScreen("");
                new LIVELobby(m_sim, m_pieceDrawer, -1);
            }
            else
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "Unable to create server", m_sim.Game);
                m_bIsCreatingServer = false;
            }
        }
        public void Cancel()
        {
            ScreenStorage.PopScreen("");
            // Leaving replaces this screen with the main menu screen.
            new MenuScreen(m_sim);
        }
    }
}
