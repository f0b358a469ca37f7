/*
 * Walks the title screen and main menu with simulated keys, checking the top screen after each
 * step. Choose counts from the item left selected, and the wrapping and credits tests rely on
 * that. The exit test reads and clears Game1's static exit flag by reflection. The rating test
 * drives SaveManager's game counter directly instead of playing games.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// Title, main menu, credits and exit.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void PressingAOnTheTitleClaimsTheControllerAndShowsTheMainMenu()
        {
            ToTitle();
            Frame(true);
            // -1 means no controller has claimed the menus yet. Pressing A on the title sets it to
            // that controller's index, 0.
            Assert.Equal(-1, ControlManager.ActiveMenuIndex);

            Press(Keys.A);

            Assert.Equal(0, ControlManager.ActiveMenuIndex);
            Top<MenuScreen>();
            Frame(true);
        }

        [Fact]
        public void TheMainMenuWrapsBothWaysAndOpensTheChosenItem()
        {
            ToMainMenu();

            // Up from the first item wraps to Exit Game.
            Press(Keys.Up);
            Press(Keys.A);
            Top<ConfirmExitScreen>();
            Press(Keys.A);
            Top<MenuScreen>();

            // Exit Game is still selected: down wraps to Start Local Game.
            Choose(1);
            Top<LocalGameScreen>();
        }

        [Fact]
        public void CreditsCloseWithBOrBack()
        {
            ToMainMenu();
            Choose(4);
            Top<CreditsScreen>();
            Press(Keys.B);
            Top<MenuScreen>();

            Choose(0);
            Top<CreditsScreen>();
            Press(Keys.Escape);
            Top<MenuScreen>();
        }

        [Fact]
        public void YesOnTheExitScreenEndsTheGame()
        {
            FieldInfo exit = typeof(Game1).GetField("m_bExitGame", BindingFlags.NonPublic | BindingFlags.Static);
            ToMainMenu();
            Choose(5);
            Top<ConfirmExitScreen>();

            Press(Keys.Down);
            Hold(Keys.A);
            Frame();

            // The game ends on the next frame; this test stops it there.
            Assert.True((bool)exit.GetValue(null));
            // Clearing the static flag and releasing A keeps the shared game running for the tests
            // that follow.
            exit.SetValue(null, false);
            Hold();
        }

        [Fact]
        public void TheRatingRequestComesOnceMoreThanTwentyGamesHavePassed()
        {
            ToMainMenu();
            SaveManager.ShowVoteAd = false;
            // Counting from the current total makes the next twenty-one scores decide the result.
            // Twenty leave ShowVoteAd false; the twenty-first sets it and records the game count.
            SaveManager.LastShownVoteAd = SaveManager.NumGamesPlayed;
            for (int i = 0; i < 20; i++)
                SaveManager.AddScore("Player", 1, 0);
            Assert.False(SaveManager.ShowVoteAd);

            SaveManager.AddScore("Player", 1, 0);

            Assert.True(SaveManager.ShowVoteAd);
            Assert.Equal(SaveManager.NumGamesPlayed, SaveManager.LastShownVoteAd);
            Choose(5);
            // drawText on the exit screen shows that the screen picked up the pending request.
            Assert.True(Private<bool>(Top<ConfirmExitScreen>(), "drawText"));
        }
    }
}
