/*
 * Checks level-building and control rules directly on their classes instead of through the menus.
 * The subjects are ColorScapes' palette order, the blocking and zig-zag strategies, drawing with
 * nothing in view, the camera, and the motor controller. Most tests seed RandomGen so that the
 * generated values repeat. Private fields, including ColorScapes' statics, are read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Controllers;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Shapes;
using SpawnStrategies;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// The rules a level rests on: the shaft's colours and obstacles, its drawing, the camera and
    /// the controls.
    /// </summary>
    public class ShaftTests
    {
        private static T Static<T>(string field)
        {
            // A field name that does not exist gives a null FieldInfo, and the GetValue call then
            // throws.
            return (T)typeof(ColorScapes).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void APaletteGivesItsRowInTheShuffledOrderAndStartsItAgain()
        {
            Assert.NotNull(Sim);
            RandomGen.Init(7);
            ColorScapes.ChangeSet();
            int width = Static<int>("width");
            int row = Static<int>("m_iActiveSet");
            // m_colors is one flat array of rows, each width long, and the active palette is row
            // m_iActiveSet. For example, with width 5 and row 2 it is elements 10 to 14.
            Color[] palette = Static<Color[]>("m_colors").Skip(row * width).Take(width).ToArray();
            List<int> order = Static<List<int>>("indexOrder");

            // Twice the width of colours are drawn. The first width follow indexOrder into the
            // palette, and the next width repeat them in the same order.
            List<Color> colours = Enumerable.Range(0, 2 * width).Select(i => ColorScapes.GetColor()).ToList();

            Assert.Equal(order.Select(i => palette[i]), colours.Take(width));
            Assert.Equal(colours.Take(width), colours.Skip(width));
        }

        [Fact]
        public void ABlockingPathTurnsEachObstacleFurtherWhenItFacesTheCore()
        {
            GameScreen game = PlayTests.StartLevel(808);
            List<Vector3> points = new List<Vector3> { new Vector3(0, 300, 0), new Vector3(0, 200, 0), new Vector3(0, 100, 0) };
            // Seeds are tried in turn until one gives a path that faces the core. The loop has no
            // cap and only ends at the return.
            for (int seed = 0; ; seed++)
            {
                RandomGen.Init(seed);
                BlockingObstacleStrategy blocker = new BlockingObstacleStrategy();
                List<Obstacle> obstacles = new List<Obstacle>();
                blocker.GenerateObstaclePath(points, obstacles, game, 10, 30);
                if (!Private<bool>(blocker, "m_facesCore"))
                    continue;

                Entity first = Private<Entity>(obstacles[0], "m_ent");
                Entity second = Private<Entity>(obstacles[1], "m_ent");
                // The angle between two orientations is 2 acos(|q1·q2|). The absolute value treats
                // q and -q as the same turn, and Min keeps rounding above 1 out of acos.
                // Neighbouring obstacles must differ by pi/4, to three decimals.
                float turn = 2 * (float)Math.Acos(Math.Min(1, Math.Abs(Quaternion.Dot(first.Orientation, second.Orientation))));
                Assert.Equal(MathHelper.PiOver4, turn, 3);
                return;
            }
        }

        [Fact]
        public void ZigZagRingsStartOnTheZigZagBelowItsFirstPoint()
        {
            GameScreen game = PlayTests.StartLevel(909);
            RandomGen.Init(3);
            List<Vector3> rings = new List<Vector3>();
            new ZigZagStrategy().GeneratePath(new List<Vector3> { new Vector3(0, 2000, 0), new Vector3(0, 0, 0) }, rings, 2000, 500,
                new List<Target>(), Sim, new List<Obstacle>(), game);

            // The zig-zag's first point lies 100 to 200 below the start.
            Assert.NotEmpty(rings);
            // The upper bound 1900 is the start height, 2000, less the smallest drop of 100.
            Assert.All(rings, ring => Assert.InRange(ring.Y, 500, 1900));
        }

        [Fact]
        public void AFrameWithNoObstacleInSightStillDraws()
        {
            GameScreen game = PlayTests.StartLevel(1212);
            AvatarDoll player = Private<List<AvatarDoll>>(game, "m_playerRep")[0];
            // Lifting every part 100000 units puts the avatar far above the shaft, where no
            // obstacle is in view.
            foreach (Entity part in Private<List<Entity>>(player, "m_entities"))
                part.Position += new Vector3(0, 100000, 0);

            Frame(true);

            // The level staying on top shows the drawn frame ran without throwing.
            Assert.Same(game, Top<GameScreen>());
        }

        [Fact]
        public void TheCameraTurnsOnceForOneRise()
        {
            // One MoveUp(10) must turn the yaw by -0.02 on the next update only. Later updates
            // leave the yaw unchanged.
            Camera camera = new Camera(Vector3.Zero, 10f, 0f, 0f, Matrix.Identity);
            TimeTracker time = new TimeTracker();
            camera.Update(time);

            camera.MoveUp(10);
            camera.Update(time);
            float turned = camera.Yaw;
            camera.Update(time);

            Assert.Equal(-0.02f, turned, 4);
            Assert.Equal(turned, camera.Yaw);
        }

        [Fact]
        public void AHeldButtonKeepsItsMotorAtTheActivatedGoal()
        {
            Assert.NotNull(Sim);
            // Controller index 0 is marked active, as after claiming it on the title, so the held
            // A counts.
            ControlManager.ActiveMenuIndex = 0;
            RevoluteMotor motor = new RevoluteMotor(new Box(Vector3.Zero, 1, 1, 1, 1), new Box(Vector3.Up, 1, 1, 1, 1), Vector3.UnitX);
            PlayerMotorController controller = new PlayerMotorController(motor, CONTROL_TYPES.A, 0, 1.2f);
            TimeTracker time = new TimeTracker();

            Hold(Keys.A);
            // For each held frame, the servo goal stays at 1.2, the value given to the controller.
            for (int i = 0; i < 3; i++)
            {
                ControlManager.UpdateInput(new GameTime());
                controller.Update(time);
                Assert.Equal(1.2f, motor.Settings.Servo.Goal);
            }
            Hold();
            // After A is released, one update returns the goal to 0.
            ControlManager.UpdateInput(new GameTime());
            controller.Update(time);
            ControlManager.UpdateInput(new GameTime());

            Assert.Equal(0, motor.Settings.Servo.Goal);
        }
    }
}
