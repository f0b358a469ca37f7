/*
 * Builds the in-game pause menu on top of SelectionMenu, turns each choice into a call on the
 * running game screen, and captures profiling output once to draw above the list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Renderer;
using AvatarFreeFall;


namespace SelectionMenus
{
    public class PauseSelectionMenu : Menu.SelectionMenu
    {

        /// <summary>
        /// The game screen we are controlling
        /// </summary>
        private Screens.GameScreen m_screen;

        /// <summary>
        /// The simulator
        /// </summary>
        private World m_sim;

        private String profileText;

        public PauseSelectionMenu(Screens.GameScreen screen,World sim,bool isNetworked)
        {
            AddItem("Return to Game", new ActionTaken(Resume));



            // Networked games offer only resume and exit; Purchase is marked so it appears only in
            // trial mode and is removed after purchase.
            if (!isNetworked)
            {
                AddItem("Restart Track", new ActionTaken(Restart));
                AddItem("Start New Track", new ActionTaken(StartNew));

                AddItem("Purchase", new ActionTaken(Purchase),true);


            }


            AddItem("Exit to Menu", new ActionTaken(Exit));


            // Set after the items are added, which works because the callbacks read these fields
            // only when invoked.
            m_screen = screen;
            m_sim = sim;

            // Profiling is switched off and its report captured once, so the drawn text stays
            // fixed while the menu is open.
            Profilehelper.Enabled=false;

            Profilehelper.GenerateOutput();

            profileText = Profilehelper.GetOutput();

        }

        public override void Draw(TimeTracker gameTime)
        {
            base.Draw(gameTime);

            SceneRenderer.DrawString(fonts.Banger,profileText,new Vector2(0,-200),Color.Black,100);

        }


        public void Resume()
        {

            m_screen.ResumeGame();
        }

        public void Restart()
        {

            // Restart, new track and exit reach the game screen as the strings "RestartSame",
            // "RestartRandom" and "Exit" through its OnRegainFocus.
            m_screen.OnRegainFocus("RestartSame");

        }

        public void StartNew()
        {
            m_screen.OnRegainFocus("RestartRandom");


        }

        public void Exit()
        {

            m_screen.OnRegainFocus("Exit");


        }

        public void Purchase()
        {
            m_sim.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }


    }
}
