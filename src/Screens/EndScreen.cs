/*
 * Shows the end-of-game screen. On construction it saves the score through SaveManager, turns off
 * the game's simulation updates, and builds a menu and a background animator that share one
 * RandomPieceDrawer. Each frame, Update advances the menu and the drifting background pieces,
 * HandleInput goes only to the menu, and Draw renders the menu, pieces, background sprite and
 * score text in that order. RandomPieceDrawer keeps three parallel lists holding each piece's
 * primitive, world matrix and color. It spawns a random shape every 100 ms around a camera that
 * slides along negative Z, drops pieces once they are more than 400 units away in Z, and tints a
 * large cylinder that fades between random colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using Renderer;
using GameplayComponents;
using BEPUphysics;
using AvatarFreeFall;
using Primitives3D;
using SelectionMenus;
using BEPUphysics.MathExtensions;

namespace Screens
{   
    public class EndScreen : Screen
    {
        EndSelectionMenu m_menu;
        SpriteInstance m_bg;


        RandomPieceDrawer m_pieceDrawer;
        string m_Score;

        /// <summary>
        /// The score is saved once, here, under the player name for ControlManager.ActiveMenuIndex
        /// and the given levelCode; setting UpdateSimuation false stops the game updating the world
        /// while this screen is up.
        /// </summary>
        public EndScreen(World sim, int score, int levelCode)
            : base(false, false, false)
        {
            SaveManager.AddScore(Game1.GetPlayerName(ControlManager.ActiveMenuIndex), levelCode, score);
            m_Score = "Final Score: " + score;
            sim.Game.UpdateSimuation = false;
            m_pieceDrawer = new RandomPieceDrawer(sim.Game);
            // The menu gets the same piece drawer that this screen updates and draws, so both work
            // on one set of pieces.
            m_menu = new EndSelectionMenu(sim,m_pieceDrawer,levelCode,score);
            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            // The background is centered on the camera and scaled to 90% of the screen dimensions.
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;
            
           
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_menu.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);
            m_bg.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.SmallFont, m_Score, SceneRenderer.GetCameraPosition() - new Vector2(0,200), Color.Black, 100);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            m_menu.HandleInput(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        { 
            m_menu.Update(gameTime); 
            m_pieceDrawer.Update(gameTime);
        }
    }

    public class RandomPieceDrawer
    {
        /// <summary>
        /// Milliseconds between spawns, measured against TimeTracker.ElapsedMilli.
        /// </summary>
        const int SPAWN_TIME = 100;
        /// <summary>
        /// Index i in m_prims, m_worldMatrices and m_colors describes one piece, so every add and
        /// remove must touch all three lists together.
        /// </summary>
        List<GeometricPrimitive> m_prims;
        int m_iTimer;
        Game1 m_game;
        List<Matrix> m_worldMatrices;
        List<Color> m_colors;
        Matrix m_viewMatrix;
        Matrix m_projMatrix;
        Vector3 m_camPos;

        /// <summary>
        /// The five shared shapes; m_prims holds references into this list rather than a new
        /// primitive per piece.
        /// </summary>
        List<GeometricPrimitive> m_primsLib;


        CylinderPrimitive m_wallCylinder;
        Color m_wallColor1;
        Color m_wallColor2;
        /// <summary>
        /// Blend weight from m_wallColor1 toward m_wallColor2, kept in 0..1 by Update.
        /// </summary>
        float m_colorChangePerc;
        Matrix m_wallMatrix;

        public RandomPieceDrawer(Game1 game)
        {
            m_game = game;
            m_prims = new List<GeometricPrimitive>();
            m_primsLib = new List<GeometricPrimitive>();
            m_primsLib.Add(new CubePrimitive(m_game.GraphicsDevice));
            m_primsLib.Add(new SpherePrimitive(m_game.GraphicsDevice));
            m_primsLib.Add(new ConePrimitive(m_game.GraphicsDevice));
            m_primsLib.Add(new CylinderPrimitive(m_game.GraphicsDevice));
            m_primsLib.Add(new PillPrimitive(m_game.GraphicsDevice));
            m_iTimer = SPAWN_TIME;
            // A 45 degree field of view with the screen's aspect ratio, near plane 0.1 and far
            // plane 10000.
            m_projMatrix = Matrix.CreatePerspectiveFieldOfView(
                     MathHelper.PiOver4,
                     SceneRenderer.GetScreenDim().X / SceneRenderer.GetScreenDim().Y,
                     .1f,
                    10000f);
            m_viewMatrix = Matrix.Identity;
            m_camPos = new Vector3(0,0,0);
            m_worldMatrices = new List<Matrix>();
            m_colors = new List<Color>();
            m_wallCylinder = new CylinderPrimitive(m_game.GraphicsDevice);
            m_wallColor1 = GenColor();
            m_wallColor2 = GenColor();
            m_colorChangePerc = 0;
            // Replaced with a camera-relative matrix on every Update.
            m_wallMatrix = Matrix.CreateScale(500, 500,1)*Matrix.CreateTranslation(0,0,500);
        }

        public Color GenColor()
        {
            return new Color(RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1));
        }

        public void Update(TimeTracker gameTime)
        {
            // Adding SPAWN_TIME back instead of resetting keeps the overshoot. With the timer at
            // 100 and 130 ms elapsed, it drops to -30, one piece spawns, and the timer resumes at
            // 70. At most one piece spawns per call.
            m_iTimer -= gameTime.ElapsedMilli;
            if(m_iTimer<0)
            {
                m_iTimer+= SPAWN_TIME;
                float angle = RandomGen.GetRand(0,MathHelper.TwoPi);
                Vector3 scales = new Vector3(RandomGen.GetRand(2,10), RandomGen.GetRand(2, 10), RandomGen.GetRand(2, 10));
                // Half the largest scale plus 5 to 15 units, e.g. scales (4, 9, 3) give 4.5 plus
                // the random term; the piece sits at that distance in the XY plane at the camera's
                // current Z.
                float distance = Math.Max(Math.Max(scales.X, scales.Y), scales.Z) / 2 + RandomGen.GetRand(5, 15);

                m_worldMatrices.Add( Matrix.CreateScale(scales) *
                    Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(0,MathHelper.TwoPi), RandomGen.GetRand(0,MathHelper.TwoPi),RandomGen.GetRand(0,MathHelper.TwoPi)) *
                                        Matrix.CreateTranslation(m_camPos + distance*new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0)));
                // The library holds five shapes, so this index must land in 0..4.
                int geom = RandomGen.GetRandInt(0,5);
                m_prims.Add(m_primsLib[geom]);
                m_colors.Add(new Color(RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1), RandomGen.GetRand(0, 1)));
            }
            // The camera moves toward negative Z by 50 times FractionOfSecond while looking back
            // at the origin, so spawned pieces fall behind it and recede into view.
            m_camPos.Z -= (gameTime.FractionOfSecond * 50);
            m_viewMatrix = Matrix.CreateLookAt(m_camPos, new Vector3(0,0,0), Vector3.Up);
            m_wallMatrix = Matrix.CreateScale(1500, 800, 1500) * Matrix.CreateTranslation(m_camPos + new Vector3(0, 0, 1200));
            // Pieces are appended in spawn order and the camera moves only one way in Z, so the
            // oldest are the farthest; removing from the front stops at the first piece within 400
            // units.
            while (m_worldMatrices.Count > 0 && Math.Abs(m_worldMatrices[0].Translation.Z - m_camPos.Z) > 400)
            {
                m_worldMatrices.RemoveAt(0);
                m_colors.RemoveAt(0);
                m_prims.RemoveAt(0);
            }
            // The blend advances by half of FractionOfSecond. Past 1, it keeps the remainder, the
            // target color becomes the start color, and a new random target is drawn.
            m_colorChangePerc += gameTime.FractionOfSecond/2;
            if(m_colorChangePerc>1)
            {
                m_colorChangePerc--;
                m_wallColor1 = m_wallColor2;
                m_wallColor2 = GenColor();
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            // The light follows the camera so pieces are lit from the viewer's side.
            GeometricPrimitive.MoveLight(m_camPos);
            for (int i = 0; i < m_prims.Count; ++i)
            {
                m_prims[i].Draw(m_worldMatrices[i], m_viewMatrix, m_projMatrix, m_colors[i], m_camPos);
            }
            // A linear blend of the two colors: at 0.25 the wall is 75% m_wallColor1 and 25%
            // m_wallColor2.
            m_wallCylinder.Draw(m_wallMatrix, m_viewMatrix, m_projMatrix, new Color(m_wallColor1.ToVector3()*(1-m_colorChangePerc) + m_wallColor2.ToVector3()*m_colorChangePerc), m_camPos);
        }
    }
}
