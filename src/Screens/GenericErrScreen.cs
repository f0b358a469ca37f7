/*
 * Shows an error message on a background panel over the animated falling pieces, with a prompt to
 * continue. The screen closes when the given controller presses activate or start, and it hands
 * "ErrorOccured" to ScreenStorage.PopScreen.
 */
using Renderer;
using Microsoft.Xna.Framework;
using AvatarFreeFall;

namespace Screens
{
    public class GenericErrScreen : Screen
    {
        RandomPieceDrawer m_pieceDrawer;
        SpriteInstance m_bg;
        string m_text;
        int m_iControllerIndex;
        public GenericErrScreen(int controllerIndex, string message, Game1 game)
            : base(false, false, false)
        {
            m_pieceDrawer = new RandomPieceDrawer(game);

            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;
            m_iControllerIndex = controllerIndex;
            // The continue prompt is appended two lines below the caller's message, so both are
            // drawn as one string.
            m_text = message + "\n\nPress A to Continue";
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_pieceDrawer.Draw(gameTime);
            m_bg.Draw(gameTime);
            // Text starts 200 units in from the panel's left edge, is shifted 150 on Y from the
            // panel's centre, and uses a depth 10 past the panel's.
            SceneRenderer.DrawString(fonts.bebasNeueRegular, m_text, m_bg.Position - new Vector2(m_bg.SurfaceScale.X / 2 - 200, 150), 
                Color.Black, m_bg.Depth + 10);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(m_iControllerIndex) || ControlManager.PressedStart(m_iControllerIndex))
            {
                ScreenStorage.PopScreen("ErrorOccured");
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_pieceDrawer.Update(gameTime);
        }
    }
}
