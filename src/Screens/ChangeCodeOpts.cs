/*
 * A menu screen that offers to pick a code from saved favorites or to enter one by hand. It is
 * drawn over a flat background together with the shared random piece drawer. Each choice
 * constructs the next screen without storing it. When focus comes back, this screen pops itself
 * and forwards the returned info, so the result reaches the screen beneath.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using AvatarFreeFall;
using Shapes;
using GameplayComponents;
using Renderer;
using Avatar;
using System.Linq;
using Menu;
using Menu.Tools;


namespace Screens
{
    public class ChangeCodeOpts : Screen
    {
        SpriteInstance m_bg;
        RandomPieceDrawer m_pieceDrawer;
        SelectionMenu m_menu;

        public ChangeCodeOpts(RandomPieceDrawer pieceDrawer) : base(false, false, false) {
            m_pieceDrawer = pieceDrawer;
            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            
            m_bg.FlatColor = true;

            m_menu = new SelectionMenu();

            // The favorites entry exists only when at least one favorite is saved, so the
            // remaining items shift up one index otherwise.
            if (SaveManager.GetFavorites().Count > 0)
            {
                m_menu.AddItem("Select from Favorites", LoadFavs);
            }
            m_menu.AddItem("Manually Enter Code", ManualEntry);
            m_menu.AddItem("Cancel", Cancel);

        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            ScreenStorage.PopScreen(applicatorInfo);
        }
        /**
         * Menu Directions
         **/

        public void LoadFavs() {
            new FavoriteCodesScreen(m_pieceDrawer);
        }

        public void Cancel()
        {
            ScreenStorage.PopScreen("");
        }
        public void ManualEntry() {
            new ManualCodeEntry(m_pieceDrawer);
        }
        
        public override void Draw(TimeTracker gameTime){
            m_menu.Draw(gameTime);
            m_bg.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);
            
        }

        public override void HandleInput(TimeTracker gameTime){

            
            m_menu.HandleInput(gameTime);
            // Moves the list with the selection: index 2 sets a Y offset of -120.
            m_menu.Offset = new Vector2(0, -m_menu.CurIndex * 60);

        }
        
        public override void Update(TimeTracker gameTime)
        {

            // The false argument is passed on every update while this screen is active.
            NetworkHandler.Update(gameTime, false);
            m_menu.Update(gameTime);
            m_pieceDrawer.Update(gameTime);
        }        
    }
}
