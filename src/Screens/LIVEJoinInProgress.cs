/*
 * Holds a joining player on a waiting message while a game is in progress. It keeps the connected
 * players' avatars and the falling-piece backdrop updating and pumps the network. After four
 * seconds, once the host has published a level code, it builds a GameScreen for that code with the
 * collected avatars.
 */
namespace Screens
{
    using System.Collections.Generic;
    using Avatar;
    using AvatarFreeFall;
    using GameplayComponents;
    using Microsoft.Xna.Framework;
    using Renderer;

    public class LIVEJoinInProgress : Screen
    {
        private World m_sim;
        private RandomPieceDrawer m_pieceDrawer;
        private List<AvatarHandler> m_playerAvatars;
        private int timer = 0;

        private string m_waitingText = "Waiting for host to pass active level";

        public LIVEJoinInProgress(World sim, RandomPieceDrawer pieceDrawer) : base(false,false,false)
        {
            m_pieceDrawer = pieceDrawer;
            m_sim = sim;
            SetConnectedPlayers();
        }
        /// <summary>
        /// Takes a snapshot of each connected player's avatar handler in PlayerData order, so list
        /// indexes match NetworkHandler.MyIndex. Calling it again refreshes the snapshot after
        /// players change.
        /// </summary>
        public void SetConnectedPlayers()
        {
            m_playerAvatars = new List<AvatarHandler>();
            for (int i = 0; i < NetworkHandler.PlayerData.Count; ++i)
            {
                m_playerAvatars.Add(NetworkHandler.PlayerData[i].avatarHandler);
            }
        }
        public override void Draw(TimeTracker gameTime)
        {
            m_pieceDrawer.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_waitingText, SceneRenderer.GetCameraPosition(), Color.Black, 100.0f);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            
        }

        public override void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_playerAvatars.Count; ++i)
            {
                // Null slots are skipped, including this player's own slot once the timer has
                // cleared it.
                if (m_playerAvatars[i] != null)
                {
                    m_playerAvatars[i].Update();
                }
            }
            m_pieceDrawer.Update(gameTime);
 
            NetworkHandler.Update(false);
            timer += gameTime.ElapsedMilli;
            if (timer > 4000)
            {
                // Emptying this player's slot leaves only the other players' avatars in the list
                // passed on.
                m_playerAvatars[NetworkHandler.MyIndex] = null;
                if (NetworkHandler.LevelCode >= 0)
                {
                    new GameScreen(m_sim, NetworkHandler.LevelCode, m_playerAvatars);
                }
            }
        }
    }// LIVEJoinInProgress

} // Screens
