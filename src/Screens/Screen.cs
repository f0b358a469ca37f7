namespace Screens
{
    /// <summary>
    /// A full-screen state of the game. Only the screen on top of ScreenStorage gets input, updates
    /// and draws, and each screen draws its own background.
    /// </summary>
    public abstract class Screen
    {
        /// <summary>
        /// Pushes the new screen onto ScreenStorage. Every screen passes false for the three flags,
        /// which no screen reads.
        /// </summary>
        public Screen(bool drawBelow, bool updateBelow, bool inputBelow)
        {
            ScreenStorage.PushScreen(this);
        }

        public abstract void HandleInput(TimeTracker gameTime);
        public abstract void Update(TimeTracker gameTime);
        public abstract void Draw(TimeTracker gameTime);

        /// <summary>
        /// Called when the screen above this one is popped; applicatorInfo is what that screen
        /// handed back.
        /// </summary>
        public virtual void OnRegainFocus(string applicatorInfo)
        {
        }
    }
}
