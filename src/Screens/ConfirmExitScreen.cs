/*
 * Shows an exit confirmation with a two-item menu: "No!" pops the screen stack and "Yes!" calls
 * the game's exit handler. When SaveManager.ShowVoteAd is true at construction, three lines asking
 * for a rating are drawn above the question, and both the question and the menu move lower to make
 * room. Update and HandleInput forward to the menu, and Draw draws the text, then the menu, then
 * the shared random-piece drawer.
 */
using System;
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class ConfirmExitScreen : Screen
    {
        #region Private Member Variables

        private Menu.SelectionMenu m_selMenu;
        private RandomPieceDrawer m_pieceDrawer;
        private List<string> text;
        private bool drawText = false;

        #endregion

        #region Constructor

        public ConfirmExitScreen( RandomPieceDrawer pieceDrawer ) : base( false, false, false )
        {
            m_pieceDrawer = pieceDrawer;
            m_selMenu = new Menu.SelectionMenu();
            m_selMenu.AddItem( "No!", GoBack );
            m_selMenu.AddItem( "Yes!", AvatarFreeFall.Game1.ExitGame );

            // The menu always moves down by 100 and moves another 100 when the rating text is
            // shown, for a total of (0,200).
            m_selMenu.Offset += new Vector2(0, 100);
            // Read once here, so a later change to the flag does not affect a screen that is
            // already open.
            drawText = AvatarFreeFall.SaveManager.ShowVoteAd;

            if(drawText)
            {
                m_selMenu.Offset += new Vector2( 0, 100 );
                text = new List<String>();
                text.Add("If you've enjoyed Avatar Without a Chute,");
                text.Add("please remember to take the time");
                text.Add("to rate it in the XBox Marketplace");
            }
        }

        #endregion

        #region Implement

        public override void Draw( TimeTracker gameTime )
        {
            if(drawText)
            {
                for( int k = 0; k < text.Count; k++)
                {
                // Each line sits 30 units below the last, at -150, -120 and -90.
                SceneRenderer.DrawStringCentered( fonts.Menu, text[k], new Vector2( 0, -150 + k * 30 ), Color.Black, 100.0f );
                }

                // With the rating text, the question moves down from -100 to 50 so it clears the
                // three lines above it.
                SceneRenderer.DrawStringCentered( fonts.Menu, "Are you sure you want to exit?", new Vector2( 0, 50 ), Color.Black, 100.0f );
            }
            else
            {
                SceneRenderer.DrawStringCentered( fonts.Menu, "Are you sure you want to exit?", new Vector2( 0, -100 ), Color.Black, 100.0f );
            }

            m_selMenu.Draw( gameTime );
            m_pieceDrawer.Draw( gameTime );
        }
        public override void HandleInput( TimeTracker gameTime )
        {
            m_selMenu.HandleInput( gameTime );
        }
        public override void Update( TimeTracker gameTime )
        {
            m_selMenu.Update( gameTime );
            m_pieceDrawer.Update( gameTime );
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Registered as the "No!" action in the constructor.
        /// </summary>
        public void GoBack()
        {
            ScreenStorage.PopScreen( "" );
        }

        #endregion
    }
}
