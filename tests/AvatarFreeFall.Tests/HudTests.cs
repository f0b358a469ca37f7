using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// The statistics Game1 draws over every screen.
    /// </summary>
    public class HudTests
    {
        /// <summary>
        /// Draws a frame and reads it back before it is presented: the white pixels where the
        /// five lines of statistics go, from (50, 450), 17 pixels apart.
        /// </summary>
        private static int WhitePixelsUnderTheStatistics()
        {
            typeof(Game1).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameDriver.Game, new object[] { new GameTime() });
            Color[] pixels = new Color[250 * 85];
            GameDriver.Game.GraphicsDevice.GetBackBufferData(new Rectangle(50, 450, 250, 85), pixels, 0, pixels.Length);
            return pixels.Count(p => p == Color.White);
        }

        [Fact]
        public void EveryFrameShowsTheFrameRateAndPhysicsStatistics()
        {
            ToMainMenu();
            Stopwatch clock = Stopwatch.StartNew();
            for (int i = 0; i < 10 || clock.ElapsedMilliseconds < 600; i++)
                Frame(true);
            Assert.True(Private<double>(GameDriver.Game, "FPStoDisplay") > 0);

            int shown = WhitePixelsUnderTheStatistics();
            FieldInfo displayUI = typeof(Game1).GetField("displayUI", BindingFlags.NonPublic | BindingFlags.Instance);
            displayUI.SetValue(GameDriver.Game, false);
            int hidden = WhitePixelsUnderTheStatistics();
            displayUI.SetValue(GameDriver.Game, true);

            Assert.True(shown > hidden + 100, shown + " white pixels with the statistics, " + hidden + " without");
        }
    }
}
