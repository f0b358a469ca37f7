/*
 * Builds the main menu from six labelled entries, each bound through an ActionTaken delegate to
 * one of the handlers below. The game-starting handlers pop the current screen before constructing
 * the next one. The scores, credits and exit handlers construct their screen without popping, so
 * the menu stays beneath it. The World and RandomPieceDrawer from the constructor are kept only to
 * hand on to the screens the handlers create.
 */
using Microsoft.Xna.Framework;
using Screens;
using Microsoft.Xna.Framework.Input;
using AvatarFreeFall;

namespace SelectionMenus
{
    /// <summary>
    /// Primary MainMenu, exposes functionality ot join a match, start a local game, open settings, etc...
    /// </summary>
    public class MainSelectionMenu: Menu.SelectionMenu
    {
        private World m_sim;
        private RandomPieceDrawer m_pieceDrawer;

        public MainSelectionMenu(World sim, RandomPieceDrawer pieceDrawer)
            : base()
        {
            m_pieceDrawer = pieceDrawer;
            m_sim = sim;
            AddItem("Start Local Game", new ActionTaken(this.StartLocalGame));
            AddItem("Start/Join LIVE Game", new ActionTaken(this.OpenLiveGame));
            AddItem("Purchase", new ActionTaken(this.PurchaseGame), true);
            AddItem("Check Scores", new ActionTaken(this.OpenScores));
            AddItem("Credits", new ActionTaken(this.OpenCredits));
            AddItem("Exit Game", new ActionTaken(this.ExitGame));
        }

        public void StartLocalGame()
        {
            ScreenStorage.PopScreen();
            new LocalGameScreen(m_sim, m_pieceDrawer, -1);
        }

        /// <summary>
        /// Trial builds always get the upsell screen, even where online play would be allowed. Only
        /// when CanPlayOnline refuses does the error screen open, and then the menu is not popped.
        /// </summary>
        public void OpenLiveGame()
        {
            if (Game1.IsTrial)
            {
                ScreenStorage.PopScreen();
                new FakeLIVEUpsell(m_sim, m_pieceDrawer);
            }
            else if (m_sim.Game.CanPlayOnline())
            {
                ScreenStorage.PopScreen();
                new LIVEGameScreen(m_sim, m_pieceDrawer);
            }
            else
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "You require an XBox Live Gold account\nto play online.", m_sim.Game);
        }

        public void PurchaseGame()
        {
            m_sim.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        public void OpenScores()
        {
            new ScoreScreen(m_sim, m_pieceDrawer);
        }

        public void OpenCredits()
        {
            new CreditsScreen(m_pieceDrawer);
        }

        public void ExitGame()
        {
            new ConfirmExitScreen(m_pieceDrawer);
        }
    }
}
