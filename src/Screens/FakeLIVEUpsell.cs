/*
 * Blocks online play in trial mode with a two-item menu offering a purchase or a return to the
 * main menu. Draw shows the background, the menu, the piece animation and a three-line message.
 * Input goes only to the menu, whose items call Purchase or Back. Update also watches the trial
 * flag and leaves for the menu screen as soon as the game is no longer a trial.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using GameplayComponents;

using Renderer;

using AvatarFreeFall;


namespace Screens
{
    public class FakeLIVEUpsell : Screen
    {
        private List<string> m_text;

        private Menu.SelectionMenu m_menuItems;

        private World m_sim;

        private RandomPieceDrawer m_pieceDrawer;

        private SpriteInstance m_bg;

        public FakeLIVEUpsell(World world, RandomPieceDrawer pieceDrawer)
            : base(false, false, false)
        {
            m_sim = world;
            m_pieceDrawer = pieceDrawer;

            m_menuItems = new Menu.SelectionMenu();
            m_menuItems.AddItem("Purchase", Purchase, false);
            m_menuItems.AddItem("Go Back", Back, false);

            // Shifts the menu by 100 on y so it clears the message rows drawn at y offsets -200,
            // -160 and -120.
            m_menuItems.Offset += new Vector2(0, 100);

            m_text = new List<string>();
            m_text.Add("You must purchase the full game");
            m_text.Add("to play online. Would you like to");
            m_text.Add("purchase now?");

            m_bg = TextureContainer.GetSprite("images/menuBg",
                SceneRenderer.GetCameraPosition());

            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() *.9f;
            m_bg.FlatColor = true;
        }

        public void Purchase()
        {
            // Opens the platform purchase flow for the controller currently driving the menu. The
            // screen stays open, and Update reacts once the trial flag clears.
            m_sim.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        public void Back()
        {
            ScreenStorage.PopScreen();
            // Pops this screen first, then constructs a MenuScreen from the same World.
            new MenuScreen(m_sim);
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_menuItems.Draw(gameTime);

            m_pieceDrawer.Draw(gameTime);

            for (int ii = 0; ii < m_text.Count; ++ii)
                SceneRenderer.DrawStringCentered(fonts.Arial, m_text[ii], SceneRenderer.GetCameraPosition() + new Vector2(0, -200 + ii * 40), Color.Black);
        }//end Draw()

        public override void HandleInput(TimeTracker gameTime)
        {
            m_menuItems.HandleInput(gameTime);
        }//end HandleInput()

        public override void Update(TimeTracker gameTime)
        {
            m_menuItems.Update(gameTime);
            m_pieceDrawer.Update(gameTime);

            // Checked every frame. Once the trial flag is false, this screen pops itself and
            // constructs a MenuScreen, the same exit Back takes.
            if (Game1.IsTrial == false)
            {
                ScreenStorage.PopScreen();
                new MenuScreen(m_sim);
            }
        }//end Update()
    };//end FakeLIVEUpsell class
}//end Screens namespace
