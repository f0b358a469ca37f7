using System;
using System.IO;
using System.Reflection;
using AvatarFreeFall;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

// One game runs for the whole test run, so the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// Runs the game a frame at a time and presses keys on the keyboard that stands in for
    /// controller one, as a player at the start command would.
    /// </summary>
    public static class GameDriver
    {
        private static Game1 s_game;
        private static KeyboardState s_keys;
        private static readonly TimeSpan FRAME = TimeSpan.FromSeconds(1 / 60.0);
        private static TimeSpan s_time;
        private static readonly MethodInfo s_update = typeof(Game1).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);

        public static Game1 Game
        {
            get
            {
                if (s_game == null)
                {
                    // Save data goes to a fresh folder, not to the player's own.
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
                    ControlManager.KeyboardSource = () => s_keys;
                    s_game = new Game1();
                    s_game.RunOneFrame();
                }
                return s_game;
            }
        }

        public static World Sim
        {
            get { return (World)typeof(Game1).GetField("currentSimulation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }

        public static T Private<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The title screen, as the game starts: no screen below it, no controller chosen and the
        /// world emptied, as leaving a level does.
        /// </summary>
        public static void ToTitle()
        {
            while (ScreenStorage.PeekScreen() != null)
                ScreenStorage.PopScreen();
            Sim.Init();
            ControlManager.ActiveMenuIndex = -1;
            Sim.Game.UpdateSimuation = false;
            new MenuScreen(Sim);
            Frame();
        }

        public static void ToMainMenu()
        {
            ToTitle();
            Press(Keys.A);
        }

        /// <summary>
        /// One frame of a sixtieth of a second, as on the console. Only the Update runs unless a
        /// Draw is asked for: the software renderer here is slow.
        /// </summary>
        public static void Frame(bool draw = false)
        {
            if (draw)
            {
                Game.RunOneFrame();
                return;
            }
            s_time += FRAME;
            s_update.Invoke(Game, new object[] { new GameTime(s_time, FRAME) });
        }

        /// <summary>
        /// Presses and releases the keys, a frame each.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            s_keys = new KeyboardState(keys);
            Frame();
            s_keys = new KeyboardState();
            Frame();
        }

        public static void Hold(params Keys[] keys)
        {
            s_keys = new KeyboardState(keys);
        }

        /// <summary>
        /// Moves a menu down by steps and presses A on the item there.
        /// </summary>
        public static void Choose(int steps)
        {
            for (int i = 0; i < steps; i++)
                Press(Keys.Down);
            Press(Keys.A);
        }

        public static T Top<T>() where T : Screen
        {
            return Assert.IsType<T>(ScreenStorage.PeekScreen());
        }
    }
}
