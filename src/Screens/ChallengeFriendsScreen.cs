/*
 * Offers to send a challenge message from the player on the active menu controller, either to one
 * friend or to that player's whole friend list. The constructor builds the message text and a
 * three-item menu, and both send items pop this screen before opening the system compose-message
 * UI. SendMessageToFriend and CanSendMessageToFriend both look up the signed-in gamer for that
 * controller and reject three cases: no gamer, a gamer not signed in to Live, or a gamer whose
 * communication privilege is blocked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Menu;
using AvatarFreeFall;

namespace Screens
{
    public class ChallengeFriendsScreen : Screen
    {
        RandomPieceDrawer m_pieceDrawer;
        SelectionMenu m_menu;
        string m_msg;
        Game1 m_game;
        public ChallengeFriendsScreen(RandomPieceDrawer pieceDrawer, int levelNum, int score,bool justGotScore, Game1 game) : base(false, false, false)
        {
            m_pieceDrawer = pieceDrawer;
            m_game = game;
            m_menu = new SelectionMenu();
            m_menu.AddItem("Challenge a Friend", SendOne);
            m_menu.AddItem("Challenge ALL Friends", SendAll);
            m_menu.AddItem("Cancel", Cancel);

            m_msg = "I got a score of " + score + " on level code " + levelNum + " in " + game.GameName + " on XBox Live Indie Games. Think you can top that?";
        }
        public override void Draw(TimeTracker gameTime)
        {
            m_pieceDrawer.Draw(gameTime);
            m_menu.Draw(gameTime);
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            m_menu.HandleInput(gameTime);
        }
        public override void Update(TimeTracker gameTime)
        {
            m_pieceDrawer.Update(gameTime);
            m_menu.Update(gameTime);
        }
        public void Cancel()
        {
            ScreenStorage.PopScreen("");
        }
        public void SendAll()
        { 
            ScreenStorage.PopScreen("");
            SendMessageToFriend(m_msg, true);
        }
        public void SendOne()
        {
            ScreenStorage.PopScreen("");
            SendMessageToFriend(m_msg,false);
        }
        public void SendMessageToFriend(string text,bool toAll)
        {
            // The loop keeps the last signed-in gamer whose PlayerIndex matches, and gamer stays
            // null if none does.
            PlayerIndex pIndex=ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer gamer=null;
            foreach(SignedInGamer g in SignedInGamer.SignedInGamers)
            {
                if(g.PlayerIndex==pIndex)
                    gamer=g;
            }

            // An account that fails any check gets an error screen instead of the compose UI.
            if (gamer == null || !gamer.IsSignedInToLive || gamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "The controller you are\ntrying to use is not using\nan account that can message\nother users.\nPlease use an XBox Live account\ncapable of messaging.", m_game);
            else
            {
                // Sending to all passes the gamer's friends as recipients, while a single
                // challenge passes no recipients.
                if (toAll)
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowComposeMessage(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), text, gamer.GetFriends());
                else
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowComposeMessage(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), text, null);
            }
        }
        /// <summary>
        /// Runs the same account checks as SendMessageToFriend but only reports the result, without
        /// showing any screen.
        /// </summary>
        public static bool CanSendMessageToFriend()
        {
            PlayerIndex pIndex = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer gamer = null;
            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
            {
                if (g.PlayerIndex == pIndex)
                    gamer = g;
            }

            if (gamer == null || !gamer.IsSignedInToLive || gamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
                return false;
            return true;
        }
    }
}
