/*
 * Runs the online pre-game lobby. It shows four player slots with names, last scores and ready
 * states, animates each present player's avatar, and lets the host pick a level code and start the
 * match. SetConnectedPlayers copies slot data from NetworkHandler into parallel lists, and Update
 * calls it again whenever the set of connected gamers changes. HandleInput toggles readiness and,
 * for the host, starts the game or opens ChangeCodeOpts, whose result comes back through
 * OnRegainFocus. After five seconds, Update moves to GameScreen once the session is playing, or to
 * a new session on an accepted invite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using GameplayComponents;

using Renderer;

using Avatar;
using AvatarFreeFall;
using SpawnStrategies;
using Primitives3D;

using NetworkHandler = GameplayComponents.NetworkHandler;

namespace Screens
{
    public class LIVELobby : Screen
    {
        private World m_sim;

        /// <summary>
        /// The level shown and later passed to GameScreen. It is -1 on a client until the host's
        /// code arrives through NetworkHandler.LevelCode.
        /// </summary>
        private int levelCode;

        private SpriteInstance m_bg;

        private RandomPieceDrawer m_pieceDrawer;

        private SoundEffect m_selected;

        List<AvatarHandler> m_playerAvatars;

        private List<string> m_joinText;

        private List<string> m_scoreText;

        private string m_startText;
        private string m_ChangeCodeText;
        private string m_curCodeText;
        private string m_errText;

        List<NetworkGamer> m_allConnectedGamers;

        /// <summary>
        /// Per slot, ten animation phases (starting between 0 and 5) and matching rates (3 to 6),
        /// used by Draw to sway avatar joints.
        /// </summary>
        private List<List<float>> m_jointModifiers;
        private List<List<float>> m_jointSpeedMods;

        Matrix m_viewMatrix, m_projMatrix;

        Vector3 m_camPos;

        private SpriteInstance m_startGameButton;
        private SpriteInstance m_readyButton;
        private SpriteInstance m_changeCodeButton;

        /// <summary>
        /// Milliseconds since the lobby opened. It is never reset, so after the first five seconds
        /// the session-state checks in Update run every frame.
        /// </summary>
        int m_iWaitTimer;

        /// <summary>
        /// Host status at the time the prompt texts were set. Draw compares it with
        /// NetworkHandler.IsHost and switches the prompts if this machine becomes host later.
        /// </summary>
        bool m_bIsHost;
        

        public LIVELobby(World sim, RandomPieceDrawer pieceDrawer, int levelNum)
            : base(false, false, false)
        {
            m_selected = SoundManager.GetSoundEffect("sounds/selected");

            m_pieceDrawer = pieceDrawer;

            m_sim = sim;
            RandomGen.Init();
            // A random code is picked first, then replaced by levelNum when that is 0 or more;
            // passing -1 keeps the random code.
            levelCode = RandomGen.GetRandInt(0, GameScreen.MAX_LEVELID);

            if (levelNum >= 0)
                levelCode = levelNum;

            m_bg = TextureContainer.GetSprite("images/menuBg",
                SceneRenderer.GetCameraPosition());

            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            // Full-width band 220 units tall, offset on y by half the screen height minus 200: on
            // a 720-high screen that is 360 - 200 = 160.
            m_bg.SurfaceScale = new Vector2(m_bg.SurfaceScale.X, 220);

            m_bg.Position = m_bg.Position + new Vector2(0, (SceneRenderer.GetScreenDim().Y / 2) - 200);
            m_bg.FlatColor = true;

            // Must run before Draw or Update, which index the lists it creates.
            SetConnectedPlayers();

            m_readyButton = TextureContainer.GetSprite("images/buttons/A", Vector2.Zero, 1000f);
            m_startGameButton = TextureContainer.GetSprite("images/buttons/start", Vector2.Zero, 1001f);
            m_changeCodeButton = TextureContainer.GetSprite("images/buttons/Y", Vector2.Zero, 1002f);
            m_readyButton.FlatColor = true;
            m_readyButton.WidthScale = 35;
            m_startGameButton.FlatColor = true;
            m_startGameButton.WidthScale = 64;
            m_changeCodeButton.FlatColor = true;
            m_changeCodeButton.WidthScale = 35;




            m_bIsHost = NetworkHandler.IsHost;

            if (NetworkHandler.IsHost)
            {
                m_curCodeText = "Current Level Code: " + levelCode;
                m_startText = "     - Begin Game\n    - Ready";
                // Only the host publishes its code. Clients show Waiting and set levelCode to -1,
                // and Update adopts the published code once it is 0 or more.
                NetworkHandler.LevelCode = levelCode;
            }
            else
            {
                m_curCodeText = "Current Level Code: Waiting...";
                levelCode = -1;
                m_startText = "     - Ready";
            }

            m_ChangeCodeText = "     - Change Level Code";

            m_errText = "";

            // Update repeats this same loading flag and network tick every frame.
            NetworkHandler.IsLoading = true;
            NetworkHandler.Update(false);

            // 45-degree perspective with the screen's aspect ratio. The camera sits 13 units along
            // negative z, looking at the origin where the avatars are placed.
            m_projMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y, 0.1f, 10000);

            m_camPos = new Vector3(0, 0, -13);
            m_viewMatrix = Matrix.CreateLookAt(m_camPos, new Vector3(0, 0, 0), Vector3.Up);

            m_iWaitTimer = 0;
        }

        public void SetConnectedPlayers()
        {
            ReadOnlyCollection<NetworkGamer> gamers = NetworkHandler.AllGamers;

            m_allConnectedGamers = new List<NetworkGamer>();
            m_playerAvatars = new List<AvatarHandler>();
            m_joinText = new List<string>();
            m_scoreText = new List<string>();
            m_jointModifiers = new List<List<float>>();
            m_jointSpeedMods = new List<List<float>>();

            // Every list gets one entry per PlayerData slot, so the same index refers to the same
            // slot in the avatars, gamers, texts and animation lists. A slot without an avatar
            // shows EMPTY. A negative score shows as a blank line, while a score of 0 shows Last
            // Score: 0.
            for (int ii = 0; ii < NetworkHandler.PlayerData.Count; ++ii)
            {
                m_playerAvatars.Add(NetworkHandler.PlayerData[ii].avatarHandler);
                m_allConnectedGamers.Add(NetworkHandler.PlayerData[ii].playerID);

                if (m_playerAvatars[ii] == null)
                {
                    m_joinText.Add("EMPTY");
                    m_scoreText.Add("");
                }//end if
                else
                {
                    m_joinText.Add(m_allConnectedGamers[ii].Gamertag);
                    if (NetworkHandler.PlayerData[ii].score >= 0)
                    {
                        m_scoreText.Add("Last Score: " + NetworkHandler.PlayerData[ii].score);
                    }
                    else
                    {
                        m_scoreText.Add("");
                    }
                }

                m_jointSpeedMods.Add(new List<float>());
                m_jointModifiers.Add(new List<float>());
                // Rebuilding restarts every slot's animation with new random phases and speeds.
                for (int jj = 0; jj < 10; ++jj)
                {
                    m_jointModifiers.Last().Add(RandomGen.GetRand(0, 5));
                    m_jointSpeedMods.Last().Add(RandomGen.GetRand(3, 6));
                }
            }//end for
        }//end SetConnectedPlayers

        public override void Draw(TimeTracker gameTime)
        {
            SceneRenderer.SetRadialBlurOpt(0f, 0f);
            m_bg.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);

            // Screens narrower than 1280 pixels drop the 20-unit offset that is subtracted from
            // each y below.
            int height = 20;
            if (SceneRenderer.GetScreenDim().X < 1280)
                height = 0;

            // Draw opening text
            for (int ii = 0; ii < 4; ++ii)
            {
                // Slots sit at x -300, -100, 100 and 300, with odd slots staggered 30 on y. At
                // 1280 wide, slot 1 draws its score at y 110, its name at 140 and Ready at 170.
                // Only indices 0 to 3 of the lists are read here.
                SceneRenderer.DrawStringCentered(fonts.grin, m_joinText[ii], new Vector2(-300 + ii * 200, 130 + (ii % 2) * 30 - height), Color.Black);
                SceneRenderer.DrawStringCentered(fonts.grin, m_scoreText[ii], new Vector2(-300 + ii * 200, 100 + (ii % 2) * 30 - height), Color.Black);
                if (m_allConnectedGamers[ii] != null && m_allConnectedGamers[ii].IsReady)
                {
                    SceneRenderer.DrawStringCentered(fonts.grin, "Ready", new Vector2(-300 + ii * 200, 130 + (ii % 2) * 30 + 30 - height), Color.Black);
                }
                
            }

            // Start and ready prompts appear only once every player is in the lobby.
            if (NetworkHandler.AllPlayersInLobby())
            {
                if (NetworkHandler.IsHost)
                {
                    // This machine was a client when the texts were set and is host now, so the
                    // host prompts are swapped in once.
                    if (!m_bIsHost)
                    {
                        m_curCodeText = "Current Level Code: " + levelCode;
                        m_startText = "     - Begin Game\n    - Ready";
                        m_bIsHost = true;

                    }
                    // Host layout: start icon at 215 and ready icon at 250, beside the two-line
                    // prompt at 200. A client's prompt has one line, so its ready icon sits at
                    // 220. The leading spaces in the prompts leave room for icons drawn at the
                    // same x.
                    m_startGameButton.Position = new Vector2(-400, 215 - height);
                    m_startGameButton.Draw(gameTime);
                    m_readyButton.Position = new Vector2(-400, 250 - height);
                }
                else
                {
                    m_readyButton.Position = new Vector2(-400, 220 - height);
                }
                m_readyButton.Draw(gameTime);
                 SceneRenderer.DrawString(fonts.grin, m_startText, new Vector2(-400, 200 - height), Color.Black);
            }

            

            // Only the host sees the change-code prompt, which matches HandleInput, where only the
            // host's Y press opens ChangeCodeOpts.
            if (NetworkHandler.IsHost)
            {
                m_changeCodeButton.Position = new Vector2(-150, 250 - height);
                m_changeCodeButton.Draw(gameTime);
                SceneRenderer.DrawString(fonts.grin, m_ChangeCodeText, new Vector2(-150, 230 - height), Color.Black);
            }

            SceneRenderer.DrawString(fonts.grin, m_curCodeText, new Vector2(-150, 200 - height), Color.Black);
            // Empty until the host presses Start with fewer than two players.
            SceneRenderer.DrawString(fonts.grin, m_errText, new Vector2(200, 200 - height), Color.Black);

            for (int ii = 0; ii < m_playerAvatars.Count; ++ii)
            {
                for (int jj = 0; jj < m_jointModifiers[ii].Count; ++jj)
                {
                    // Each phase grows by its rate times the frame's fraction of a second, so a
                    // rate of 4 adds 4 radians for each second of play.
                    m_jointModifiers[ii][jj] += gameTime.FractionOfSecond * m_jointSpeedMods[ii][jj];
                }//end for

                // Each joint swings by 0.15 radians times the sine of its phase, and two joints
                // add fixed offsets of +1 and -1 radians. The offset vector puts slot ii at x (20
                // - 13.3 * ii) * 0.4, i.e. 8, about 2.7, -2.6 and -8.0 for slots 0 to 3. It lowers
                // the avatar by 0.4 * (3 * height + 0.6), using the height from its description.
                if (m_playerAvatars[ii] != null && m_playerAvatars[ii].IsReady)
                {
                    m_playerAvatars[ii].SetRotations(Matrix.Identity, Matrix.Identity,  Matrix.Identity, Matrix.Identity,
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][6])),
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][7])),
                        Matrix.CreateRotationZ(1 + 0.15f * (float)Math.Sin(m_jointModifiers[ii][0])),
                        Matrix.CreateRotationZ(-1 + 0.15f * (float)Math.Sin(m_jointModifiers[ii][1])),
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][2])),
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][3])),
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][4])),
                        Matrix.CreateRotationZ(0.15f * (float)Math.Sin(m_jointModifiers[ii][5])),
                        Matrix.Identity, Matrix.Identity, Matrix.Identity, (Vector3.Zero - new Vector3(-(20 - ii*13.3f), (m_playerAvatars[ii].GetDescription().Height*3) + .6f, 0)) * .4f, 0, .4f,
                        Matrix.CreateRotationX(-.6f));
                    m_playerAvatars[ii].Draw(m_viewMatrix, m_projMatrix);
                }
            }

        }//end Draw

        public override void HandleInput(TimeTracker gameTime)
        {
            // A disconnected controller drops readiness; an activate press then toggles it.
            if (ControlManager.ControlConn(ControlManager.ActiveMenuIndex) == false)
                NetworkHandler.Ready = false;

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                NetworkHandler.Ready = !NetworkHandler.Ready;

            // Leaving disconnects from the session and returns to the menu. The return skips the
            // host checks for this frame.
            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                NetworkHandler.Disconnect();
                ScreenStorage.PopScreen();
                new MenuScreen(m_sim);
                return;
            }//end if

            //host can hit 
            if (NetworkHandler.IsHost)
            {
                // With at least two players all in the lobby, the host starts the match either by
                // pressing Start or automatically once everyone is ready.
                if (NetworkHandler.PlayerCount >= 2)
                {
                    if (NetworkHandler.AllPlayersInLobby())
                    {
                        if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
                        {
                            NetworkHandler.StartGame();
                        }
                        else if (NetworkHandler.AllReady())
                        {
                            NetworkHandler.StartGame();
                        }//end if
                    }//end if
                }//end if
                else if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))        
                {
                    // With fewer than two players, pressing Start only sets the message that Draw
                    // shows.
                    m_errText = "Cannot start without\nat least 2 players";
                }
                    
                // Changing the code clears the host's readiness and opens ChangeCodeOpts; the
                // chosen code comes back through OnRegainFocus.
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
                {
                    NetworkHandler.Ready = false;
                    new ChangeCodeOpts(m_pieceDrawer);
                }
            
            }
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            // A non-empty string is read as the new level code, e.g. "12" becomes 12, and is
            // published to the session with readiness cleared. An empty string keeps the current
            // code.
            if (applicatorInfo.Length > 0)
            {
                NetworkHandler.Ready = false;
                levelCode = int.Parse(applicatorInfo);
                m_curCodeText = "Current Level: " + levelCode;
                NetworkHandler.LevelCode = levelCode;
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // Keeps the session marked as loading while in the lobby and ticks it every frame.
            NetworkHandler.IsLoading = true;
            NetworkHandler.Update(gameTime, false);

            if (NetworkHandler.IsNetworked)
            {
                // The player lists are rebuilt when the count of non-null gamers differs from
                // PlayerCount, or when any listed gamer is no longer in AllGamers. For example,
                // one player swapped for another leaves the count unchanged and is caught by the
                // second check.
                bool unchanged = true;

                int connectedGamers = 0;
                for (int ii = 0; ii < m_allConnectedGamers.Count; ++ii)
                {
                    if (m_allConnectedGamers[ii] != null)
                        ++connectedGamers;
                }//end for

                if (connectedGamers != NetworkHandler.PlayerCount)
                {
                    unchanged = false;
                }//end if
                if (unchanged == true)
                {

                    for (int ii = 0; ii < m_allConnectedGamers.Count; ++ii)
                    {
                        if (m_allConnectedGamers != null && m_allConnectedGamers[ii] != null && !NetworkHandler.AllGamers.Contains(m_allConnectedGamers[ii]))
                        {
                            unchanged = false;

                            break;
                        }//end if
                    }//end for
                    }//end if
                    
                if (unchanged == false)
                    SetConnectedPlayers();

                // Clients adopt the host's code once it is published as 0 or more; the host sees
                // its own code come back here.
                if (NetworkHandler.LevelCode >= 0)
                {
                    int newLevelCode = NetworkHandler.LevelCode;
                    if (newLevelCode != levelCode)
                    {
                        levelCode = newLevelCode;
                        m_curCodeText = "Current Level: " + levelCode;
                    }
                }

                for (int ii = 0; ii < m_playerAvatars.Count; ++ii)
                {
                    if (m_playerAvatars[ii] != null)
                        m_playerAvatars[ii].Update();
                }

                m_pieceDrawer.Update(gameTime);

                m_iWaitTimer += gameTime.ElapsedMilli;
                // After more than 5000 ms, a session in the Playing state hands the level code and
                // avatars to a new GameScreen.
                if (m_iWaitTimer > 5000)
                {
                    if (NetworkHandler.GetState() == NetworkSessionState.Playing)
                    {
                        ScreenStorage.PopScreen();
                        new GameScreen(m_sim, levelCode, m_playerAvatars);
                    }
               
                    // Accepting an invite reinitialises the World. It then opens a fresh lobby if
                    // the joined session is still in its lobby state, or the join-in-progress
                    // screen otherwise, each with a new RandomPieceDrawer.
                    if (NetworkHandler.IsInvited() && NetworkHandler.JoinInvitedSession())
                    {
                        m_sim.Init();
                        ScreenStorage.PopScreen();
                        if (NetworkHandler.GetPureState() == NetworkSessionState.Lobby)
                            new LIVELobby(m_sim, new RandomPieceDrawer(m_sim.Game), -1);
                        else
                            new LIVEJoinInProgress(m_sim, new RandomPieceDrawer(m_sim.Game));
                    }
                }
            }
            else
            {
                // Without a network session the lobby closes back to the menu.
                ScreenStorage.PopScreen();
                new MenuScreen(m_sim);
            }//end if
        }//end Update()
    };//end LIVELobby class
}//end Screens namespace
