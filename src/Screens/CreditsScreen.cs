/*
 * Shows a static credits page over a background sprite and a piece animation, and closes on a back
 * press. The constructor builds the background and the list of text lines once. Draw paints the
 * background, then the pieces, then the text on top. Update only advances the piece animation.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;


using Renderer;

namespace Screens
{
    public class CreditsScreen : Screen
    {
        /// <summary>
        /// Supplied by the caller; this screen both updates and draws it, so the piece animation
        /// keeps moving behind the credits.
        /// </summary>
        private RandomPieceDrawer m_pieceDrawer;

        private SpriteInstance m_bg;

        private List<string> m_text;

        public CreditsScreen(RandomPieceDrawer pieceDrawer)
            : base(false, false, false)
        {
            m_pieceDrawer = pieceDrawer;

            m_bg = TextureContainer.GetSprite("images/menuBg",
                SceneRenderer.GetCameraPosition());

            // Sized to 90% of the screen on each axis, e.g. 1152 by 648 on a 1280 by 720 screen.
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;
            m_text = new List<string>();

            // Nineteen lines in display order; the empty strings act as spacers, since Draw gives
            // every entry its own row.
            m_text.Add("Design and Development");
            m_text.Add("Daniel Bravono");
            m_text.Add("http://www.belronex.com");
            m_text.Add("");
            m_text.Add("Gameplay Music");
            m_text.Add("Imphenzia Soundtrack");
            m_text.Add("http://soundtrack.imphenzia.com");
            m_text.Add("");
            m_text.Add("Menu Music");
            m_text.Add("Sam Carter @ audionautix");
            m_text.Add("http://audionautix.com");
            m_text.Add("Licensed under Creative Commons \"Attribution 3.0\"");
            m_text.Add("creativecommons.org/licenses/by/3.0/us");
            m_text.Add("");
            m_text.Add("Freesound.org SFX Samples");
            m_text.Add("Licensed under Creative Commons \"Sampling Plus 1.0\"");
            m_text.Add("creativecommons.org/licenses/sampling+/1.0/");
            m_text.Add("from samplemaker (userid: 6281)");
            m_text.Add("curtain_call-16 (id: 18666)");
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            // Text is drawn after the pieces so it stays on top. Each entry sits 22.5 units below
            // the one before at 75% scale, starting at a y offset of -200 from the camera: row 0
            // at -200, row 18 at -200 + 18 * 22.5 = 205.
            m_pieceDrawer.Draw(gameTime);
            //Draw opening text

            for (int ii = 0; ii < m_text.Count; ++ii)
                SceneRenderer.DrawStringCentered(fonts.Arial, m_text[ii], SceneRenderer.GetCameraPosition() + new Vector2(0, -200 + 22.5f * ii), Color.Black, new Vector2(.75f, .75f));
        }//end Draw()

        public override void HandleInput(TimeTracker gameTime)
        {
            // Either the B button or the back button on the active menu controller closes the
            // screen; no other input is handled.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen();
            }//end if
        }//end HandleInput()

        public override void Update(TimeTracker gameTime)
        {
            m_pieceDrawer.Update(gameTime);
        }//end Update()
    };//end CreditsScreen class
}//end Screens namespace
