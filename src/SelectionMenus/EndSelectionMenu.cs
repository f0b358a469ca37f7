/*
 * Builds the end-of-level menu with six entries. The restart and exit entries pop the screen with
 * a result string, and the others open a save confirmation, the challenge screen or the purchase
 * screen, using the stored level code and score.
 */
namespace SelectionMenus
{
    using AvatarFreeFall;
    using GameplayComponents;
    using Microsoft.Xna.Framework;
    using Menu;
    using Renderer;
    using Screens;
    using Shapes;

    public class EndSelectionMenu : SelectionMenu
    {
        private World m_sim;
        private RandomPieceDrawer m_pieceDrawer;
        private int m_iLevelCode, m_iScore;

        public EndSelectionMenu(World sim, RandomPieceDrawer pieceDrawer, int levelCode, int score)
        {
            m_iLevelCode = levelCode;
            m_pieceDrawer = pieceDrawer;
            m_sim = sim;
            m_iScore = score;
            // Item order here is the on-screen order, and each item's callback runs when that item
            // is chosen.
            AddItem("New Level", RestartRandom);
            AddItem("Restart Level", RestartSame);
            AddItem("Challenge a Friend", Challenge);
            AddItem("Save Level Code", SaveCode);
            AddItem("Purchase", Purchase, true);
            AddItem("Return to Menu", ReturnMenu);
        }

        public void RestartRandom()
        {
            // These result strings are what PopScreen carries back, so any code that matches on
            // them must change with them.
            ScreenStorage.PopScreen("RestartRandom");
        }
        public void RestartSame()
        {
            ScreenStorage.PopScreen("RestartSame");
        }
        public void SaveCode()
        {
            new SavedCodeConfirmation(m_iLevelCode, m_pieceDrawer);
        }
        public void Purchase()
        {
            m_sim.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex); 
        }
        public void Challenge()
        {
            new ChallengeFriendsScreen(m_pieceDrawer, m_iLevelCode, m_iScore, true, m_sim.Game);
        }
        public void ReturnMenu()
        {
            ScreenStorage.PopScreen("Exit");
        }
    } // EndSelectionMenu

} // SelectionMenus
