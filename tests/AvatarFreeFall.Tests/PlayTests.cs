/*
 * Plays single-player levels on the shared game, reading GameScreen and AvatarDoll private fields
 * by reflection to check falling, scoring, pausing and the end screen. StartLevel swaps the menu
 * for a setup screen with a fixed code and presses Start. The ring positions serve as a
 * fingerprint of the generated shaft, so equal codes must give equal lists.
 */
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Shapes;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// Playing a level, the pause menu and the end screen.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Starts the level with this code from the setup screen.
        /// </summary>
        internal static GameScreen StartLevel(int code)
        {
            ToMainMenu();
            ScreenStorage.PopScreen();
            // Popping the menu first leaves the constructed setup screen alone on the stack.
            new LocalGameScreen(Sim, new RandomPieceDrawer(Sim.Game), code);
            Press(Keys.Enter);
            return Top<GameScreen>();
        }

        private static AvatarDoll Player(GameScreen game)
        {
            return Private<List<AvatarDoll>>(game, "m_playerRep")[0];
        }

        private static List<Vector3> RingPositions(GameScreen game)
        {
            return Private<List<Target>>(game, "m_targets").Select(t => t.Position).ToList();
        }

        [Fact]
        public void TheCurledAvatarFallsToTheGroundAndTheEndScreenOpensAfterThreeSeconds()
        {
            GameScreen game = StartLevel(4242);
            AvatarDoll player = Player(game);
            // Each avatar is built from 14 physics parts, the same count the network packet
            // carries.
            Assert.Equal(14, Private<List<Entity>>(player, "m_entities").Count);

            // Curled, and steering round in a square so that no obstacle holds the avatar up.
            Keys[] steer = { Keys.Left, Keys.Up, Keys.Right, Keys.Down };
            int frames = 0;
            while (!Private<bool>(game, "m_bLanded") && frames++ < 40000)
            {
                // frames / 60 % 4 changes direction every 60 frames: frames 0 to 59 steer Left, 60
                // to 119 Up, and so on. The 40000 frame cap ends the loop if the avatar never
                // lands.
                Hold(Keys.A, steer[frames / 60 % 4]);
                Frame();
            }
            Assert.True(Private<bool>(game, "m_bLanded"), "still falling at " + player.GetDefaultPart().Position);

            frames = 0;
            // The end screen must follow the landing within 150 to 200 frames. The 1000 frame cap
            // only stops a screen that never changes.
            while (ScreenStorage.PeekScreen() == game && frames < 1000)
            {
                Frame();
                frames++;
            }
            // Releasing every key keeps the held input from reaching the next test.
            Hold();

            Top<EndScreen>();
            Assert.InRange(frames, 150, 200);
        }

        [Fact]
        public void TheSameCodeBuildsTheSameShaft()
        {
            List<Vector3> first = RingPositions(StartLevel(31337));
            List<Vector3> second = RingPositions(StartLevel(31337));
            List<Vector3> other = RingPositions(StartLevel(31338));

            Assert.NotEmpty(first);
            Assert.Equal(first, second);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void ARingAddsItsValueTimesTheSpeedMultiplierWithAPopUp()
        {
            GameScreen game = StartLevel(555);
            AvatarDoll player = Player(game);
            Frame();
            // The highest ring is the one the falling avatar meets first.
            Target ring = Private<List<Target>>(game, "m_targets").OrderByDescending(t => t.Position.Y).First();
            // Moving every part by the same offset keeps the doll's shape and puts its default
            // part on the ring.
            Vector3 offset = ring.Position - player.GetDefaultPart().Position;
            foreach (Entity part in Private<List<Entity>>(player, "m_entities"))
                part.Position += offset;

            for (int i = 0; i < 5 && Private<float>(game, "m_iScore") == 0; i++)
                Frame();

            Assert.False(ring.Enabled);
            // The speed multiplier varies, so only a range is checked: from one to twenty times
            // the ring's value.
            Assert.InRange(Private<float>(game, "m_iScore"), ring.ScoreVal, ring.ScoreVal * 20);
            Assert.Single(Private<List<ScorePop>>(game, "m_scorePopups"));
        }

        [Fact]
        public void StartPausesAndThePauseMenuResumesRestartsOrExits()
        {
            GameScreen game = StartLevel(2024);
            Frame();
            Press(Keys.Enter);
            Assert.NotNull(Private<object>(game, "m_pauseMenu"));
            Assert.False(Sim.Game.UpdateSimuation);

            Press(Keys.A);
            Assert.Null(Private<object>(game, "m_pauseMenu"));

            // Restart Track rebuilds the same shaft.
            List<Vector3> rings = RingPositions(game);
            Press(Keys.Enter);
            // The reopened pause menu starts on Resume, so item 1 is Restart Track and item 2 is
            // Start New Track.
            Choose(1);
            Assert.Equal(rings, RingPositions(game));

            // Start New Track builds another.
            Press(Keys.Enter);
            Choose(2);
            Assert.NotEqual(rings, RingPositions(game));

            // Exit to Menu is last.
            Press(Keys.Enter);
            Press(Keys.Up);
            Press(Keys.A);
            Top<MenuScreen>();
        }

        [Fact]
        public void TheEndScreenRecordsTheScoreAndSavesTheCodeOnce()
        {
            GameScreen game = StartLevel(4321);
            // One above the current best guarantees first place in the table.
            int best = SaveManager.GetScoreScore(0) + 1;
            new EndScreen(Sim, best, 4321);
            Assert.Equal(best, SaveManager.GetScoreScore(0));
            Assert.Equal(4321, SaveManager.GetScoreLevel(0));

            // Item 3 saves the code as a favourite. The item stays selected, so Choose(0) tries
            // again, and that second save reports the code already saved.
            Choose(3);
            string first = Private<string>(Top<SavedCodeConfirmation>(), "m_text");
            Press(Keys.A);
            Choose(0);
            string second = Private<string>(Top<SavedCodeConfirmation>(), "m_text");
            Assert.Contains(4321, SaveManager.GetFavorites());
            Assert.EndsWith("added to favorites", first);
            Assert.EndsWith("already in favorites", second);
            Press(Keys.A);

            // Restart Level plays the same code again; Return to Menu leaves.
            Press(Keys.Up);
            Press(Keys.Up);
            // Two Ups from the save item reach Restart Level, which reuses the same GameScreen
            // with the same level id.
            Press(Keys.A);
            Assert.Same(game, Top<GameScreen>());
            Assert.Equal(4321, Private<int>(game, "m_iLevelID"));

            // A new end screen starts on its first item, so one Up wraps to the last item, Return
            // to Menu.
            new EndScreen(Sim, 0, 4321);
            Press(Keys.Up);
            Press(Keys.A);
            Top<MenuScreen>();
        }
    }
}
