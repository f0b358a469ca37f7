/*
 * Lists the saved favourite level codes as a menu over a background. Choosing an entry pops the
 * screen with that code as a string, and HandleInput shifts the menu up 60 units per selected
 * index.
 */
using System.Collections.Generic;
using AvatarFreeFall;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Menu;
using Renderer;
using Renderer3D;
using Shapes;

namespace Screens
{
    public class FavoriteCodesScreen : Screen
    {

        private SpriteInstance m_bg;
        private RandomPieceDrawer m_pieceDrawer;
        private SelectionMenu m_menu;
        List<int> m_favs;

        public FavoriteCodesScreen(RandomPieceDrawer pieceDrawer) : base(false, false, false)
        {
            m_pieceDrawer = pieceDrawer;
            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * 0.9f;
            m_bg.FlatColor = true;

            m_menu = new SelectionMenu();
            // Favorites are read once, at construction.
            m_favs = SaveManager.GetFavorites();
            for (int i = 0; i < m_favs.Count; ++i)
            {
                // Items are added in list order, so the menu's CurIndex also indexes m_favs in
                // LoadCode.
                m_menu.AddItem(m_favs[i].ToString(), LoadCode);
            }
        }

        public void LoadCode()
        {
            ScreenStorage.PopScreen(m_favs[m_menu.CurIndex] + "");
        }
        
        public override void Draw(TimeTracker gameTime)
        {
            m_menu.Draw(gameTime);
            m_bg.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            m_menu.HandleInput(gameTime);
            // Selecting index 3 offsets the menu to (0, -180).
            m_menu.Offset = new Vector2(0, -m_menu.CurIndex*60);
        }

        public override void Update(TimeTracker gameTime)
        {
            // Network traffic is still processed while this screen is up.
            NetworkHandler.Update(gameTime, false);
            m_menu.Update(gameTime);
            m_pieceDrawer.Update(gameTime);
        }
       }
}
