using Renderer;
using Microsoft.Xna.Framework;

namespace Menu
{
    /// <summary>
    /// Contains virtual method implementation for each item.
    /// </summary>
    public abstract class MenuItem
    {
        /// <summary>
        /// Size of the button.to add 
        /// </summary>
        protected Vector2 m_size;

        /// <summary>
        /// Screen that adds to the menu item.
        /// </summary>
        protected Screens.GameScreen m_screen;

        /// <summary>
        /// Handles Input for the item.
        /// </summary>
        /// <param name="gameTime"></param>
        public abstract void HandleInput(TimeTracker gameTime);

        /// <summary>
        /// Constructor to save a refernce to the screen.
        /// </summary>
        /// <param name="screen"></param>
        public MenuItem(Screens.GameScreen screen)
        {
            // The screen this item belongs to, kept for subclasses.
            m_screen = screen;
        }

        /// <summary>
        /// Subclasses set m_size. MenuContainer takes the widest width and adds up the heights.
        /// </summary>
        public Vector2 Size
        {
            get { return m_size; }
        }

        /// <summary>
        /// draw the menu item
        /// </summary>
        public virtual void Draw()
        {
        }
    }
}
