/*
 * Drives the local game setup screen and the screens it opens for choosing a level code, then
 * checks the code the setup screen holds. Manual entry and the favourites list both hand their
 * code back to the same setup instance, which the tests confirm with Assert.Same. The save data is
 * shared, so favourites left by earlier tests can shift the menus.
 */
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// The local game setup screen and changing the level code.
    /// </summary>
    public class SetupTests
    {
        private static LocalGameScreen OpenSetup()
        {
            ToMainMenu();
            Choose(0);
            return Top<LocalGameScreen>();
        }

        /// <summary>
        /// From the setup screen, Y opens the change-code options; manual entry is listed after
        /// the favourites when there are any.
        /// </summary>
        private static void OpenManualEntry()
        {
            Press(Keys.Y);
            Top<ChangeCodeOpts>();
            Choose(SaveManager.GetFavorites().Count > 0 ? 1 : 0);
            Top<ManualCodeEntry>();
        }

        [Fact]
        public void SetupShowsTheAvatarStartsTheLevelAndGoesBack()
        {
            LocalGameScreen setup = OpenSetup();
            Frame(true);
            // After one drawn frame, the first player's avatar must be loaded.
            Assert.True(Private<System.Collections.Generic.List<Avatar.AvatarHandler>>(setup, "m_playerAvatars")[0].IsReady);
            int code = Private<int>(setup, "levelCode");

            Press(Keys.Enter);

            Assert.Equal(code, Private<int>(Top<GameScreen>(), "m_iLevelID"));

            setup = OpenSetup();
            // Escape backs out of setup to the main menu.
            Press(Keys.Escape);
            Top<MenuScreen>();
        }

        [Fact]
        public void ATypedCodeComesBackToTheSetupScreen()
        {
            LocalGameScreen setup = OpenSetup();
            OpenManualEntry();

            // 1, 2 (right), 5 (down), then the 0 key below the pad: "1250".
            Press(Keys.A);
            Press(Keys.Right);
            Press(Keys.A);
            Press(Keys.Down);
            Press(Keys.A);
            for (int i = 0; i < 2; i++)
                Press(Keys.Down);
            Press(Keys.A);
            ManualCodeEntry entry = Top<ManualCodeEntry>();
            Assert.Equal("1250", Private<string>(entry, "m_curCode"));

            // Moving below the keypad and pressing A accepts the code and returns to the setup
            // screen.
            Press(Keys.Down);
            Press(Keys.A);

            Assert.Same(setup, Top<LocalGameScreen>());
            Assert.Equal(1250, Private<int>(setup, "levelCode"));
        }

        [Fact]
        public void ManualEntryTakesAtMostFiveDigitsAndNoLeadingZero()
        {
            LocalGameScreen setup = OpenSetup();
            int code = Private<int>(setup, "levelCode");
            OpenManualEntry();
            ManualCodeEntry entry = Top<ManualCodeEntry>();

            // The 0 key first does nothing.
            for (int i = 0; i < 3; i++)
                Press(Keys.Down);
            Press(Keys.A);
            Assert.Equal("0", Private<string>(entry, "m_curCode"));

            Press(Keys.Up);
            for (int i = 0; i < 6; i++)
                Press(Keys.A);
            // The sixth press is ignored because a code holds at most five digits.
            Assert.Equal("99999", Private<string>(entry, "m_curCode"));

            // Cancel keeps the old code.
            for (int i = 0; i < 3; i++)
                Press(Keys.Down);
            Press(Keys.A);
            Assert.Same(setup, Top<LocalGameScreen>());
            Assert.Equal(code, Private<int>(setup, "levelCode"));
        }

        [Fact]
        public void AFavouriteCodeComesBackToTheSetupScreen()
        {
            LocalGameScreen setup = OpenSetup();
            SaveManager.AddFavorite(777);
            Press(Keys.Y);
            // A favourite now exists, so the first option opens the favourites list.
            Choose(0);
            Top<FavoriteCodesScreen>();

            // Earlier tests may have added favourites too, so the item is found by 777's index in
            // SaveManager's list.
            Choose(SaveManager.GetFavorites().IndexOf(777));

            Assert.Same(setup, Top<LocalGameScreen>());
            Assert.Equal(777, Private<int>(setup, "levelCode"));
        }
    }
}
