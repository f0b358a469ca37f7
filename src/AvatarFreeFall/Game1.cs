using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics;

using MusicPlayer;
using Renderer;
using BEPUphysicsDrawer.Models;
using BEPUphysicsDrawer.Lines;
using BEPUphysics.DeactivationManagement;

namespace AvatarFreeFall
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Private storage

        /// <summary>
        /// Camera used only by the physics debug views below; its aspect ratio is fixed from the
        /// back-buffer size chosen in the constructor.
        /// </summary>
        public Camera Camera;

        //Keep track of the simulation we're on.
        private int currentSimulationIndex; 

        //The top-level simulation.
        private World currentSimulation;

        //Graphics components.
        public GraphicsDeviceManager Graphics;
        public ModelDrawer ModelDrawer;
        public LineDrawer ConstraintDrawer;
        public BasicEffect LineDrawer;
        public SpriteBatch UIDrawer;

        //Text drawing
        public BEPUphysicsDrawer.Font.TextDrawer DataTextDrawer;
        public BEPUphysicsDrawer.Font.TextDrawer TinyTextDrawer;
        private SpriteFont dataFont, tinyFont;
        private Texture2D controlsMenu;

        //Timing values.
        private double FPSlastTime;
        private double FPStotalSinceLast;
        private double FPStoDisplay;
        private double averagePhysicsTime;
        private int FPStotalFramesSinceLast;
        /// <summary>
        /// When true, Update refreshes the debug drawers and Draw shows the physics debug views
        /// instead of the ScreenStorage screens.
        /// </summary>
        private bool m_bDrawDebug;

        //Collision features to draw.
        private List<VertexPositionColor> collisionNormalList = new List<VertexPositionColor>();
        private List<VertexPositionColor> boundingBoxLines = new List<VertexPositionColor>();

        /// <summary>
        /// displayEntities and displayConstraints are only read while m_bDrawDebug is set;
        /// displayUI and displayMenu are read on every frame.
        /// </summary>
        private bool displayEntities = true;
        private bool displayUI = true;
        private bool displayMenu = false;
        private bool displayConstraints = true;
        
        /// <summary>
        /// Contact normals, entity boxes and island boxes. Each one rebuilds its vertex list on
        /// every frame it is on.
        /// </summary>
        private bool displayContacts = false;
        private bool displayBoundingBoxes = false;
        private bool displaySimulationIslands = false;

        //Handle updates and draws
        private TimeTracker m_updateTime;
        private TimeTracker m_drawTime;

        //Exit the game next frame
        private static bool m_bExitGame;
        #endregion

        public string GameName
        {
            get { return "Avatar Without a Chute"; }
        }

        /// <summary>
        /// Sets the back buffer and camera before the device exists, registers gamer services, and
        /// hooks world cleanup to Exiting.
        /// </summary>
        public Game1()
        {
            Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Guide and Gamer.SignedInGamers, used throughout this class, need the gamer services
            // component to be running.
            Components.Add(new GamerServicesComponent(this));
 
            int screenWidth;
            int screenHeight;

            //Set the resolution based on if the screen is widescreen or not.
            if (Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.IsWideScreen)
            {
                // 16:9 at 720p.
                screenHeight = 720;
                screenWidth = 1280;
            }
            else
            {
                // 4:3, since 1024 / 768 = 1.333.
                screenHeight = 768;
                screenWidth = 1024;
            }
            

            //Could be other ratios, but now obly supporting 4:3 and 16:9.
            Graphics.PreferredBackBufferHeight = screenHeight;
            Graphics.PreferredBackBufferWidth = screenWidth;
            // The aspect ratio comes from the chosen buffer: 1280 / 720 = 1.778 or 1024 / 768 =
            // 1.333. The vertical field of view is pi / 4 (45 degrees), with near plane .1 and far
            // plane 10000.
            Camera = new Camera(Vector3.Zero, 10f, 0f, 0f, 
                                Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,(float)screenWidth / screenHeight, .1f, 10000));

            // The flag is static, so it outlives any one Game1 and is cleared for this instance.
            m_bExitGame = false;

            // The world built by SwitchSimulation is cleaned up when the game exits.
            this.Exiting += DemosGameExiting;

            // Profilehelper timers are used in Update, so they are set up here first.
            Profilehelper.Init();
        }

        /// <summary>
        /// Exiting handler. It cleans up the world that SwitchSimulation created in LoadContent.
        /// </summary>
        void DemosGameExiting(object sender, EventArgs e)
        {
            currentSimulation.CleanUp();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // HiDef devices get the instanced drawer, which needs the HiDef profile for hardware
            // instancing; Reach devices draw each model on its own.
            if (GraphicsDevice.GraphicsProfile == GraphicsProfile.HiDef)
            {
                ModelDrawer = new InstancedModelDrawer(this);
            }
            else
            {
                ModelDrawer = new BruteModelDrawer(this);
            }

            ConstraintDrawer = new LineDrawer(this);

            // Physics stays paused until UpdateSimuation is set true.
            UpdateSimuation = false;

            // base.Initialize runs LoadContent, and SwitchSimulation there uses ModelDrawer and
            // ConstraintDrawer, so both must exist before this call.
            base.Initialize();
        }

        /// <summary>
        /// Clears and changes to the next simulation and cleans the old one.
        /// </summary>
        private void SwitchSimulation()
        {
            // This index is only shown in the debug UI text.
            currentSimulationIndex = 1;
            // Empty both drawers; they are refilled below from the new world's entities and solver
            // updateables.
            ModelDrawer.Clear();
            ConstraintDrawer.Clear();
            
            //Clean up any old simulation
            if (currentSimulation != null)
            {
                currentSimulation.CleanUp();
            }

            //World
            currentSimulation = new World(this);
            // Constructed for its side effects only; no reference is kept here.
            new Screens.MenuScreen(currentSimulation);

            //Sort throughthe entities in the simulation and add special drawers for them as needed.
            //This is where objects like the character controller can get a special graphical representation.
            //A tag of noDisplayObject causes the object to have no graphical representation by default.

            foreach (BEPUphysics.Entities.Entity e in currentSimulation.Space.Entities)
            {
                // Tag must be null or a string, since any other type throws on this cast. A
                // "noDisplayObject" entity gets no model, and its tag is then set to null.
                if ((string)e.Tag != "noDisplayObject")
                    ModelDrawer.Add(e);
                else
                    e.Tag = null;
            }


            //Draw the constraints
            for (int i = 0; i < currentSimulation.Space.Solver.SolverUpdateables.Count; i++)
            {
                // Add returns null for updateables it has no line display for. For those it
                // accepts, drawing follows whether the constraint is active.
                BEPUphysicsDrawer.Lines.LineDisplayObjectBase lineDisplay = ConstraintDrawer.Add(currentSimulation.Space.Solver.SolverUpdateables[i]);
                if (lineDisplay != null)
                {
                    lineDisplay.IsDrawing = currentSimulation.Space.Solver.SolverUpdateables[i].IsActive;
                }
            }


            // Forces a collection right after the swap, so garbage from the old world is reclaimed
            // now instead of at some point during play.
            GC.Collect();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            //Create a time handler
            m_updateTime = new TimeTracker();
            m_drawTime = new TimeTracker();

            // Shared effect for the geometric primitives, handed to them once the other subsystems
            // are set up.
            Effect instance = Content.Load<Effect>("InstancedModel");

            //Keep a permanent reference to the null texture around to stop from thrashing textures
            TextureContainer.Initialize(this.GraphicsDevice, this.Content);
            this.IsMouseVisible = true;


            // Everything from here on is initialized before SwitchSimulation, at the end of this
            // method, builds the World and the MenuScreen.
            RandomGen.Init();
            ControlManager.Initialize();
            SceneRenderer.Initialize(this.GraphicsDevice, this.Content);
            SoundManager.Initialize(Content);
            Screens.ScreenStorage.Initialize(this);

            Primitives3D.GeometricPrimitive.InitEffect(instance);

            //Load up the textures
            dataFont = Content.Load<SpriteFont>("DataFont");
            tinyFont = Content.Load<SpriteFont>("TinyFont");
            controlsMenu = Content.Load<Texture2D>("bepuphysicscontrols");

            // Variable time step: Update and Draw get the real elapsed frame time, which the time
            // trackers and the FPS counter read.
            this.IsFixedTimeStep = false;

            LineDrawer = new BasicEffect(GraphicsDevice);
            UIDrawer = new SpriteBatch(GraphicsDevice);

            DataTextDrawer = new BEPUphysicsDrawer.Font.TextDrawer(UIDrawer, dataFont, Color.White);
            TinyTextDrawer = new BEPUphysicsDrawer.Font.TextDrawer(UIDrawer, tinyFont, Color.White);

            GameplayComponents.ColorScapes.Init();

            GameplayComponents.NetworkHandler.Init(this);

            SwitchSimulation();


        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Checks if a guide is in use.
        /// </summary>
        /// <returns>True if the Guide is visible.</returns>
        public bool IsGuideVisible()
        {
            return Guide.IsVisible;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //Check to see if the game should end due of a user request
            //The request cannot occur inside an event triggered by a *_PropertyChanged event
            //because the Guide.IsVisible is being changed.
            if (m_bExitGame == true)
                this.Exit();

            // m_updateTime is advanced before anything reads it this frame.
            m_updateTime.Update(gameTime);

            // Music updates every frame and is told whether the Guide is open.
            MusicPlayer.Mp3MusicPlayer.Update(m_updateTime, Guide.IsVisible);
            // While the Guide is open, input is not polled and screens get no HandleInput.
            // Rendering, screen updates and sound still run.
            if (!Guide.IsVisible)
            {
                SceneRenderer.Update(m_updateTime);
                ControlManager.UpdateInput(gameTime);

                Screens.ScreenStorage.HandleInput(m_updateTime);
                Screens.ScreenStorage.Update(m_updateTime);
                SoundManager.Update(m_updateTime);
            }
            else
            {
                SceneRenderer.Update(m_updateTime);

                Screens.ScreenStorage.Update(m_updateTime);
                SoundManager.Update(m_updateTime);
            }

            

            //Update the physics simulation.

            if (this.UpdateSimuation)
            {
                // Only the physics step is inside this timer.
                Profilehelper.StartTimer(ProfileTypes.PROF_PHYSICS1);
                currentSimulation.Update(m_updateTime);
                Profilehelper.EndTimer(ProfileTypes.PROF_PHYSICS1);
            }

            // The debug drawers only need refreshing when their views are drawn.
            if (m_bDrawDebug)
            {
                //Update the constraint drawer
                ConstraintDrawer.Update();

                //Update the model drawer.
                ModelDrawer.Update();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Opens the frame. Normally the screens draw through ScreenStorage; in debug mode only the
        /// renderer is prepared, so the debug views below draw instead.
        /// </summary>
        public void DrawComponentsStart(TimeTracker gameTime)
        {
            if (m_bDrawDebug == false)
                Screens.ScreenStorage.Draw(gameTime);
            else
                SceneRenderer.SetRendering();
        }

        /// <summary>
        /// Closes the frame opened by DrawComponentsStart: scene, then particles, then end of
        /// rendering. Draw calls it after the UI sprite batch has ended.
        /// </summary>
        public void DrawComponentsEnd(TimeTracker gameTime)
        {
            SceneRenderer.RenderScene();
            ParticleManager.Draw(gameTime);
            SceneRenderer.EndRendering();
            SceneRenderer.MoveCamera(SceneRenderer.GetCameraPosition(), 0, 1);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            m_drawTime.Update(gameTime);

            GraphicsDevice.Clear(new Color(.41f, .41f, .45f, 1));

            DrawComponentsStart(m_drawTime);

            if (m_bDrawDebug)
            {


                //Draw the models
                if (displayEntities)
                {
                    ModelDrawer.Draw(Camera.ViewMatrix, Camera.ProjectionMatrix);
                }

                //Draw the debug drawings.

                if (displayConstraints)
                {
                    ConstraintDrawer.Draw(Camera.ViewMatrix, Camera.ProjectionMatrix);
                }

                
                //No lighting on the line drawer.
                LineDrawer.LightingEnabled = false;
                // Vertex colours are used as-is, in world space with the debug camera's view and
                // projection.
                LineDrawer.VertexColorEnabled = true;
                LineDrawer.World = Matrix.Identity;
                LineDrawer.View = Camera.ViewMatrix;
                LineDrawer.Projection = Camera.ProjectionMatrix;

                int lineCount;

                if (displayContacts == true)
                {

                    collisionNormalList.Clear();
                    // Each contact adds two vertices, its position and that position plus its
                    // normal, so lineCount is half the list length. Three contacts give 6 vertices
                    // and 3 lines.
                    lineCount = 0;

                    foreach (BEPUphysics.NarrowPhaseSystems.Pairs.INarrowPhasePair p in currentSimulation.Space.NarrowPhase.Pairs)
                    {
                        BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair = p as BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler;
                        if (pair != null)
                        {
                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.ContactInformation contactInfo in pair.Contacts)
                            {
                                // One contact gives one line segment.
                                lineCount++;
                                collisionNormalList.Add(new VertexPositionColor(contactInfo.Contact.Position, Color.White));
                                collisionNormalList.Add(new VertexPositionColor(contactInfo.Contact.Position + contactInfo.Contact.Normal, Color.White));

                            }

                        }
                    }

                    if (lineCount > 0)
                    {
                        foreach (EffectPass pass in LineDrawer.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, collisionNormalList.ToArray(), 0, lineCount);

                        }
                    }
                }

                if (displayBoundingBoxes == true)
                {
                    // Nothing is built or drawn when the space has no entities.
                    if (currentSimulation.Space.Entities.Count > 0)
                    {
                        boundingBoxLines.Clear();

                        BoundingBox bb;
                        Vector3[] corners;

                        foreach (BEPUphysics.Entities.Entity entity in currentSimulation.Space.Entities)
                        {
                            bb = entity.CollisionInformation.BoundingBox;
                            corners = bb.GetCorners();

                            // 24 vertices per box make its 12 edges as LineList pairs over
                            // GetCorners' 8 corners. The ring 0-1-2-3, the ring 4-5-6-7, and the
                            // edges from i to i+4.
                            boundingBoxLines.Add(new VertexPositionColor(corners[0], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[0], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[0], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], Color.DarkRed));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], Color.DarkRed));
                        }

                        foreach (EffectPass pass in LineDrawer.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            // The primitive count must equal the pairs added above: 12 per entity,
                            // so 3 entities give 72 vertices and 36 lines.
                            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, boundingBoxLines.ToArray(), 0, currentSimulation.Space.Entities.Count * 12);

                        }
                    }
                }

                if (displaySimulationIslands == true)
                {
                    if (currentSimulation.Space.Entities.Count > 0)
                    {
                        boundingBoxLines.Clear();

                        for (int i = 0; i < currentSimulation.Space.DeactivationManager.SimulationIslands.Count; i++)
                        {
                            SimulationIsland isle = currentSimulation.Space.DeactivationManager.SimulationIslands[i];
                            // Starts inverted, with Min at the largest floats and Max at the
                            // smallest, so the first merge gives exactly that entity's box. An
                            // island with no entity members keeps these extreme corners.
                            BoundingBox bb = new BoundingBox(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),
                                new Vector3(float.MinValue, float.MinValue, float.MinValue));

                            for (int j = 0; j < isle.Members.Count; j++)
                            {
                                // Island members that are not entities do not widen the box.
                                BEPUphysics.Entities.Entity e = isle.Members[j] as BEPUphysics.Entities.Entity;
                                if (e != null)
                                {
                                    bb = BoundingBox.CreateMerged(bb, e.CollisionInformation.BoundingBox);
                                }
                            }

                            // Gold for active islands, gray for deactivated ones.
                            Color col = isle.IsActive ? Color.DarkGoldenrod : Color.DarkGray;

                            Vector3[] corners = bb.GetCorners();

                            boundingBoxLines.Add(new VertexPositionColor(corners[0], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[0], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[0], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[1], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[2], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[3], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[4], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[5], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[6], col));
                            boundingBoxLines.Add(new VertexPositionColor(corners[7], col));
                        }

                        // The count matches the 12 lines added per island above.
                        if (currentSimulation.Space.DeactivationManager.SimulationIslands.Count > 0)
                        {
                            foreach (EffectPass pass in LineDrawer.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList,
                                    boundingBoxLines.ToArray(), 0, currentSimulation.Space.DeactivationManager.SimulationIslands.Count * 12);

                            }
                        }
                    }
                }

                
            }

            UIDrawer.Begin();
            if (displayUI)
            {
                // Frame time and frame count add up every frame. Every 0.25 s their average
                // becomes the FPS value: 15 frames over 0.25 s give 0.01667 s per frame, shown as
                // 60.0.
                FPStotalSinceLast += gameTime.ElapsedGameTime.TotalSeconds;
                FPStotalFramesSinceLast++;
                //Clamp the fps count to update every 1/4 second.
                if (gameTime.TotalGameTime.TotalSeconds - FPSlastTime > .25)
                {
                    // A frame with zero elapsed time waits for the next refresh, so the summed
                    // time used in 1 / timePerFrame is never zero.
                    if (gameTime.ElapsedGameTime.TotalSeconds > 0)
                    {
                        double timePerFrame = FPStotalSinceLast / FPStotalFramesSinceLast;
                        FPSlastTime = gameTime.TotalGameTime.TotalSeconds;
                        FPStoDisplay = Math.Round(1 / timePerFrame, 1);

                        // Scaled by 1000 to match the "ms" label, rounded to one decimal place.
                        averagePhysicsTime = Math.Round(1000 * currentSimulation.PhysicsTime, 1);

                        //reset sums
                        FPStotalSinceLast = 0;
                        FPStotalFramesSinceLast = 0;
                    }
                }

                // The stats are laid out from y = 450 in 17-pixel rows.
                DataTextDrawer.Draw("FPS: ", FPStoDisplay, new Vector2(50, 450));
                DataTextDrawer.Draw("Physics Time (ms): ", averagePhysicsTime, new Vector2(50, 450 + 17));
                DataTextDrawer.Draw("Collision Pairs: ", currentSimulation.Space.NarrowPhase.Pairs.Count, new Vector2(50, 450 + 34));
                int numberOfActives = 0;
                int i;
                for (i = 0; i < currentSimulation.Space.Entities.Count; i++)
                {
                    if (currentSimulation.Space.Entities[i].IsActive)
                        numberOfActives++;
                }
                DataTextDrawer.Draw("Active Objects: ", numberOfActives, new Vector2(50, 450 + 51));

                DataTextDrawer.Draw("Press Start for Controls", new Vector2(50, 450 + 68));

                // 800 - 75 - 125 = 600 and 600 - 100 = 500: placed against an 800x600 area, like
                // the controls overlay below.
                TinyTextDrawer.Draw("Current Simulation: ", currentSimulationIndex,
                    new Vector2(800 - 75 - 125, 600 - 100));

                currentSimulation.DrawUI();

            }

            if (displayMenu)
            {
                // The overlay always fills 800x600, whatever back-buffer size the constructor
                // chose.
                UIDrawer.Draw(controlsMenu, new Rectangle(0,0,800,600), Color.White);
            }

                UIDrawer.End();
                

            DrawComponentsEnd(m_drawTime);

            base.Draw(gameTime);
        }


        /// <summary>
        /// Shows the marketplace for purchases using the player on the controller
        /// with the parameter as the initial index.
        /// </summary>
        /// <param name="controlIndex">Initial starting index for control on who to use
        /// as the player to view the marketplace for purchasing.</param>
        public void ShowPurchaseScreen(int controlIndex)
        {
            // If several signed-in gamers have this player index, the last one found is used; if
            // none has it, the error screen is shown.
            PlayerIndex playIndex = ControlManager.GetPlayerIndex(controlIndex);
            SignedInGamer playGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.PlayerIndex == playIndex)
                    playGamer = g;
            }

            // Needs a gamer signed in to Live with the purchase privilege. Otherwise an error
            // screen opens and the marketplace does not.
            if (playGamer == null ||
                !playGamer.IsSignedInToLive ||
                !playGamer.Privileges.AllowPurchaseContent)
            {
                new Screens.GenericErrScreen(controlIndex,
                    "The controller you are trying\nto use is not using an account\nthat can purchase XBox Indie Games.\nPlease use an XBox Live account\ncapable of purchasing content.",
                    this);
                return;
            }

            Guide.ShowMarketplace(playIndex);
        }

        /// <summary>
        /// Function to quit out of the application safely
        /// </summary>
        public static void ExitGame()
        {
            //Since it is privately storing this, have to set for the game to quit.
            m_bExitGame = true;
        }

        #region Accessors

        /// <summary>
        /// Gets or sets if the physics simulation should be running.
        /// </summary>
        public bool UpdateSimuation
        {
            get;
            set;
        }

        #endregion

        #region Accessors for general information

        static bool isTrial = true;

        /// <summary>
        /// Checkst to see if the current application is in trial mode
        /// </summary>
        public static bool IsTrial
        {
            get { 
                // Read from the Guide on each access.
                return Guide.IsTrialMode;
            }
        }



        /// <summary>
        /// Gets the name of the player from the emulate xbox live menu
        /// in the event that the player is signed in as offline only.
        /// </summary>
        /// <param name="index">Index of the player on the controller.j</param>
        /// <returns></returns>
        public static string GetPlayerName(int index)
        {
            // Returns "Player" when no one is signed in on that controller, otherwise the
            // gamertag.
            PlayerIndex playIndex = ControlManager.GetPlayerIndex(index);
            SignedInGamer playGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.PlayerIndex == playIndex)
                    playGamer = g;
            }

            if (playGamer == null)
            {
                return "Player";
            }

            return playGamer.Gamertag;
        }
        #endregion


        public void CheckSignIn()
        {
            // Prompts only while the window is active and nobody is signed in. It asks for one
            // sign-in pane, limited to online accounts.
            if (this.IsActive == true)
            {
                if (Gamer.SignedInGamers.Count == 0)
                    Guide.ShowSignIn(1, true);
            }
        }
        public bool CanPlayOnline()
        {
            // System link needs no Live account, so it is always allowed.
            if (GameplayComponents.NetworkHandler.AVAILTYPE == Microsoft.Xna.Framework.Net.NetworkSessionType.SystemLink)
                return true;

            // Otherwise the gamer on the active menu controller must be signed in to Live and have
            // the online sessions privilege.
            PlayerIndex playIndex = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer playGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.PlayerIndex == playIndex)
                    playGamer = g;
            }

            if (playGamer == null || !playGamer.IsSignedInToLive || 
                !playGamer.Privileges.AllowOnlineSessions)
                return false;

            return true;
        }
    }
}
