using System.Collections.Generic;

using Renderer;
using Microsoft.Xna.Framework;

namespace Menu
{
    /// <summary>
    /// Handles drawing menus and basic updating of the menus
    /// </summary>
    public class MenuContainer
    {
        List<MenuItem> m_menuItems;
        SpriteInstance m_spr;
       
        /// <summary>
        /// Constructor to create the menu items
        /// </summary>
        public MenuContainer()
        {
            // The backing sprite is created once here and later scaled and tinted by
            // SetRenderScale.
            m_spr = TextureContainer.GetSprite("images/whitesquare", new Vector2(-300f, -300f), 100f);
            m_menuItems = new List<MenuItem>();
        }

        /// <summary>
        /// Adds an item to the menu container
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(MenuItem item)
        {
            m_menuItems.Add(item);
        }

        /// <summary>
        /// Sets the size of the back sprite based on the items added.
        /// </summary>
        public void SetRenderScale()
        {
            // Collects the widest item width and the total height: items of 120x30 and 80x40 give
            // 120x70. The sprite is scaled to that and tinted red.
            Vector2 vec = new Vector2();
            vec.X = 0;
            vec.Y = 0;
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (vec.X < m_menuItems[i].Size.X)
                    vec.X = m_menuItems[i].Size.X;
                vec.Y += m_menuItems[i].Size.Y;
            }

            m_spr.SurfaceScale = vec;

            m_spr.Color = Microsoft.Xna.Framework.Color.Red;
        }

        public void HandleInput(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].HandleInput(gameTime);
            }
        }
        public void Draw(TimeTracker gameTime)
        {
            // The background sprite draws first so the items appear over it.
            m_spr.Draw(gameTime);
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw();
            }
        }
    }
}
