/*
 * Runs the lobby shown before a local game: it picks a level code, loads the avatar of the
 * controller that opened it, and draws a scene of instanced cylinders, a background strip, the
 * shared piece drawer, score labels and button prompts. Update advances the avatars and the piece
 * drawer, while Draw also advances joint phases that make each ready avatar sway. Start pops this
 * screen and opens the game with the chosen code and avatars, Y builds a code-change screen, X
 * opens purchase in trial mode, and Back returns to the main menu.
 */
using System;
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Avatar;
using Primitives3D;
using Renderer3D;
using AvatarFreeFall;

namespace Screens
{
    /// <summary>
    /// This screen sets up a local game on this console before
    /// launching it.
    /// </summary>
    public class LocalGameScreen : Screen
    {
        /// <summary>
        /// The world being used
        /// </summary>
        private AvatarFreeFall.World m_sim;

        /// <summary>
        /// The current level code
        /// </summary>
        private int levelCode;

        /// <summary>
        /// The background splash image
        /// </summary>
        SpriteInstance m_bg;

        /// <summary>
        /// The piece drawer
        /// </summary>
        RandomPieceDrawer m_pieceDrawer;

        /// <summary>
        /// The selection sound effect handle
        /// </summary>
        private SoundEffect m_selected;

        /// <summary>
        /// The players that are active in this game.
        /// </summary>
        private List<int> m_iActivePlayers;

        /// <summary>
        /// The avatars of the players
        /// </summary>
        private List<AvatarHandler> m_playerAvatars;

        /// <summary>
        /// The text used to indicate the user can join
        /// </summary>
        private List<String> m_joinText;

        /// <summary>
        /// The start text
        /// </summary>
        private String m_startText;


        /// <summary>
        /// The text to use to request that the user change the level code
        /// </summary>
        private String m_ChangeCodeText;

        /// <summary>
        /// A representation of the current level code
        /// </summary>
        private String m_curCodeText;

        /// <summary>
        /// The request that we purchase the game
        /// </summary>
        private String m_purchaseText;

        /// <summary>
        /// The view matrix
        /// </summary>
        private Matrix m_viewMatrix;

        /// <summary>
        /// The projection matrix
        /// </summary>
        private Matrix m_projMatrix;

        /// <summary>
        /// The camera position
        /// </summary>
        private Vector3 m_camPos;

        /// <summary>
        /// A list of joint animation phases.
        /// </summary>
        private List<float> m_jointModifiers;

        /// <summary>
        /// A list of angular velocities of the joints
        /// </summary>
        private List<float> m_jointSpeedMods;


        /// <summary>
        /// The shape instance handler
        /// </summary>
        ShapeInstanceHandler m_instanceHandler;

        /// <summary>
        /// The view matrix for the instances.
        /// </summary>
        Matrix m_instanceViewMatrix,m_instanceProjMatrix;
        /// <summary>
        /// Holds the same eye position used to build m_instanceViewMatrix and is passed with both
        /// instance matrices to the instanced draw.
        /// </summary>
        Vector3 m_instanceCamPos;

        /// <summary>
        /// A list of the score labels
        /// </summary>
        private List<String> m_scores;

        /// <summary>
        /// The purchase button
        /// </summary>
        SpriteInstance m_purchaseButton;

        /// <summary>
        /// The start game button
        /// </summary>
        SpriteInstance m_startGameButton;

         /// <summary>
        /// The change code button
        /// </summary>
        SpriteInstance m_changeCodeButton;

        /// <summary>
        /// As a local game, collects the relevant details, then creates the
        /// relevant gamescreen.
        /// </summary>
        public LocalGameScreen(AvatarFreeFall.World sim, RandomPieceDrawer pieceDrawer,int levelNum)
            :base(false,false,false)
        {


            // Setup
            CylinderPrimitive quadroCylinder = new CylinderPrimitive(sim.Game.GraphicsDevice, .2f, 1.0f);

            m_instanceHandler = new ShapeInstanceHandler(0, quadroCylinder);
            m_instanceHandler.Color = new Color(250,224,100,100);

            m_instanceHandler.InstancedTargetName = "HardwareInstancedTargets";
            // Starts as the all-zero default matrix and only its M44 grows, by 1 after each shape,
            // so adding it to a translation keeps the offset and gives M44 values of 1, 2, 3 and 4
            // for the four shapes.
            Matrix plotTransform = new Matrix();

            for (int i = 0; i < 4; i++)
            {
                // i/2 picks the column and i%2 the row, so the cylinders sit at x = -3, -3, 3, 3
                // and z = -2, 0.4, -2, 0.4, all at y = -3.
                m_instanceHandler.AddRegisteredShape(Matrix.CreateTranslation(-3+6*(i/2), -3.0f, -2+2.4f*(i%2)) + plotTransform);
                plotTransform.M44 += 1.0f;
            }


            m_instanceProjMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y, 0.1f, 10000.0f);
            m_instanceCamPos =new Vector3(0,7,0);
            // This camera is 7 units above the origin looking straight down, so Vector3.Forward
            // serves as the up direction; an up vector parallel to the view direction would leave
            // CreateLookAt without a valid orientation.
            m_instanceViewMatrix = Matrix.CreateLookAt(m_instanceCamPos, new Vector3(0, 0, 0), Vector3.Forward);






