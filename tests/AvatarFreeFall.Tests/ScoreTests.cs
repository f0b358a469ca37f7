/*
 * Checks the high-score table screen and SaveManager's scores, favourites and counters, through
 * the menus and by direct calls. The table holds twenty entries in two columns of ten, and the
 * wrapping checks depend on that layout. The save data is shared, so the tests read current scores
 * before adding new ones.
 */
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// The high-score table and the save data behind it.
    /// </summary>
    public class ScoreTests
    {
        [Fact]
        public void TheTableMovesWithWrappingPlaysTheSelectedLevelAndGoesBack()
        {
            ToMainMenu();
            Choose(3);
            ScoreScreen scores = Top<ScoreScreen>();
            Frame(true);

            // Up from entry 0 wraps to 9, Left from the first column to 19, Down from 19 to 10,
            // and Right back to 0.
            Press(Keys.Up);
            Assert.Equal(9, Private<int>(scores, "m_iSelIndex"));
            Press(Keys.Left);
            Assert.Equal(19, Private<int>(scores, "m_iSelIndex"));
            Press(Keys.Down);
            Assert.Equal(10, Private<int>(scores, "m_iSelIndex"));
            Press(Keys.Right);
            Assert.Equal(0, Private<int>(scores, "m_iSelIndex"));
            Press(Keys.B);
            Top<MenuScreen>();

            Choose(0);
            Press(Keys.Down);
            // Y plays the selected entry, here entry 1 after the Down. The setup screen receives
            // that entry's level code.
            Press(Keys.Y);
            Assert.Equal(SaveManager.GetScoreLevel(1), Private<int>(Top<LocalGameScreen>(), "levelCode"));
            // Popping the setup screen empties the stack, which shows that Y replaced the table
            // and menu instead of stacking on them.
            ScreenStorage.PopScreen();
            Assert.Null(ScreenStorage.PeekScreen());
        }

        [Fact]
        public void ANewScoreTakesItsPlaceAndATieDoesNotPlace()
        {
            ToMainMenu();
            int fifth = SaveManager.GetScoreScore(4);
            int last = SaveManager.GetScoreScore(19);

            // Equalling the last entry does not place. One above the fifth takes fifth place and
            // pushes the old fifth down to sixth.
            Assert.False(SaveManager.AddScore("Tie", 1, last));
            Assert.True(SaveManager.AddScore("New", 2, fifth + 1));

            Assert.Equal("New", SaveManager.GetScoreName(4));
            Assert.Equal(2, SaveManager.GetScoreLevel(4));
            Assert.Equal(fifth, SaveManager.GetScoreScore(5));
        }

        [Fact]
        public void FavouritesScoresAndCountersSurviveARestart()
        {
            ToMainMenu();
            SaveManager.AddFavorite(90210);
            SaveManager.AddScore("Keeper", 12, SaveManager.GetScoreScore(0) + 1);
            int played = SaveManager.NumGamesPlayed;

            // A restart loads the file again when A is pressed on the title.
            ToMainMenu();

            Assert.Equal(90210, SaveManager.GetFavorites()[0]);
            Assert.Equal("Keeper", SaveManager.GetScoreName(0));
            Assert.Equal(12, SaveManager.GetScoreLevel(0));
            Assert.Equal(played, SaveManager.NumGamesPlayed);
        }
    }
}
