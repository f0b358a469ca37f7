using Microsoft.Xna.Framework;
using System.Threading;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using GameplayComponents;
using Renderer3D;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.ConstraintSolver;
using BEPUphysics.CollisionTests;
using BEPUphysics.ObjectsInProgress;



namespace AvatarFreeFall
{
    /// <summary>
    /// Owns the physics space and its worker threads, and keeps a running average of the time spent
    /// per physics step.
    /// </summary>
    public class World
    {

        int accumulatedPhysicsFrames;
        double accumulatedPhysicsTime;
        double previousTimeMeasurement;

        public World(Game1 game)
        {
            Game = game;
            Init();
        }

        public void Init()
        {
            // halt threads if a space is already present
            if (Space != null)
            {
                Space.Dispose();
                Space = null;
            }

            //Construction of the space.

            Space = new Space();

            // Each extra physics thread is pinned to its own hardware thread: 1, 3 and 5.
            Space.ThreadManager.AddThread(a =>
            {
#if XBOX
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
#endif
            }, null);

            Space.ThreadManager.AddThread(a =>
            {
#if XBOX
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
#endif
            }, null);

            Space.ThreadManager.AddThread(a =>
            {
#if XBOX
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
#endif
            }, null);

            Game.Camera.Yaw = 0;
            Game.Camera.Pitch = 0;


            // Gravity is set to zero.
            Space.ForceUpdater.Gravity = Vector3.Down * 0f;

            InitPhysicsObj(Game);
        }

        public double PhysicsTime { get; private set; }

        public Game1 Game { get; private set; }
        public Space Space { get; private set; }


        public virtual void Update(TimeTracker gameTime)
        {

            long startTime = System.Diagnostics.Stopwatch.GetTimestamp();
            Space.Update();
            long endTime = System.Diagnostics.Stopwatch.GetTimestamp();
            // Stopwatch ticks are divided by Frequency to get seconds for this step.
            accumulatedPhysicsTime += (endTime - startTime) / (double)System.Diagnostics.Stopwatch.Frequency;

            accumulatedPhysicsFrames += 1;
            previousTimeMeasurement += gameTime.FractionOfSecond;

            //Measure the physics time once every 0.3 seconds.
            if (previousTimeMeasurement > .3f)
            {
                previousTimeMeasurement -= .3f;
                // Average over the last 0.3 s or more; e.g. 0.006 s over 20 steps gives 0.0003 s
                // per step.
                PhysicsTime = accumulatedPhysicsTime / accumulatedPhysicsFrames;
                accumulatedPhysicsTime = 0;
                accumulatedPhysicsFrames = 0;
            }

        }
        public virtual void DrawUI()
        {
        }

        public virtual void CleanUp()
        {
            // Default settings are restored before Dispose, as the comment on this line says, to
            // turn multithreading off.
            ConfigurationHelper.ApplyDefaultSettings(Space);   // disable multithreading
            Space.Dispose();
        }

        
        Box ground;

        private void InitPhysicsObj(Game1 game)
        {
            // The ground box is centred at y = 150 and measures 1000 by 200 by 1000.
            ground = new Box(new Vector3(0f, 150f, 0f), 1000, 200, 1000);
            Space.Add(ground);
        }

        public Entity Ground { get { return ground; } }

    }
}