            m_jointSpeedMods=new List<float>();
            m_jointModifiers = new List<float>();
            // Ten joint phases start at random values between 0 and 5, each with its own speed
            // between 3 and 6, so the limbs driven by them sway out of step.
            for (int i = 0; i < 10; i++)
            {
                m_jointModifiers.Add(RandomGen.GetRand(0, 5));
                m_jointSpeedMods.Add(RandomGen.GetRand(3, 6));
            }

            m_selected = SoundManager.GetSoundEffect("sounds/selected");

            this.m_pieceDrawer=pieceDrawer;

            this.m_sim = sim;

            RandomGen.Init();

            // The random code is replaced whenever levelNum is 0 or more, so a negative levelNum
            // asks for a random level.
            levelCode = RandomGen.GetRandInt(0, GameScreen.MAX_LEVELID);
            if (levelNum >= 0)
                levelCode = levelNum;

            // The background strip is placed at the camera position, sized to 90% of the screen
            // width and 200 units high, then moved down by half the screen height less 150.
            m_bg = TextureContainer.GetSprite("images/menuBg",SceneRenderer.GetCameraPosition(),0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim()*0.9f;

            m_bg.SurfaceScale = new Vector2(m_bg.SurfaceScale.X, 200);

            m_bg.Position += new Vector2(0, SceneRenderer.GetScreenDim().Y / 2 - 150);
            m_bg.FlatColor = true;


            m_playerAvatars=new List<AvatarHandler>();
            // The controller that opened the menu is the only player added here, as both avatar
            // owner and active player.
            m_playerAvatars.Add(new AvatarHandler(ControlManager.ActiveMenuIndex));
            m_iActivePlayers = new List<int>();
            m_iActivePlayers.Add(ControlManager.ActiveMenuIndex);

            m_joinText=new List<string>();
            m_joinText.Add(Game1.GetPlayerName(ControlManager.ActiveMenuIndex));
            for(int i=0;i<3;i++)
                m_joinText.Add("Press A to Join");


            m_startText = "     - Begin Level";

            m_curCodeText="Current Level Code: "+levelCode;
            m_ChangeCodeText = "    - Change Level Code";
            m_purchaseText = "    - Purchase";


            // The avatar camera sits 13 units back on -Z looking at the origin with Y up, apart
            // from the overhead camera used for the cylinders.
            m_projMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y, 0.1f, 10000.0f);
            m_camPos = new Vector3(0,0,-13);
            m_viewMatrix = Matrix.CreateLookAt(m_camPos, new Vector3(0, 0, 0), Vector3.Up);


            m_scores = new List<string>();
            m_scores.Add("10 points");
            m_scores.Add("25 points");
            m_scores.Add("50 points");
            m_scores.Add("100 points");

            m_purchaseButton = TextureContainer.GetSprite("images/buttons/X", new Vector2(), 1000);
            m_startGameButton = TextureContainer.GetSprite("images/buttons/start", new Vector2(), 1001);
             m_changeCodeButton= TextureContainer.GetSprite("images/buttons/Y", new Vector2(), 1002);


            m_purchaseButton.FlatColor = true;
            m_purchaseButton.WidthScale = 35;

            m_startGameButton.FlatColor = true;
            m_startGameButton.WidthScale = 64;

            m_changeCodeButton.FlatColor = true;
            m_changeCodeButton.WidthScale = 35;


        }




