/*
 * Runs one round of a free-fall game. Init seeds and builds a world of octagonal wall sections,
 * obstacles and score targets from START_HEIGHT down to the ground, spawns a doll for each player
 * slot, and loads the HUD, sounds and particle emitters. Each frame, HandleInput steps the dolls
 * and handles steering or switching between spectated players. Update applies speed-scaled
 * gravity, turns hit targets into score, switches nearby obstacles and targets on and off around
 * every doll, and exchanges player state through NetworkHandler when networked. Draw puts the
 * camera behind the followed doll and batches walls, obstacles and targets that fall inside a
 * height band around it. Landing on the ground, or a networked ending signal, starts an end timer
 * that leads to the end screen or back to the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MusicPlayer;
using Primitives3D;
using Menu;
using Menu.Tools;
using Microsoft.Xna.Framework.Audio;
using SelectionMenus;
using SpawnStrategies;
using Microsoft.Xna.Framework.Net;
using Renderer;
using Renderer3D;
using GameplayComponents;
using Shapes;
using Controllers;
using Avatar;
using AvatarFreeFall;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace Screens
{
    public class GameScreen : Screen
    {
        /// <summary>
        /// Shape kinds that GenerateBlock can build. MAX_TYPE matches no case there, so obj stays
        /// null and the AddShapes call throws.
        /// </summary>
        public enum ENT_TYPES
        {
            CUBE,
            CYLINDER,
            CAPSULE,
            SPHERE,
            CONE,
            DOLL,
            WHEEL_SMALL,
            ROCKET,
            MAX_TYPE
        }

        /// <summary>
        /// Random level codes are drawn between 0 and this bound. Non-host peers also start
        /// ShapeController.EntID at this value before the world is generated.
        /// </summary>
        public const int MAX_LEVELID = 100000;
        /// <summary>
        /// Drop altitude. GenerateWorld fills the world from this height down to 0, dolls and the
        /// camera start here, and both particle systems are given it.
        /// </summary>
        public const int START_HEIGHT = 20000;
        private Microsoft.Xna.Framework.Net.PacketWriter m_packetWriter = new PacketWriter();
        private Microsoft.Xna.Framework.Net.PacketReader m_packetReader = new PacketReader();

        private World m_sim;
        private Matrix m_additionalRot;
        /// <summary>
        /// Draw reads m_wallMatrices[i] as the render transform of m_shapes[i]. GenerateWalls
        /// appends one of each for every wall it builds.
        /// </summary>
        private List<ShapeController> m_shapes;
        private List<Matrix> m_wallMatrices;

        /// <summary>
        /// Filled by ShapeController.AddShapes. SetColor uses it to find the controller that owns
        /// an entity hit by a raycast.
        /// </summary>
        private Dictionary<Entity, ShapeController> m_shapeMap;
        /// <summary>
        /// Entity and ID lookups in both directions, passed to AddShapes for each generated block.
        /// </summary>
        private Dictionary<int, Entity> m_entityIDs;
        private Dictionary<Entity, int> m_IDentities;
        /// <summary>
        /// Obstacles in the order the strategies produced them. Draw walks them in runs that share
        /// an InstanceHandler.
        /// </summary>
        private List<Obstacle> m_obstacles;
        /// <summary>
        /// End-exclusive boundaries of those runs, built at the end of GenerateWorld; the last
        /// entry is always m_obstacles.Count.
        /// </summary>
        private List<int> m_obstacleIndexes;
        /// <summary>
        /// The same obstacles sorted by height. ClosestObstacleIndex searches this list so only
        /// obstacles near a doll are enabled.
        /// </summary>
        private List<Obstacle> m_obstaclesSorted;
        /// <summary>
        /// Sorted with TargetHeightComparer after every generated section. Update removes a target
        /// once it is no longer Enabled.
        /// </summary>
        private List<Target> m_targets;
        private List<int> m_lastActiveIDs;
        private MenuContainer m_menu;

        private CubePrimitive m_groundPrim;
        private Matrix m_groundMatrix;
        private List<AvatarDoll> m_playerRep;
        private List<BaseJointController> m_joints;

        private SpriteInstance m_sprCenter;
        private List<AvatarHandler> m_AvatarHandlers;

        private bool m_bNetworked;

        private float m_iScore;
        private string m_scoreText = "Score: ";
        private StringBuilder m_scoreString;

        private string m_scoreMultText = "Speed Multiplier : x";
        private StringBuilder m_scoreMultString;
        private List<SoundEffect> m_point;
        private SoundEffect m_hit;
        private List<SoundEffect> m_oof;
        private List<SoundEffect> m_cheers;
        private float m_fLastAverageVel;
        private int m_iLevelID;
        private PauseSelectionMenu m_pauseMenu;
        private ShapeInstanceHandler m_TargetInstanceHandler;
        
        /// <summary>
        /// Index sets for the current and previous frame. Update swaps each pair so the lists are
        /// reused rather than allocated every frame.
        /// </summary>
        private List<int> m_enabledObstacleIndexes;
        private List<int> m_prevEnabledObstacleIndexes;
        private List<int> m_enabledTargetIndexes;
        private List<int> m_prevEnabledTargetIndexes;

        private float m_prevScoreMult;

        /// <summary>
        /// Set once the round starts ending, either by landing or by a networked signal. It drives
        /// the fireworks and the end timer.
        /// </summary>
        private bool m_bEnding;
        /// <summary>
        /// True after the local doll first touches the ground. After that, steering input stops and
        /// the player gets spectator controls instead.
        /// </summary>
        private bool m_bLanded;
        /// <summary>
        /// Milliseconds left before the round closes.
        /// </summary>
        private int m_iEndtimer;
        /// <summary>
        /// Timer value at the previous Draw. The countdown text is rebuilt only when the
        /// whole-second value changes.
        /// </summary>
        private int m_iLastTimer;
        private string m_TimerString;

        /// <summary>
        /// End delays in milliseconds for networked and local play.
        /// </summary>
        private const int END_TIME_NETWORKED = 20000;
        private const int END_TIME_LOCAL = 3000;

        SpriteInstance m_AButton, m_LeftStick;
        /// <summary>
        /// Draw places the left stick and A button sprites over this text at fixed offsets.
        /// </summary>
        private string m_controlText = "   - Move\nHold      for speed";

        private ParticleStreamers m_particleStreamer;
        private Color m_groundColor;

        private List<ScorePop> m_scorePopups;

        /// <summary>
        /// One line per present player with gamertag and score. It is rebuilt only when some score
        /// changes.
        /// </summary>
        private string m_networkedScoresString;

        /// <summary>
        /// Last score seen for each player slot, compared in every networked Update to detect
        /// changes.
        /// </summary>
        private List<int> m_prevScores;
        private ShapeInstanceHandler m_wallInstanceHandler;

        /// <summary>
        /// Slot in m_playerRep that the camera follows when the local doll is null. Left and Right
        /// cycle this value.
        /// </summary>
        private int m_iWatchingPlayer;
        /// <summary>
        /// Update calls left before the impact sound plays after a sharp drop in falling speed; 0
        /// means no countdown is running.
        /// </summary>
        private int m_iSoundCountdown;
        /// <summary>
        /// Milliseconds until another grunt may play. Each grunt resets it to 2000.
        /// </summary>
        private int m_iSoundWaitTime;
        /// <summary>
        /// Falling speed from just before the drop, compared with the speed when the countdown
        /// ends.
        /// </summary>
        private float m_fSavedAvgVel;

        ParticleEmitter m_explodeEmitter;

        List<SpriteInstance> m_bgSprites;
        /// <summary>
        /// Static, so its value carries over to the next GameScreen. Each Init plays track numMusic
        /// and then advances it, cycling 0, 1, 2.
        /// </summary>
        private static int numMusic = 0;

        /// <summary>
        /// Milliseconds until the next firework burst while the round is ending, plus a count of
        /// bursts.
        /// </summary>
        int m_iNextExplodeSpawn;
        int m_iNumExplodeSpawn;

        /// <summary>
        /// Draws a fresh random level code. GenerateWorld later reseeds RandomGen with that code,
        /// so the code alone reproduces the layout.
        /// </summary>
        public GameScreen( World sim, List<AvatarHandler> avatarHandler )
            : base( false, false, false )
        {
            RandomGen.Init();
            Init( sim, RandomGen.GetRandInt( 0, GameScreen.MAX_LEVELID ), avatarHandler );
        }

        /// <summary>
        /// Builds the level from a given code instead of drawing one.
        /// </summary>
        public GameScreen( World sim, int worldCode, List<AvatarHandler> avatarHandler )
            : base( false, false, false )
        {
            Init( sim, worldCode, avatarHandler );
        }

        /// <summary>
        /// Fires on the ground's first contact with any collidable, but acts only when that
        /// collidable belongs to the local doll.
        /// </summary>
        private void InitialCollisionDetected( EntityCollidable sender, Collidable other, CollidablePairHandler collisionPair )
        {
            // Local play always uses slot 0; networked play uses this machine's slot.
            int myindex = 0;
            if( m_bNetworked )
            {
                myindex = NetworkHandler.MyIndex;
            }

            if( m_playerRep[myindex].HasCollidable( other ) )
            {
                // Ignored unless this screen is on top of ScreenStorage.
                if( ScreenStorage.PeekScreen() == this )
                {
                    // Only the first landing counts; later contacts arrive with m_bLanded already
                    // true.
                    if( !m_bLanded )
                    {
                        m_bLanded = true;
                        SoundManager.AddSoundToPlay( m_cheers[RandomGen.GetRandInt( 0, m_cheers.Count )], 1f, 0f, 0 );
                        ExplodeAt( m_playerRep[myindex].GetDefaultPart().Position, 1f, 0f, true );
                        // Update also reads NetworkHandler.Ending and starts the ending when it is
                        // set.
                        NetworkHandler.Ending = true;
                        // m_bEnding may already be true if the ending was started earlier through
                        // NetworkHandler. In that case the running timer is kept.
                        if( !m_bEnding )
                        {
                            m_bEnding = true;
                            if( m_bNetworked )
                            {
                                // The networked timer is also stored on NetworkHandler, and Update
                                // copies it back into m_iEndtimer every frame.
                                NetworkHandler.EndTimer = END_TIME_NETWORKED;
                                m_iEndtimer = NetworkHandler.EndTimer;
                            }
                            else
                            {
                                m_iEndtimer = END_TIME_LOCAL;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets round state and rebuilds the world. OnRegainFocus calls this again on the same
        /// screen to restart, so every field set here is reinitialised for each round.
        /// </summary>
        private void Init( World sim, int worldCode, List<AvatarHandler> avatarHandler )
        {
            m_iSoundWaitTime = 0;

            m_LeftStick = TextureContainer.GetSprite( "images/buttons/leftStick", new Vector2(), 200 );
            m_AButton = TextureContainer.GetSprite( "images/buttons/A", new Vector2(), 200 );
            m_LeftStick.WidthScale = 70f;
            m_AButton.WidthScale = 50f;
            m_AButton.FlatColor = true;
            m_LeftStick.FlatColor = true;

            // Plays one of three tracks in rotation; the static counter wraps back to 0 after 2.
            switch( numMusic )
            {
                case 0:
                    Mp3MusicPlayer.Initialize( "composer/BeautifulSin", true, true );
                    break;
                case 1:
                    Mp3MusicPlayer.Initialize( "composer/NaturalPerception", true, true );
                    break;
                case 2:
                    Mp3MusicPlayer.Initialize( "composer/Subland", true, true );
                    break;
            }

            numMusic++;

            if( numMusic >= 3 )
            {
                numMusic -= 3;
            }


            m_fSavedAvgVel = 0;
            m_iSoundCountdown = 0;

            m_bEnding = false;
            m_bLanded = false;
            m_iEndtimer = 0;
            m_enabledObstacleIndexes = new List<int>();
            m_prevEnabledObstacleIndexes = new List<int>();
            m_enabledTargetIndexes = new List<int>();
            m_prevEnabledTargetIndexes = new List<int>();
            m_pauseMenu = null;

            m_AvatarHandlers = avatarHandler;

            // A single instance handler draws every target, and Draw takes its color from the
            // first remaining target.
            m_TargetInstanceHandler = new ShapeInstanceHandler( 0x00, new CylinderPrimitive( sim.Game.GraphicsDevice ) );

            m_TargetInstanceHandler.Color = new Color( 250, 224, 100, 100 );
            m_TargetInstanceHandler.InstancedTargetName = "HardwareInstancedTargets";

            m_iLevelID = worldCode;

            // Cached once here. Update clears it if the session is lost mid-round.
            if( !NetworkHandler.IsNetworked )
            {
                m_bNetworked = false;
            }
            else
            {
                m_bNetworked = true;
            }

            // Sprite centered on the screen. Draw moves it to the camera position every frame.
            m_sprCenter = TextureContainer.GetSprite( "images/whitesquare", SceneRenderer.GetScreenDim() / 2, 1 );

            // Change the camera
            m_sim = sim;

            m_sim.Game.Camera.Position = new Vector3( 0, START_HEIGHT, 0 );

            // Networked games reseed RandomGen before choosing spawn points. GenerateWorld reseeds
            // it again with the level code afterwards.
            if( m_bNetworked )
            {
                RandomGen.Init( );
            }

            // Create yourself

            m_playerRep = new List<AvatarDoll>( );
            // One slot per avatar handler. A null handler gets a null doll, so slot numbers line
            // up with m_AvatarHandlers and NetworkHandler.PlayerData.
            for( int i = 0; i < m_AvatarHandlers.Count; i++ )
            {
                if( m_AvatarHandlers[i] == null )
                {
                    m_playerRep.Add( null );
                }
                else
                {
                    // The camera position doubles as the spawn point. Each doll starts up to 20
                    // units off the axis in x and z at START_HEIGHT, and the camera is left at the
                    // last spawn.
                    m_sim.Game.Camera.Position = new Vector3( RandomGen.GetRand( -20f, 20f ), START_HEIGHT, RandomGen.GetRand( -20f, 20f ) );

                    m_playerRep.Add( new AvatarDoll( m_sim, m_sim.Game.Camera.Position, m_sim.Game ,m_AvatarHandlers[i], ControlManager.ActiveMenuIndex ) );

                    m_playerRep[i].GetDefaultPart( ).AngularDamping = 1;
                }
            }
            
            m_additionalRot = Matrix.Identity;

            m_shapes = new List<ShapeController>( );

            m_shapeMap = new Dictionary<Entity, ShapeController>( );

            m_entityIDs = new Dictionary<int, Entity>( );

            m_IDentities = new Dictionary<Entity, int>( );

            m_menu = new MenuContainer( );
            int myindex = 0;
            if( m_bNetworked )
            {
                myindex = NetworkHandler.MyIndex;
            }
            // One motion controller for each present doll. HandleInput forwards input to this menu
            // only while the local doll exists and has not landed.
            for( int i = 0; i < m_playerRep.Count; i++ )
            {
                if( m_playerRep[i] != null )
                {
                    m_menu.AddItem( new CharacterMotionController( this, m_playerRep[i], sim.Game ) );
                }
            }

            m_menu.SetRenderScale( );

            m_groundPrim = new CubePrimitive( m_sim.Game.GraphicsDevice );
            // The drawn ground is the physics ground box stretched 100 times in width and length,
            // with its height unchanged.
            m_groundMatrix = Matrix.CreateScale(((Box)m_sim.Ground).Width * 100, ((Box)m_sim.Ground).Height, ((Box)m_sim.Ground).Length * 100) * m_sim.Ground.WorldTransform;

            m_joints = new List<BaseJointController>();

            m_lastActiveIDs = new List<int>();

            if( m_bNetworked && !NetworkHandler.IsHost )
            {
                ShapeController.EntID = MAX_LEVELID;
            }

            m_obstacles = new List<Obstacle>();
            m_obstaclesSorted = new List<Obstacle>();
            m_targets = new List<Target>();
            // Must come after the dolls are created, because GenerateWorld gives every target the
            // local doll as its collision activator.
            GenerateWorld( worldCode );

            m_scoreString = new StringBuilder( "", 30 );
            m_scoreMultString = new StringBuilder( "", 30 );
            m_iScore = 0;
            m_scoreString.Remove( 0, m_scoreString.Length );
            m_scoreString.Append( m_scoreText );
            m_scoreString.Append( (int)m_iScore );


            m_point = new List<SoundEffect>();
            m_point.Add( SoundManager.GetSoundEffect( "sounds/powerup7" ) );
            m_hit = SoundManager.GetSoundEffect( "sounds/hit" );
            m_oof = new List<SoundEffect>();
            // Loads sounds/oof1 to oof7 into slots 0 to 6.
            for( int i = 0; i < 7; i++ )
            {
                m_oof.Add( SoundManager.GetSoundEffect( "sounds/oof" + ( m_oof.Count + 1 ).ToString() ) );
            }
            // With temp at 6, Count - temp runs from 1 to 7, so sounds/ooff1 to ooff7 fill slots 7
            // to 13. Update adds 7 to the index for non-male avatars to reach this second set.
            int temp = m_oof.Count - 1;
            for( int i = 0; i < 7; i++ )
            {
                m_oof.Add( SoundManager.GetSoundEffect( "sounds/ooff" + ( m_oof.Count - temp ).ToString() ) );
            }

            m_cheers = new List<SoundEffect>();
            // Five cheer variants, numbered 1 to 5 in the file names.
            for( int i = 0; i < 5; i++ )
            {
                m_cheers.Add( SoundManager.GetSoundEffect( "sounds/freesound/cheer/18666__soundauthor__curtain_call_16_" + ( m_cheers.Count + 1 ).ToString() ) );
            }

            // Landing is hooked only for a local doll. A player who starts without one spectates
            // and never triggers the ending by touch.
            if( m_playerRep[myindex] != null )
            {
                BEPUphysics.CollisionRuleManagement.CollisionRules.AddRule( m_sim.Ground, m_playerRep[myindex].GetDefaultPart(), BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase );
                m_sim.Ground.CollisionInformation.Events.InitialCollisionDetected += new BEPUphysics.Collidables.Events.InitialCollisionDetectedEventHandler<EntityCollidable>( InitialCollisionDetected );
            }

            m_iWatchingPlayer = myindex;
            // If you lost
            if( m_playerRep[myindex] == null )
            {
                // When the local doll is null, follow the first present player not marked
                // unimportant; failing that, follow any present player.
                for( int i = 0; i < m_playerRep.Count; i++ )
                {
                    if( m_playerRep[i] != null )
                    {
                        if( !NetworkHandler.PlayerData[i].isUnimportant )
                        {
                            m_iWatchingPlayer = i;
                            break;
                        }
                    }
                }
                // If there is no one still going
                if( m_iWatchingPlayer == myindex )
                {
                    for( int i = 0; i < m_playerRep.Count; i++ )
                    {
                        if( m_playerRep[i] != null )
                        {
                            m_iWatchingPlayer = i;
                            break;
                        }
                    }
                }
            }
            m_prevScoreMult = 0;

            // GenerateWorld sets IsLoading while it runs. It is cleared here once generation is
            // done, followed by one NetworkHandler.Update.
            if( NetworkHandler.IsNetworked )
            {
                NetworkHandler.IsLoading = false;
                NetworkHandler.Update( false );
            }

            m_TimerString = "";
            NetworkHandler.ResetCounterData();
            m_particleStreamer = new ParticleStreamers( START_HEIGHT, m_sim.Game.GraphicsDevice );

            
            // Picks a new color set for the ground, separate from the sets GenerateWorld used for
            // the walls.
            ColorScapes.ChangeSet();
            m_groundColor = ColorScapes.GetColor();

            m_scorePopups = new List<ScorePop>();

            m_networkedScoresString = "";
            m_prevScores = new List<int>();
            // Every slot starts at 0, so the first nonzero networked score triggers a scoreboard
            // rebuild.
            for( int i = 0; i < m_playerRep.Count; i++ )
            {
                m_prevScores.Add( 0 );
            }

            // The first firework comes 500 ms after the ending begins, then one every 500 ms.
            m_iNextExplodeSpawn = 500;
            m_iNumExplodeSpawn = 6;
            // Screen-space burst emitter. It fires only through SpawnExplode, at positions chosen
            // there.
            m_explodeEmitter = new ParticleEmitter( TextureContainer.GetImage( "images/particle" ),
                                              new Vector2( 0, 0 ),
                                              START_HEIGHT,
                                              true,
                                              true,
                                              Color.Red,
                                              Color.Orange,
                                              Color.Yellow,
                                              Color.Yellow,
                                              new Vector2( 0, 200 ),
                                              .1f,
                                              new Vector2( 0, 0 ),
                                              1000,
                                              1700,
                                              300,
                                              600,
                                              0,
                                              MathHelper.TwoPi,
                                              new Vector2( 0, 0 ),
                                              5,
                                              50,
                                              90,
                                              0,
                                              100 );

            // =========== Hardcode stuff fo the HUD ================================================================

            m_bgSprites = new List<SpriteInstance>();
            // Two HUD backing panels. Draw moves the second one each frame so it sits behind the
            // control hints.
            m_bgSprites.Add( TextureContainer.GetSprite( "images/menuBg2", SceneRenderer.GetCameraPosition() - new Vector2( SceneRenderer.GetScreenDim().X / 2 - 360, -210 ), 0 ) );
            m_bgSprites.Last().SurfaceScale = new Vector2( 570, 140 );
            m_bgSprites.Last().FlatColor = true;
            m_bgSprites.Last().Position = new Vector2( -SceneRenderer.GetScreenDim().X * 0.4f + m_bgSprites.Last().SurfaceScale.X / 2 - 15, 210 );

            m_bgSprites.Add( TextureContainer.GetSprite( "images/menuBg2", SceneRenderer.GetCameraPosition() - new Vector2( SceneRenderer.GetScreenDim().X / 2 - 360, -210 ), 0 ) );
            m_bgSprites.Last().SurfaceScale = new Vector2( 360, 120 );
            m_bgSprites.Last().FlatColor = true;
            m_bgSprites.Last().Position = new Vector2( -SceneRenderer.GetScreenDim().X * 0.4f + m_bgSprites.Last().SurfaceScale.X / 2 - 15, 210 );
            
            // =========== Hardcode stuff ends here. ================================================================

            GC.Collect();
        }

        /// <summary>
        /// Exposes the shared target handler that Draw uses for all targets.
        /// </summary>
        public ShapeInstanceHandler GetTargetInstanceHandler()
        {
            return m_TargetInstanceHandler;
        }

        /// <summary>
        /// Returns a zero vector, so Draw adds no shake to the camera position.
        /// </summary>
        public Vector3 GetCamShake( float speed )
        {
            return new Vector3( );
        }

        /// <summary>
        /// Above 90 units of speed, whenever RandomGen.GetRand(0,1) is below .3, the view widens by
        /// 0.25 radians per 75 units over 90. For example, at 165 the angle becomes PiOver4 + 0.25.
        /// On other frames the previous projection stays. At 90 or below, the view resets to
        /// PiOver4.
        /// </summary>
        public void SetCamFieldOfView( float speed )
        {
            speed = Math.Abs( speed );
            if( speed > 90 )
            {
                if( RandomGen.GetRand( 0, 1 ) < .3 )
                {
                    speed -= 90;
                    m_sim.Game.Camera.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView( MathHelper.PiOver4 + 0.25f * speed / 75f, SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y, 0.1f, 200000f );
                }
            }
            else
            {
                m_sim.Game.Camera.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView( MathHelper.PiOver4, SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y, 0.1f, 200000f );
            }
        }

        /// <summary>
        /// Places the camera behind the followed doll, draws the HUD, then draws dolls, walls,
        /// joints, ground, obstacles, targets, score popups and the streamer particles. World
        /// geometry is culled to a height band around the followed doll.
        /// </summary>
        public override void Draw( TimeTracker gameTime )
        {
            Profilehelper.StartTimer( ProfileTypes.PROF_DRAWOTHER );
            Profilehelper.StartTimer( ProfileTypes.PROF_DRAW1 );
            Camera cam = m_sim.Game.Camera;

            // Only networked play can spectate. There, the followed slot replaces myindex when the
            // local doll is gone, and the HUD is hidden.
            bool bSpectating = false;
            int myindex = 0;

            if( m_bNetworked )
            {
                myindex = NetworkHandler.MyIndex;
                if( m_playerRep[myindex] == null )
                {
                    myindex = m_iWatchingPlayer;
                    bSpectating = true;
                }
            }

            

            if( !bSpectating )
            {
                // HUD positions use a center-origin space, which is why half the screen size is
                // subtracted.
                Vector2 topLeftPos = new Vector2( SceneRenderer.GetScreenDim().X * 0.1f, SceneRenderer.GetScreenDim().Y * 0.1f + 30);
                topLeftPos -= SceneRenderer.GetScreenDim() / 2;
                SceneRenderer.DrawString( fonts.DesktopNormal, m_controlText, topLeftPos, Color.Black, 10f );
                m_LeftStick.Position = topLeftPos + new Vector2(0,25);
                m_LeftStick.Draw( gameTime );
                m_AButton.Position = topLeftPos + new Vector2( 110, 75 );
                m_AButton.Draw( gameTime );
                
                m_bgSprites[1].Position = topLeftPos + new Vector2( 140, 50 );
                
                for( int i = 0; i < m_bgSprites.Count; i++ )
                {
                    m_bgSprites[i].Draw( gameTime );
                }
            }

            // avgSpeed is the absolute vertical average velocity. The camera backs off along its
            // forward axis by half of max(25, 0.3 × speed); at speed 200 that is 30 units.
            float avgSpeed = Math.Abs(m_playerRep[myindex].GetAverageVel().Y);
            Vector3 camPos = m_playerRep[myindex].GetDefaultPart().Position + GetCamShake(avgSpeed) - cam.Forward * .5f * Math.Max(25, 30 * Math.Abs(avgSpeed)/100);
            cam.Position = camPos;


            SetCamFieldOfView(avgSpeed);
            // The first blur value falls from 1 at speeds up to 50 to a floor of 0.1. For example,
            // at 140 it is 1 - 90/180 = 0.5, and it hits 0.1 from about 212. The second value is
            // speed / 3000.
            SceneRenderer.SetRadialBlurOpt( Math.Max( 0.1f, 1f - ( Math.Max( 50, avgSpeed ) - 50 ) / 180f ), avgSpeed / 3000f );

            GeometricPrimitive.MoveLight( camPos );
            GeometricPrimitive.UpdateGlow( gameTime );
            if(m_pauseMenu != null)
            {
                m_pauseMenu.Draw( gameTime );
            }

            if( !bSpectating )
            {
                SceneRenderer.DrawString( fonts.CarbonSmall, m_scoreString, new Vector2( -SceneRenderer.GetScreenDim().X * 0.4f, 150 ), Color.Black, new Vector2( 1, 1 ), 100f );
                SceneRenderer.DrawString( fonts.CarbonSmall, m_scoreMultString, new Vector2( -SceneRenderer.GetScreenDim().X * 0.4f, 200 ), Color.Black, new Vector2( 1, 1 ), 100f );
                
            }
            m_sprCenter.Position = SceneRenderer.GetCameraPosition();

            // Only shown in networked play. Before the ending, both timers sit at 0, so the string
            // stays empty.
            if( m_iEndtimer <= END_TIME_NETWORKED && m_bNetworked )
            {
                if( m_iLastTimer / 1000 != m_iEndtimer / 1000 )
                {
                    m_TimerString = "Round ends in: " + ( m_iEndtimer / 1000).ToString() + " sec";
                }
                SceneRenderer.DrawStringCentered( fonts.DesktopNormal, m_TimerString, SceneRenderer.GetCameraPosition() - new Vector2( 0, 150 ), Color.Black, 100f );
            }
            // Saved after the check so the next frame can detect a change of whole second.
            m_iLastTimer = m_iEndtimer;

            #region Profiling NonMenu
            // Draw yourself

            for( int i = 0; i < m_playerRep.Count;i++ )
            {
                if( m_playerRep[i] != null )
                {
                    m_playerRep[i].Draw( gameTime );
                }
            }

            // Obstacles and walls are drawn from 1500 units below the followed doll to 100 above
            // it.
            float height = m_playerRep[myindex].GetDefaultPart( ).Position.Y;
            
            float higherBound = height + 100;
            float lowerBound = height - 1500;
            m_wallInstanceHandler.ClearList();
            // Walls overlapping the band are batched by color. The handler is flushed whenever the
            // next wall's color differs from the batch built so far.
            for( int i = 0; i < m_shapes.Count; i++ )
            {
                float maxY = m_shapes[i].GetDefaultPart().CollisionInformation.BoundingBox.Max.Y;
                float minY = m_shapes[i].GetDefaultPart( ).CollisionInformation.BoundingBox.Min.Y;
                if( minY <= higherBound && maxY > lowerBound )
                {
                    if( m_shapes[i].Color != m_wallInstanceHandler.Color && m_wallInstanceHandler.NumAdded() > 0 )
                    {
                        m_wallInstanceHandler.Draw( m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position, false );
                        m_wallInstanceHandler.ClearList();
                    }
                    m_wallInstanceHandler.Color = m_shapes[i].Color;
                    m_wallInstanceHandler.AddRegisteredShape( m_wallMatrices[i] );
                }
            }
            // Draws whatever the loop left batched.
            if( m_wallInstanceHandler.NumAdded() > 0 )
            {
                m_wallInstanceHandler.Draw( m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position, false );
                m_wallInstanceHandler.ClearList();
            }
            
            for( int i = 0; i < m_joints.Count; i++ )
            {
                m_joints[i].Draw( gameTime );
            }

            m_groundPrim.Draw( m_groundMatrix, m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_groundColor, m_sim.Game.Camera.Position );
            Profilehelper.EndTimer( ProfileTypes.PROF_DRAWOTHER );
            Profilehelper.StartTimer( ProfileTypes.PROF_DRAWOBS );
            #endregion


            ShapeInstanceHandler instanceHandle = null;

            // Walks the runs of m_obstacles that share an InstanceHandler, from the last run back
            // to the first. Example: handlers A, A, B, B, B give boundaries [2, 5], so the runs
            // are 0 to 1 and 2 to 4.
            for( int i = m_obstacleIndexes.Count - 1; i >= 0; i-- )
            {
                // itsEnd is the last index of run i and itsStart is the first. The first run
                // starts at 0.
                int itsEnd = m_obstacleIndexes[i] - 1;
                int itsStart = 0;
                if( i > 0 )
                {
                    itsStart = m_obstacleIndexes[i - 1];
                }

                // A run is used if either end lies in the band, or if its end is at or below the
                // doll's height while its start is above it.
                if( ( m_obstacles[itsEnd].Height <= higherBound && m_obstacles[itsEnd].Height > lowerBound )
                    || ( m_obstacles[itsStart].Height <= higherBound && m_obstacles[itsStart].Height > lowerBound )
                    || ( m_obstacles[itsEnd].Height <= height && m_obstacles[itsStart].Height > height ) ) //If range is relevant to your height
                {
                    // Before switching handlers, the previous run's batch is drawn and cleared, so
                    // each handler is flushed once per run it contributed to.
                    if( instanceHandle != null && instanceHandle.NumAdded() > 0 )
                    {
                        Profilehelper.StartTimer( ProfileTypes.PROF_DRAWOBS2 );
                        instanceHandle.Draw( m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position, false );
                        instanceHandle.ClearList();
                        Profilehelper.EndTimer( ProfileTypes.PROF_DRAWOBS2 );
                    }
                    // Inside a run, only obstacles whose own height is in the band are added.
                    instanceHandle = m_obstacles[itsStart].InstanceHandler;
                    for( int j = itsEnd; j >= itsStart; j-- )
                    {
                        if( m_obstacles[j].Height <= higherBound && m_obstacles[j].Height > lowerBound )
                        {
                            m_obstacles[j].AddToHandler();
                        }
                    }
                }
            }
            Profilehelper.StartTimer( ProfileTypes.PROF_DRAWOBS2 );
            // Flushes the last run's handler.
            if( instanceHandle != null )
            {
                instanceHandle.Draw( m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position, false );
                instanceHandle.ClearList();
            }
            Profilehelper.EndTimer( ProfileTypes.PROF_DRAWOBS2 );

            Profilehelper.EndTimer( ProfileTypes.PROF_DRAWOBS );

            Profilehelper.StartTimer( ProfileTypes.PROF_DRAWTRG );
            // All targets share one handler, colored from the first target's ScoreColor.
            instanceHandle = GetTargetInstanceHandler();


            if( m_targets.Count > 0 )
            {
                instanceHandle.Color = m_targets[0].ScoreColor;

                for( int i = 0; i < m_targets.Count; i++ )
                {
                    // Targets use a narrower band: up to 100 above the doll and down to 1000 below
                    // it.
                    if( m_targets[i].Height <= m_playerRep[myindex].GetDefaultPart().Position.Y + 100 && m_targets[i].Height > m_playerRep[myindex].GetDefaultPart().Position.Y - 1000 )
                    {
                        m_targets[i].AddToHandler();
                    }
                }

                if( instanceHandle.NumAdded() > 0 )
                {
                    instanceHandle.Draw( m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position, false );
                    instanceHandle.ClearList();
                }
            }

            for( int i = 0; i < m_scorePopups.Count; i++ )
            {
                m_scorePopups[i].Draw( gameTime );
            }

            // Stays empty in local play, since only the networked part of Update fills it.
            SceneRenderer.DrawString( fonts.CarbonLarge, m_networkedScoresString, new Vector2( 200, 100 ), Color.Black, 2000f );

            // The streamer is fed the followed doll's vertical velocity and position.
            m_particleStreamer.Draw( gameTime, m_playerRep[myindex].GetDefaultPart().LinearVelocity.Y, m_playerRep[myindex].GetDefaultPart().Position, m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, m_sim.Game.Camera.Position );

            Profilehelper.EndTimer( ProfileTypes.PROF_DRAWTRG );

            Profilehelper.EndTimer( ProfileTypes.PROF_DRAW1 );
        }


        /// <summary>
        /// While the pause menu is open, Start resumes play and any other input goes to the menu.
        /// Otherwise this steps the dolls when the simulation may run, handles steering or
        /// spectator switching, and opens the pause menu.
        /// </summary>
        public override void HandleInput( TimeTracker gameTime )
        {
            Profilehelper.StartTimer( ProfileTypes.PROF_HANDLEINPUT1 );
            if( m_pauseMenu != null )
            {
                
                if( ControlManager.PressedStart( ControlManager.ActiveMenuIndex ) )
                {
                    ResumeGame();
                }
                else
                {
                    m_pauseMenu.HandleInput( gameTime );
                }
            }
            else
            {
                Profilehelper.Enabled = true;
                // The simulation runs unless a present networked player has not loaded yet. Update
                // makes the same check every frame.
                m_sim.Game.UpdateSimuation = true;
                //Overall Updates
                if( m_bNetworked )
                {
                    for( int i = 0; i < NetworkHandler.PlayerData.Count; i++ )
                    {
                        if( NetworkHandler.PlayerData[i].playerID != null
                            && NetworkHandler.PlayerData[i].isLoaded == false
                            && m_playerRep[i] != null)
                        {
                            m_sim.Game.UpdateSimuation = false;
                        }
                    }
                }

                int myindex = 0;                
                if( m_bNetworked )
                {
                    myindex = NetworkHandler.MyIndex;
                }
                // In local play, the guide overlay pauses the simulation; networked play keeps
                // running.
                if( m_sim.Game.IsGuideVisible() && m_bNetworked == false )
                {
                    m_sim.Game.UpdateSimuation = false;
                }
                if( m_sim.Game.UpdateSimuation )
                {
                    for( int i = 0; i < m_playerRep.Count; i++ )
                    {
                        if( m_playerRep[i] != null )
                        {
                            m_playerRep[i].Update( gameTime );
                        }
                    }

                    // Steering only while the local doll exists and has not landed. Otherwise Left
                    // and Right switch the spectated player.
                    if( m_playerRep[myindex] != null && !m_bLanded )
                    {
                        m_menu.HandleInput( gameTime );
                    }
                    else
                    {
                        // Steps backwards with wraparound, skipping null or unimportant slots, and
                        // stops back at the starting slot if no other candidate exists.
                        if( ControlManager.PressedLeft( ControlManager.ActiveMenuIndex ) )
                        {
                            int startingpoint = m_iWatchingPlayer;
                            do
                            {
                                m_iWatchingPlayer--;
                                if( m_iWatchingPlayer < 0 )
                                {
                                    m_iWatchingPlayer = m_playerRep.Count - 1;
                                }
                            }
                            while( m_iWatchingPlayer != startingpoint && ( m_playerRep[m_iWatchingPlayer] == null || NetworkHandler.PlayerData[m_iWatchingPlayer].isUnimportant == true ) );
                            
                        }
                        // Same as Left but forwards, wrapping from the last slot to 0.
                        if( ControlManager.PressedRight( ControlManager.ActiveMenuIndex ) )
                        {
                            int startingpoint = m_iWatchingPlayer;
                            do
                            {
                                m_iWatchingPlayer++;
                                if( m_iWatchingPlayer >= m_playerRep.Count )
                                {
                                    m_iWatchingPlayer = 0;
                                }
                            }
                            while( m_iWatchingPlayer != startingpoint && ( m_playerRep[m_iWatchingPlayer] == null || NetworkHandler.PlayerData[m_iWatchingPlayer].isUnimportant == true ) );                            
   
                        }
                    }
                }                

                // Open a menu if you're hitting the menu
                if( ControlManager.PressedButton( ControlManager.ActiveMenuIndex, Buttons.Start )
                    || ( !m_bNetworked && !ControlManager.ControlConn( ControlManager.ActiveMenuIndex ) ) )
                {
                    // Opens on Start, or in local play when the active controller disconnects.
                    // Networked games keep simulating under the menu.
                    m_pauseMenu = new PauseSelectionMenu( this, m_sim, m_bNetworked );
                    if( !m_bNetworked )
                    {
                        m_sim.Game.UpdateSimuation = false;
                    }
                }
            }
            Profilehelper.EndTimer( ProfileTypes.PROF_HANDLEINPUT1 );
        }

        /// <summary>
        /// Casts a ray along the camera's forward axis and gives the first non-ground entity hit a
        /// random opaque color. The controller is found through m_shapeMap.
        /// </summary>
        public void SetColor()
        {
            RayCastResult result;
            if( m_sim.Space.RayCast( new Ray( m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward ), out result ) )
            {
                EntityCollidable collidable = result.HitObject as EntityCollidable;
                if( collidable.Entity != m_sim.Ground )
                {
                    m_shapeMap[collidable.Entity].ChangeColor( new Color( RandomGen.GetRandInt( 0, 255 ), RandomGen.GetRandInt( 0, 255 ), RandomGen.GetRandInt( 0, 255 ), 255 ) );
                }
            }

        }

        /// <summary>
        /// Builds one shape at pos, appends it to m_shapes and registers its entities in the three
        /// maps. Both branches register it the same way.
        /// </summary>
        public ShapeController GenerateBlock( Vector3 pos, ENT_TYPES entityType, bool isCreatedLocally )
        {
            ShapeController obj = null;
            switch( entityType )
            {
                case ENT_TYPES.CUBE: obj = new CubeObj( m_sim, pos, 2, 2, 2 ); break;
                case ENT_TYPES.CONE: obj = new ConeObj( m_sim, pos, 2, 2 ); break;
                case ENT_TYPES.CAPSULE: obj = new CapsuleObj( m_sim, pos, 2, 2 ); break;
                case ENT_TYPES.CYLINDER: obj = new CylinderObj( m_sim, pos, 2, 2 ); break;
                case ENT_TYPES.SPHERE: obj = new SphereObj( m_sim, pos, 2 ); break;
                // A DOLL block always uses the first avatar handler and the active controller
                // index.
                case ENT_TYPES.DOLL: obj = new AvatarDoll( m_sim, pos, m_sim.Game ,m_AvatarHandlers[0], ControlManager.ActiveMenuIndex ); break;
                case ENT_TYPES.WHEEL_SMALL: obj = new WheelSmall( m_sim, pos ); break;
                case ENT_TYPES.ROCKET: obj = new PropulsionRocketObj( m_sim, pos, .5f, 2 ); break;
            }

            m_shapes.Add( obj );

            if( isCreatedLocally )
            {
                obj.AddShapes( m_shapeMap, m_entityIDs, m_IDentities );
            }
            else
            {
                obj.AddShapes( m_shapeMap, m_entityIDs, m_IDentities );
            }

            return obj;
        }

        /// <summary>
        /// Advances the camera, pause menu, avatars, shapes and joints. It then scores hit targets,
        /// plays impact feedback, applies gravity, and enables nearby obstacles and targets. After
        /// that it syncs networked state, runs the end timer and invitations, and ages score
        /// popups.
        /// </summary>
        public override void Update( TimeTracker gameTime )
        {
            Profilehelper.StartTimer( ProfileTypes.PROF_UPDATE1 );
            World.Game.Camera.Update( gameTime );
            int myindex = 0;
            if( m_bNetworked )
            {
                myindex = NetworkHandler.MyIndex;
                // Marks this machine loaded on its first Update, which releases the waiting check
                // on the other peers.
                NetworkHandler.PlayerData[myindex].isLoaded = true;
            }
            #region Standard updates
            // Overall Updates

            if( m_pauseMenu != null )
            {
                m_pauseMenu.Update( gameTime );
            }

            // Networked play keeps simulating while the pause menu is open.
            if( m_pauseMenu == null || m_bNetworked )
            {
                m_sim.Game.UpdateSimuation = true;
                if( m_bNetworked )
                {
                    for( int i = 0; i < NetworkHandler.PlayerCount; i++ )
                    {
                        if( NetworkHandler.PlayerData[i].playerID != null
                            && NetworkHandler.PlayerData[i].isLoaded == false
                            && m_playerRep[i] != null )
                        {
                            m_sim.Game.UpdateSimuation = false;
                        }
                    }
                }
                if( m_sim.Game.IsGuideVisible() && m_bNetworked == false )
                {
                    m_sim.Game.UpdateSimuation = false;
                }
                if( m_sim.Game.UpdateSimuation )
                {
                    for( int i = 0; i < m_AvatarHandlers.Count; i++ )
                    {
                        if( m_AvatarHandlers[i] != null )
                        {
                            m_AvatarHandlers[i].Update( );
                        }
                    }
                    for( int i = 0; i < m_shapes.Count; i++ )
                    {
                        m_shapes[i].Update( gameTime );
                    }
                    for( int i = 0; i < m_joints.Count; i++ )
                    {
                        m_joints[i].Update( gameTime );
                    }

                    // Downward speed of the local doll, positive while falling. It stays 1 when
                    // there is no local doll.
                    float snapAvgVel = 1;
                    if( m_playerRep[myindex] != null )
                    {
                        snapAvgVel = -m_playerRep[myindex].GetAverageVel().Y;
                    }

                    if( m_bNetworked )
                    {
                        if( m_playerRep[myindex] != null )
                        {
                            // Cleared every frame, so the list sent out holds only this frame's
                            // target explosions.
                            NetworkHandler.PlayerData[myindex].ParticlesGen.Clear();
                        }                        
                    }

                    // Runs backwards so removing target i leaves the indexes still to visit
                    // unchanged.
                    for( int i = m_targets.Count - 1; i >= 0; i-- )
                    {
                        if( !m_targets[i].Enabled )
                        {
                            // Explosion pitch grows with the target's value: ScoreVal / 100.
                            ExplodeAt( m_targets[i].Position, 1, m_targets[i].ScoreVal  / 100f, true );
                            if( m_bNetworked )
                            {
                                NetworkHandler.PlayerData[myindex].ParticlesGen.Add( m_targets[i].Position );
                            }

                            // Rumble scales with ScoreVal / 100 and is capped at 0.3.
                            ControlManager.SetVibration( m_playerRep[myindex].LocalPlayerIndex, Math.Min( 0.3f, m_targets[i].ScoreVal / 100f ) );

                            // The score bonus is the target value times the speed multiplier. For
                            // example, 100 at speed 100 (multiplier 2.7) gives 270. The popup
                            // shows both the base value and the bonus.
                            int bonus = (int)( m_targets[i].ScoreVal * GetScoreMult(snapAvgVel) );
                            m_scorePopups.Add( new ScorePop( (int)m_targets[i].ScoreVal, bonus, new Vector2( -SceneRenderer.GetScreenDim().X * 0.4f + 100, 165 ), new Vector2( 2, 2 ) ) );

                            m_iScore += bonus;
                            
                            m_targets.RemoveAt( i );

                            m_scoreString.Remove( 0, m_scoreString.Length );
                            m_scoreString.Append( m_scoreText );
                            m_scoreString.Append( (int)m_iScore );

                            // Keeps m_prevEnabledTargetIndexes valid after the removal. Entries
                            // above i shift down by one, and the entry equal to i is dropped. For
                            // example, [3, 5, 7] with i = 5 becomes [3, 6].
                            for( int j = m_prevEnabledTargetIndexes.Count - 1; j >= 0; j-- )
                            {
                                if( m_prevEnabledTargetIndexes[j] > i )
                                {
                                    m_prevEnabledTargetIndexes[j]--;
                                }
                                else if( m_prevEnabledTargetIndexes[j] == i )
                                {
                                    m_prevEnabledTargetIndexes.Remove( i );
                                }
                            }
                        }                        
                    }

                    // The multiplier text is rebuilt only when the value changes.
                    float newScoreMult = GetScoreMult(snapAvgVel);
                    if( newScoreMult != m_prevScoreMult )
                    {
                        m_scoreMultString.Remove( 0, m_scoreMultString.Length );
                        m_scoreMultString.Append( m_scoreMultText );
                        m_scoreMultString.Append( GetScoreMult( snapAvgVel ) );
                    }

                    m_prevScoreMult = newScoreMult;

                    // A drop of more than 5 units in falling speed since the previous frame counts
                    // as a hit. The feedback plays 5 Update calls later, and no new hit is
                    // detected until then.
                    if( snapAvgVel + 5 < m_fLastAverageVel && m_iSoundCountdown == 0 )
                    {
                        m_iSoundCountdown = 5;
                        m_fSavedAvgVel = m_fLastAverageVel;
                    }
                    if( m_iSoundCountdown > 0 )
                    {
                        m_iSoundCountdown--;
                        if( m_iSoundCountdown == 0 )
                        {
                            SoundManager.AddSoundToPlay( m_hit, 1, 0, 0 );
                            float newpitch = .1f;
                            // Slots 0 to 6 hold the first grunt set; non-male avatars add 7 to use
                            // slots 7 to 13.
                            int rand = RandomGen.GetRandInt( 0, 7 );
                            if( m_AvatarHandlers[myindex] != null )
                            {
                                m_AvatarHandlers[myindex].RandomizeExpression();
                                if( m_AvatarHandlers[myindex].IsMale() == false )
                                {
                                    rand += 7;
                                }
                            }
                            // At most one grunt every 2000 ms, while the hit sound plays every
                            // time.
                            if( m_iSoundWaitTime <= 0 )
                            {
                                m_iSoundWaitTime = 2000;
                                SoundManager.AddSoundToPlay( m_oof[rand], 200, newpitch, 0 );
                            }
                            // Rumble is proportional to the speed lost. For example, going from
                            // 300 to 100 gives 200 / 100 × 2 = 4.
                            ControlManager.SetVibration( ControlManager.ActiveMenuIndex, ( Math.Abs( m_fSavedAvgVel - snapAvgVel ) / 100 ) * 2 );
                        }
                    }

                    // Decrements by the frame's elapsed milliseconds, so it keeps going negative
                    // between grunts.
                    m_iSoundWaitTime -= gameTime.ElapsedMilli;
                    m_fLastAverageVel = snapAvgVel;

                    snapAvgVel = Math.Max( 50f, snapAvgVel );

                    for( int i = 0; i < m_playerRep.Count; i++ )
                    {
                        if( m_playerRep[i] != null )
                        {
                            // Each doll gets a downward impulse of frame fraction × gravity /
                            // max(50, speed). Below speed 200, gravity is boosted by 2 -
                            // speed/200.
                            float gravity = 8000f;

                            float averageVel = -m_playerRep[i].GetAverageVel( ).Y;
                            if( averageVel < 200 )
                            {
                                // For example, at speed 100 the factor is 1.5, giving 12000. At 0
                                // the factor is 2, and a doll moving upwards gets more than 2.
                                gravity *= 2-averageVel/200;
                            }
                            // Clamped to 50 so the impulse stays bounded near zero speed. At speed
                            // 0, the impulse is fraction × 16000 / 50 = 320 × fraction.
                            averageVel = Math.Max( 50f, averageVel);

                            if( m_playerRep[i].GetCurled() )
                            {
                                // Holding the curl makes the doll fall faster.
                                gravity *= 1.8f;
                            }
                            m_playerRep[i].AddDownwardImpulse( gameTime.FractionOfSecond * gravity / averageVel );
                            m_playerRep[i].ApplyHorizFriction( gameTime );
                        }
                    }

                    // Enables a window of 40 sorted obstacles around each doll, from 20 below the
                    // closest index to 19 above it. Other players' windows are merged without
                    // duplicates.
                    m_enabledObstacleIndexes.Clear();
                    for( int i = 0; i < m_playerRep.Count; i++ ) // Go through all players
                    {
                        if( m_playerRep[i] != null )
                        {
                            int index = ClosestObstacleIndex( m_playerRep[i].GetDefaultPart().Position.Y ); // Found closest surface of each player
                            int searchRange = 20;
                            for(int j = index - searchRange;j < index + searchRange;j++) // Search surrounding surfaces
                            {
                                if(j >= 0 && j < m_obstaclesSorted.Count) // in bounds
                                {
                                    if(m_enabledObstacleIndexes.Contains(j) == false) // Not previously added by another player
                                    {
                                        m_enabledObstacleIndexes.Add(j);
                                    }
                                }
                            }
                        }
                    }
                    // Obstacles enabled last frame but outside every window now are disabled.
                    for( int i = 0; i < m_prevEnabledObstacleIndexes.Count; i++ ) // Disable all obstacles in the previous group
                    {
                        if(!m_enabledObstacleIndexes.Contains(m_prevEnabledObstacleIndexes[i])) // Not subsequently added by any player
                        {
                            m_obstaclesSorted[m_prevEnabledObstacleIndexes[i]].Enabled = false;
                        }
                    }
                    for( int i = 0; i < m_enabledObstacleIndexes.Count; i++ ) // Enable all current enabled obstacles
                    {
                        m_obstaclesSorted[m_enabledObstacleIndexes[i]].Enabled = true;
                    }
                    // After the swap, the previous set holds this frame's windows, and the other
                    // list is cleared at the start of the next frame.
                    List<int> temp = m_enabledObstacleIndexes; // Switch m_enabledObstacleIndexes and m_prevEnabledObstacleIndexes
                    m_enabledObstacleIndexes = m_prevEnabledObstacleIndexes;
                    m_prevEnabledObstacleIndexes = temp;

                    m_enabledTargetIndexes.Clear();
                    for( int i = 0; i < m_playerRep.Count; i++ ) // Go through all players
                    {
                        if( m_playerRep[i] != null )
                        {
                            int index = ClosestTargetIndex( m_playerRep[i].GetDefaultPart().Position.Y ); // Found closest target of each player
                            // Walks down to the first target whose height is below the doll by
                            // more than 10 units, stopping at index 0.
                            while( index > 0 && m_targets[index].Position.Y >= m_playerRep[i].GetDefaultPart().Position.Y - 10) // decrement until below the player (some threshold below)
                            {
                                index--;
                            }
                            // Then collects every target up to 20 units above the doll. Two dolls
                            // may add the same index more than once.
                            while( index < m_targets.Count && m_targets[index].Position.Y <= m_playerRep[i].GetDefaultPart().Position.Y + 20) // Increment until too far above the player
                            {
                                m_enabledTargetIndexes.Add( index );
                                index++;
                            }
                        }
                    }
                    // Targets that dropped out of every window are taken out of the space.
                    for( int i = 0; i < m_prevEnabledTargetIndexes.Count; i++ )
                    {
                        if( !m_enabledTargetIndexes.Contains( m_prevEnabledTargetIndexes[i] ) ) // not subsequently activated
                        {
                            m_targets[m_prevEnabledTargetIndexes[i]].InSpace = false;
                        }
                    }

                    for( int i = 0; i < m_enabledTargetIndexes.Count; i++ ) // Activate all current targets
                    {
                        // Targets entering a window are added with the local doll as their
                        // collision activator. With no local doll, they are not added.
                        if( !m_targets[m_enabledTargetIndexes[i]].InSpace && m_playerRep[myindex] != null )
                        {
                            m_targets[m_enabledTargetIndexes[i]].SetCollisionActivator( m_playerRep[myindex] );
                            m_targets[m_enabledTargetIndexes[i]].InSpace = true;
                        }
                    }
                    temp = m_enabledTargetIndexes; // Switch m_enabledTargets and m_prevEnabledTargets
                    m_enabledTargetIndexes = m_prevEnabledTargetIndexes;
                    m_prevEnabledTargetIndexes = temp;
                }
            }
            #endregion

            #region MPStuff
            // Publishes local input, landing state, score and doll properties, then updates the
            // session. Remote players' state is read back afterwards.
            if( m_bNetworked )
            {
                GameplayComponents.PlayerGameData data = NetworkHandler.PlayerData[myindex];
                data.isCurled = ControlManager.HoldingButton( ControlManager.ActiveMenuIndex, Buttons.A );
                data.stickInput = AvatarDoll.GetThumbStick( m_sim.Game.Camera );
                data.hasEnded = m_bLanded;
                data.score = (int)m_iScore;
                // Fail-safe to make sure you don't die
                if( m_playerRep[myindex] != null )
                {
                    // Only a present doll writes its physics state.
                    m_playerRep[myindex].WriteProperties( data );
                }
                NetworkHandler.Update( gameTime, false );
                // A lost session turns this into local play and opens an error screen.
                if( !NetworkHandler.IsNetworked)
                {
                    m_bNetworked = false;
                    new GenericErrScreen( ControlManager.ActiveMenuIndex, "You have been disconnected\nfrom the server.", m_sim.Game );
                    return;
                }
                else if( m_playerRep[myindex] == null && NetworkHandler.PlayerCount == 1 )
                {
                    // A spectator left alone in the session gets the same error screen.
                    new GenericErrScreen( ControlManager.ActiveMenuIndex, "You have been disconnected\nfrom the server.", m_sim.Game );
                    return;
                }
                else
                {
                    bool shouldUpdateScore = false;
                    for( int j = 0; j < m_playerRep.Count; j++ )
                    {
                        if( myindex != j && m_playerRep[j] != null)
                        {
                            // Remote dolls take their state from PlayerData, and their target
                            // explosions are replayed here.
                            m_playerRep[j].ReadProperties( NetworkHandler.PlayerData[j] );
                            for( int i = 0; i < NetworkHandler.PlayerData[j].ParticlesGen.Count; i++ )
                            {
                                float volume = 1;
                                if( m_playerRep[myindex] != null )
                                {
                                    // Volume falls linearly with distance from the local doll and
                                    // reaches 0 at 300 units. For example, 150 units gives 0.5. A
                                    // spectator hears every explosion at full volume.
                                    volume = Math.Max( 0, 1 - ( NetworkHandler.PlayerData[j].ParticlesGen[i] - m_playerRep[myindex].GetDefaultPart().Position ).Length() / 300f );
                                }
                                ExplodeAt( NetworkHandler.PlayerData[j].ParticlesGen[i], volume, 0, false );
                            }
                        }
                        // Any slot whose score differs from the last seen value triggers a
                        // scoreboard rebuild below.
                        if( m_playerRep[j] != null && NetworkHandler.PlayerData[j].score != m_prevScores[j] )
                        {
                            m_prevScores[j] = NetworkHandler.PlayerData[j].score;
                            shouldUpdateScore = true;

                        }
                    }
                    if( shouldUpdateScore )
                    {
                        m_networkedScoresString = "";
                        for( int i = 0; i < m_playerRep.Count; i++ )
                        {
                            if( m_playerRep[i] != null )
                            {
                                if( NetworkHandler.PlayerData[i].playerID != null )
                                {
                                    m_networkedScoresString += NetworkHandler.PlayerData[i].playerID.Gamertag + ": " + NetworkHandler.PlayerData[i].score + "\n";
                                }
                            }
                        }
                    }

                    // A slot whose playerID is gone loses its doll. If it was the followed slot,
                    // the camera moves on using the same fallback order as Init.
                    for( int i = 0; i < m_playerRep.Count; i++ )
                    {
                        if( m_playerRep[i] != null && NetworkHandler.PlayerData[i].playerID == null )
                        {
                            m_playerRep[i] = null;

                            if( m_iWatchingPlayer == i )
                            {
                                for( int j = 0; j < m_playerRep.Count; j++ )
                                {
                                    if( m_playerRep[j] != null )
                                    {
                                        if( !NetworkHandler.PlayerData[j].isUnimportant )
                                        {
                                            m_iWatchingPlayer = j;
                                            break;
                                        }
                                    }
                                }
                                // If there is no one still going
                                if( m_iWatchingPlayer == i )
                                {
                                    for( int j = 0; j < m_playerRep.Count; j++ )
                                    {
                                        if( m_playerRep[j] != null )
                                        {
                                            m_iWatchingPlayer = j;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The ending starts once NetworkHandler signals it or the session returns to
                    // the lobby.
                    if( !m_bEnding )
                    {
                        if( NetworkHandler.Ending || NetworkHandler.GetPureState() == NetworkSessionState.Lobby ) //this player can end a match
                        {
                            m_bEnding = true;
                            NetworkHandler.EndTimer = END_TIME_NETWORKED;
                        }
                    }
                    // The shared timer overrides the local one every networked frame.
                    m_iEndtimer = NetworkHandler.EndTimer;
                }
            }
            #endregion

            if( m_bEnding )
            {
                // The next burst is scheduled 500 ms after the previous due time rather than after
                // now, keeping a steady pace.
                m_iNextExplodeSpawn -= gameTime.ElapsedMilli;
                if( m_iNextExplodeSpawn < 0 )
                {
                    m_iNumExplodeSpawn--;
                    m_iNextExplodeSpawn += 500;
                    SpawnExplode();
                }
                m_iEndtimer -= gameTime.ElapsedMilli;
                if( m_bNetworked )
                {
                    // Only the host closes the round when the timer runs out. Any peer closes it
                    // when the session returns to the lobby.
                    if( ( m_iEndtimer <= 0 && NetworkHandler.IsHost ) || NetworkHandler.GetPureState() == NetworkSessionState.Lobby )
                    {
                        m_sim.Init( );
                        ScreenStorage.PopScreen( "" );
                        NetworkHandler.ResetLobbyState();
                        new LIVELobby( m_sim, new RandomPieceDrawer( m_sim.Game ), -1 ); 
                    }
                }
                else
                {
                    // Local play opens the end screen with the final score and the level code.
                    if( m_iEndtimer <= 0 )
                    {
                        new EndScreen( m_sim, (int)m_iScore, m_iLevelID );
                    }
                }
            }

            // Accepting an invite tears down this round and opens the lobby or a join-in-progress
            // screen, depending on the session state.
            if( NetworkHandler.IsInvited() && NetworkHandler.JoinInvitedSession() )
            {
                m_sim.Init( );
                ScreenStorage.PopScreen( "" );
                if( NetworkHandler.GetPureState() == NetworkSessionState.Lobby )
                {
                    new LIVELobby( m_sim, new RandomPieceDrawer( m_sim.Game ), -1 );
                }
                else
                {
                    new LIVEJoinInProgress( m_sim, new RandomPieceDrawer( m_sim.Game ) );
                }
            }

            #region Score Updates
            // Runs backwards so finished popups can be removed during the loop.
            for( int i = m_scorePopups.Count - 1; i >= 0; i-- )
            {
                m_scorePopups[i].Update( gameTime );
                if( !m_scorePopups[i].Active )
                {
                    m_scorePopups.RemoveAt( i );
                }
            }
            #endregion
            Profilehelper.EndTimer( ProfileTypes.PROF_UPDATE1 );
        }

        /// <summary>
        /// Emits 30 particles in two rings, 20 at radius 20 and 10 at radius 10. The sound is
        /// scaled by volume and skipped when volume is 0 or below.
        /// </summary>
        public void ExplodeAt( Vector3 v, float volume, float pitch, bool isSelf )
        {
            // Other players' explosions move down at 40 units; the local player's own explosions
            // use 100.
            if( !isSelf )
            {
                for( int i = 0; i < 20; i++ )
                {
                    Renderer3D.ParticleManager3D.GetParticle().Initialize( null, v, 2000, new Vector3( 20f * (float)Math.Sin( i / 20f * MathHelper.TwoPi ), -40f, 20f * (float)Math.Cos( i / 20f * MathHelper.TwoPi ) ), true, Color.Red, Color.Blue, 1, .1f, false, new Vector3() );
                }
                for( int i = 0; i < 10; i++ )
                {
                    Renderer3D.ParticleManager3D.GetParticle().Initialize( null, v, 2000, new Vector3( 10f * (float)Math.Sin( i / 10f * MathHelper.TwoPi ), -40f, 10f * (float)Math.Cos( i / 10f * MathHelper.TwoPi ) ), true, Color.Red, Color.Blue, 1.2f, .1f, false, new Vector3() );
                }
            }
            if( isSelf )
            {
                for( int i = 0; i < 20; i++ )
                {
                    Renderer3D.ParticleManager3D.GetParticle().Initialize( null, v, 2000, new Vector3( 20f * (float)Math.Sin( i / 20f * MathHelper.TwoPi ), -100f, 20f * (float)Math.Cos( i / 20f * MathHelper.TwoPi ) ), true, Color.Red, Color.Blue, 1, .1f, false, new Vector3() );
                }
                for( int i = 0; i < 10; i++ )
                {
                    Renderer3D.ParticleManager3D.GetParticle().Initialize( null, v, 2000, new Vector3( 10f * (float)Math.Sin( i / 10f * MathHelper.TwoPi ), -100f, 10f * (float)Math.Cos( i / 10f * MathHelper.TwoPi ) ), true, Color.Red, Color.Blue, 1.2f, .1f, false, new Vector3() );
                }
            }

            // The point sound always plays at 0.3 times the given volume.
            if( volume > 0 )
            {
                SoundManager.AddSoundToPlay( m_point[0], .3f * volume, pitch, 0 );
            }
        }

        /// <summary>
        /// Maps falling speed to a multiplier in steps of 0.1: (int)(10 + ((max(50, speed) - 30) /
        /// 20 × 10 - 10) × 0.7) / 10. Speeds up to 50 give 1.0; 100 gives (10 + 17.5) truncated to
        /// 27, so 2.7; 130 gives 3.8.
        /// </summary>
        public float GetScoreMult( float speed )
        {
            return ( (int)( 10 + ( ( Math.Max( 50, speed ) - 30 ) / 20 * 10 - 10 ) * 0.7f ) ) / 10f;
        }

        public World World
        {
            get
            {
                return m_sim;
            }
        }

        /// <summary>
        /// Narrows a range over m_obstaclesSorted until it is at most 2 wide, then returns its
        /// midpoint, which is an approximate index rather than an exact match. low moves up when
        /// height is above the middle entry, so the list is treated as rising in Height. An empty
        /// list gives (0 + -1) / 2 = 0.
        /// </summary>
        public int ClosestObstacleIndex( float height )
        {
            int low = 0;
            int high = m_obstaclesSorted.Count - 1;
            while( high - low > 2 )
            {
                int mid = ( low + high ) / 2;
                if( height > m_obstaclesSorted[mid].Height )
                    low = mid;
                else
                    high = mid;
            }
            return ( low + high ) / 2;
        }

        /// <summary>
        /// Same search over m_targets by Height. It also returns 0 for an empty list, which
        /// Update's bounded loops tolerate.
        /// </summary>
        public int ClosestTargetIndex( float height )
        {
            int low = 0;
            int high = m_targets.Count - 1;
            while( high - low > 2 )
            {
                int mid = ( low + high ) / 2;
                if( height > m_targets[mid].Height )
                    low = mid;
                else
                    high = mid;
            }
            return ( low + high ) / 2;
        }

        /// <summary>
        /// Builds 8 kinematic walls forming an octagon around the vertical axis for one section,
        /// all in one color. It records their draw matrices, then lets OuterWallStrategy add
        /// obstacles along the section.
        /// </summary>
        public void GenerateWalls( float startHeight, float endHeight )
        {
            Color color = ColorScapes.GetColor();
            for( int i = 0; i < 8; i++ )
            {
                CubeObj wall = (CubeObj)GenerateBlock( new Vector3( 0, 0, 0 ), GameScreen.ENT_TYPES.CUBE, true );
                wall.ScaleX( 600 );
                wall.ScaleY( startHeight - endHeight );
                wall.ScaleZ( 20 );
                // Each wall turns by (i + 1) eighths of a full turn about Y.
                wall.GetDefaultPart().OrientationMatrix = BEPUphysics.MathExtensions.Matrix3X3.CreateFromAxisAngle( new Vector3( 0, 1, 0 ), ( i + 1 ) / 8f * MathHelper.TwoPi );
                // Walls sit 300 units from the axis at angle i/8 of a turn, centered halfway
                // between the section's top and bottom.
                wall.GetDefaultPart().Position = 300 * new Vector3( (float)Math.Cos( MathHelper.TwoPi * i / 8 ), 0, (float)Math.Sin( MathHelper.TwoPi * i / 8 ) ) + new Vector3( 0, ( startHeight + endHeight ) / 2f, 0 );
                wall.GetDefaultPart().BecomeKinematic();
                wall.ChangeColor( color );
                // The same scale used for the physics box, applied to the wall's world transform,
                // so the instanced wall matches its collider.
                m_wallMatrices.Add( Matrix.CreateScale( 600, startHeight - endHeight, 20 ) * wall.GetDefaultPart().WorldTransform );
            }

            // Replaced for every section; Draw uses whichever handler was created last.
            m_wallInstanceHandler = new ShapeInstanceHandler( 0x00, new CubePrimitive( m_sim.Game.GraphicsDevice ) );

            OuterWallStrategy spawnStrat = new OuterWallStrategy();
            spawnStrat.GenerateObstaclePath( startHeight, endHeight, m_obstacles, this );

        }

        /// <summary>
        /// Seeds RandomGen with worldCode, then cuts the drop into sections from START_HEIGHT down
        /// to 0. Each section gets walls and a randomly chosen path strategy filling m_targets and
        /// m_obstacles. Afterwards, the height-sorted copy and the handler run boundaries are
        /// built.
        /// </summary>
        public void GenerateWorld(int worldCode)
        {
            RandomGen.Init( worldCode );
            List<Vector3> path = new List<Vector3>();
            List<Vector3> outerWall = new List<Vector3>();

            m_wallMatrices = new List<Matrix>();
            float startPos = START_HEIGHT;
            float endPos = 0;

            // A guide path from START_HEIGHT to 0 in vertical steps of 200 to 600 units, shared by
            // every strategy.
            GenerateWidePath( outerWall, startPos, endPos, 200, 600, 20, 200 );
            float currentPos = startPos;

            while( currentPos > endPos )
            {
                ColorScapes.ChangeSet();

                // Sections are 1600 to 2400 units tall, and the last one is clipped to what
                // remains. For example, at currentPos 1000 the section is exactly 1000.
                float sectionSize = Math.Min( currentPos - endPos, 2*RandomGen.GetRand( 800, 1200 ) );

                ColorScapes.ChangeSet();
                GenerateWalls( currentPos, currentPos - sectionSize );

                // Values 0 to 10 map to strategies. SporadicWall, Spiral, Wave, CoreAndSplit and ZigZag
                // each appear twice, so they are picked twice as often.
                int pathStrategy = RandomGen.GetRandInt( 0, 11);

                SpawnStrategy strategy;
                switch(pathStrategy)
                {
                    case 0: strategy = new SporadicWallStrategy(); break;
                    case 1: strategy = new OffsetCoresStrategy(); break;
                    case 2: strategy = new SporadicWallStrategy(); break;
                    case 3: strategy = new SpiralStrategy(); break;
                    case 4: strategy = new WaveStrategy(); break;
                    case 5: strategy = new CoreAndSplitStrategy(); break;
                    case 6: strategy = new ZigZagStrategy(); break;
                    case 7: strategy = new SpiralStrategy(); break;
                    case 8: strategy = new WaveStrategy(); break;
                    case 9: strategy = new CoreAndSplitStrategy(); break;
                    case 10: strategy = new ZigZagStrategy(); break;
                    default: strategy = new ZigZagStrategy(); break;
                }


                // Each strategy appends its targets and obstacles for the span from currentPos
                // down to the section bottom.
                strategy.Init();
                strategy.GeneratePath( outerWall, path, currentPos, currentPos - sectionSize, m_targets, m_sim, m_obstacles, this );
                int myindex = 0;
                if( m_bNetworked )
                {
                    if( NetworkHandler.IsNetworked )
                    {
                        // One session update per section while IsLoading is set.
                        NetworkHandler.IsLoading = true;
                        NetworkHandler.Update( false );
                    }
                    myindex = NetworkHandler.MyIndex;
                }
                // Targets are re-sorted after every section and all of them get the local doll as
                // activator again, so the list is sorted by the time Update searches it.
                m_targets.Sort( new TargetHeightComparer() );
                if( m_playerRep[myindex] != null )
                {
                    for( int j = 0; j < m_targets.Count; j++ )
                    {
                        m_targets[j].SetCollisionActivator( m_playerRep[myindex] );
                    }
                }
                currentPos -= sectionSize;
            }
            // A sorted copy for the activation search. m_obstacles keeps generation order for
            // Draw's handler runs.
            m_obstaclesSorted = new List<Obstacle>( m_obstacles );
            m_obstaclesSorted.Sort( new ObstacleHeightComparer() );
            m_obstacleIndexes = new List<int>();
            // Records each index where the InstanceHandler changes from the previous obstacle.
            for( int i = 1; i < m_obstacles.Count; i++ )
            {
                 if(m_obstacles[i-1].InstanceHandler != m_obstacles[i].InstanceHandler )
                 {
                     m_obstacleIndexes.Add( i );
                 }
            }
            // Closes the final run. With no obstacles, the list holds just 0.
            m_obstacleIndexes.Add( m_obstacles.Count );
        }


        /// <summary>
        /// Walks from startPos towards endPos in either direction, adding a point before each
        /// random vertical step. The final point is placed exactly at endPos.
        /// </summary>
        public void GenerateWidePath( List<Vector3> path, float startPos, float endPos, float startVertRange, float endVertRange, float startRadiusRange, float endRadiusRange )
        {

            // sign is -1 when descending, so the loop runs while vec.Y > endPos, or while vec.Y <
            // endPos when ascending.
            int sign = Math.Sign( endPos - startPos );
            Vector3 vec = new Vector3( 0, startPos, 0 );
            while( vec.Y*sign < endPos*sign )
            {
                path.Add( vec );
                vec.Y += sign * RandomGen.GetRand( startVertRange, endVertRange );
                float randAngle = RandomGen.GetRand( 0, MathHelper.TwoPi );
                vec += 0 * RandomGen.GetRand( startRadiusRange, endRadiusRange ) * new Vector3( (float)Math.Sin( randAngle ), 0, (float)Math.Cos( randAngle ) );
            }
            vec.Y = endPos;
            path.Add( vec );
            return;
        }

     
        /// <summary>
        /// Handles results from the pause or error flow. The two restarts rebuild this same screen
        /// with a new or the same level code; Exit or an error returns to the main menu.
        /// </summary>
        public override void OnRegainFocus(string applicatorInfo)
        {
            if(applicatorInfo.Equals("RestartRandom"))
            {
                m_sim.Init();
                RandomGen.Init();
                Init(m_sim, RandomGen.GetRandInt(0, GameScreen.MAX_LEVELID),m_AvatarHandlers);
            }
            else if(applicatorInfo.Equals("RestartSame"))
            {
                m_sim.Init();
                // Reseeding here does not change the layout, since GenerateWorld seeds with
                // m_iLevelID itself.
                RandomGen.Init(m_iLevelID);
                Init(m_sim, m_iLevelID,m_AvatarHandlers);
            }
            else if(applicatorInfo.Equals("Exit") || applicatorInfo.Equals("ErrorOccured") )
            {
                // Resets the simulation and leaves the session before the main menu is created.
                m_sim.Init();
                ScreenStorage.PopScreen( "" );
                if( m_bNetworked )
                {
                    NetworkHandler.Disconnect();
                }
                new MenuScreen( m_sim );
            }
            return;
        }

        /// <summary>
        /// Clearing the menu lets HandleInput and Update run the round again.
        /// </summary>
        public void ResumeGame()
        {
            m_pauseMenu = null;
        }

        public void SpawnExplode()
        {
            // A random screen position at least 50 pixels from each edge, shifted into the
            // center-origin HUD space, gets a 30-particle burst.
            m_explodeEmitter.Position = new Vector2( RandomGen.GetRand( 50, SceneRenderer.GetScreenDim().X - 50), RandomGen.GetRand( 50, SceneRenderer.GetScreenDim().Y - 50 ) ) - SceneRenderer.GetScreenDim()/2;
            m_explodeEmitter.CreateBurst( 30 );
        }


    }
}
