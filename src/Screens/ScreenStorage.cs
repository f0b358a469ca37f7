using System.Collections.Generic;
using AvatarFreeFall;
using Renderer;

namespace Screens
{
    /// <summary>
    /// The stack of screens. Screens push themselves when they are built and pop themselves, or
    /// the ones below, from inside their own HandleInput, Update and OnRegainFocus calls.
    /// </summary>
    public static class ScreenStorage
    {
        private static List<Screen> m_screens = new List<Screen>();

        public static void Initialize(Game1 game)
        {
            m_screens.Clear();
        }

        public static void PushScreen(Screen screen)
        {
            m_screens.Add(screen);
        }

        /// <summary>
        /// The screen on top, or null when there is none.
        /// </summary>
        public static Screen PeekScreen()
        {
            if (m_screens.Count == 0)
                return null;
            return m_screens[m_screens.Count - 1];
        }

        public static void PopScreen()
        {
            PopScreen("");
        }

        /// <summary>
        /// Removes the top screen and hands info to the screen that is then on top, which may pop
        /// again from its OnRegainFocus.
        /// </summary>
        public static void PopScreen(string info)
        {
            if (m_screens.Count == 0)
                return;
            m_screens.RemoveAt(m_screens.Count - 1);
            Screen top = PeekScreen();
            if (top != null)
                top.OnRegainFocus(info);
        }

        public static void HandleInput(TimeTracker gameTime)
        {
            Screen top = PeekScreen();
            if (top != null)
                top.HandleInput(gameTime);
        }

        public static void Update(TimeTracker gameTime)
        {
            Screen top = PeekScreen();
            if (top != null)
                top.Update(gameTime);
        }

        /// <summary>
        /// Opens the renderer's frame and draws the top screen into it.
        /// </summary>
        public static void Draw(TimeTracker gameTime)
        {
            SceneRenderer.SetRendering();
            Screen top = PeekScreen();
            if (top != null)
                top.Draw(gameTime);
        }
    }
}