        public override void Draw(TimeTracker gameTime)
        {

            GeometricPrimitive.UpdateGlow(gameTime);
            m_instanceHandler.Draw(m_instanceViewMatrix, m_instanceProjMatrix, m_instanceCamPos);

            m_bg.Draw(gameTime);


            m_pieceDrawer.Draw(gameTime);




            m_startGameButton.Position = new Vector2(-200, 215);
            m_startGameButton.Draw(gameTime);
            SceneRenderer.DrawString(fonts.Banger,m_startText,new Vector2(-200,200),Color.Black,100);


            m_changeCodeButton.Position = new Vector2(100, 245);
            m_changeCodeButton.Draw(gameTime);
            SceneRenderer.DrawString(fonts.Banger, m_ChangeCodeText, new Vector2(100, 230), Color.Black, 100);
            SceneRenderer.DrawString(fonts.Banger, m_curCodeText, new Vector2(100, 200), Color.Black, 100);







            for (int i = 0; i < m_scores.Count; i++)
            {
                // Labels use the same column and row split as the cylinders: i = 0 to 3 land at
                // (-330, -150), (-330, 50), (200, -150) and (200, 50).
                SceneRenderer.DrawString(fonts.Banger, m_scores[i], new Vector2(-330 + 530 * (i / 2), -150 + 200 * (i % 2)), Color.Black, 100);
            }



            // The purchase prompt is drawn only in trial mode, matching the X handler in
            // HandleInput, which checks the same flag.
            if (Game1.IsTrial)
            {
                m_purchaseButton.Position = new Vector2(-200, 245);
                m_purchaseButton.Draw(gameTime);
                SceneRenderer.DrawString(fonts.Banger, m_purchaseText, new Vector2(-200, 230), Color.Black, 100);

            }














            // Phases advance here in Draw, each by its speed times the frame's fraction of a
            // second.
            for (int i = 0; i < m_jointModifiers.Count; i++)
                m_jointModifiers[i] += gameTime.FractionOfSecond*m_jointSpeedMods[i];



            // Avatars that are not ready are skipped, while Update keeps calling their Update
            // every frame.
            for (int i = 0; i < m_playerAvatars.Count; i++)
                if (m_playerAvatars[i].IsReady)
                {

                    

                    // Eight joints sway about Z by up to 0.15 radians from the sines of phases 0
                    // to 7, and the pair fed by phases 0 and 1 are also offset by +1 and -1
                    // radian. The root is lowered by 0.4 times (height * 3 + 0.6), so a height of
                    // 1 gives y = -1.44.
                    m_playerAvatars[i].SetRotations(
                        Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity,
                        Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[6]))), Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[7]))),
                        Matrix.CreateRotationZ((float)(1 + 0.15 * Math.Sin(m_jointModifiers[0]))), Matrix.CreateRotationZ((float)(-1 + 0.15 * Math.Sin(m_jointModifiers[1]))),
                        Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[2]))), Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[3]))),
                        Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[4]))), Matrix.CreateRotationZ((float)(0.15 * Math.Sin(m_jointModifiers[5]))),

                        Matrix.Identity, Matrix.Identity, Matrix.Identity,
                        Vector3.Zero-new Vector3(0, m_playerAvatars[i].GetDescription().Height * 3 + 0.6f, 0) * 0.4f,0, 0.4f, Matrix.CreateRotationX(-0.6f));



                    m_playerAvatars[i].Draw(m_viewMatrix, m_projMatrix);
                }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The selection sound is queued before BeginGame, which pops this screen.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_selected, 1.0f, 0.0f);
                BeginGame();
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
            {
                new ChangeCodeOpts(m_pieceDrawer);


            }

            if (Game1.IsTrial && ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X))
            {
                m_sim.Game.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);


            }


            // Back pops this screen first, then builds a new menu screen with the same world.
            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
                new MenuScreen(m_sim);
            }
        }


        public override void OnRegainFocus(string applicatorInfo)
        {

            // Empty strings and the error marker leave the code alone. TryParse writes 0 to
            // levelCode when it fails, so the old code is saved and restored: "abc" keeps the old
            // code, while "42" sets it to 42 and refreshes the label.
            if (!applicatorInfo.Equals("ErrorOccured") && applicatorInfo.Length > 0)
            {
                int oldCode = levelCode;

                if (!Int32.TryParse(applicatorInfo, out levelCode))
                    levelCode = oldCode;
                m_curCodeText = "Current Level Code: " + levelCode;

            }
            


        }

        


        /// <summary>
        /// Launch the game after getting all the relevant players.
        /// </summary>
        public void BeginGame()
        {

            // This screen is popped before the game screen is built, and the game gets the same
            // avatar list object used here.
            ScreenStorage.PopScreen("");

            new GameScreen(m_sim, levelCode, m_playerAvatars);
        }

        /// <summary>
        /// Updates the avatar handler
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(TimeTracker gameTime)
        {
            // Each avatar's Update runs every frame, ready or not; the piece drawer advances here
            // and is drawn in Draw.
            for (int i = 0; i < m_playerAvatars.Count; i++)
            {
                m_playerAvatars[i].Update();
            }
            m_pieceDrawer.Update(gameTime);

        }


    }
}
