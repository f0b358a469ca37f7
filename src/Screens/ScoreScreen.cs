/*
 * Shows twenty locally saved high scores as a two-column grid of ten rows and lets the player move
 * a highlight through it. The constructor reads each save slot once into parallel lists, so the
 * slot, container sprite, level and text all share one index. Y removes this screen and the one
 * below it, then starts a local game on the selected level. X opens the challenge screen with that
 * slot's level and score, and B or Back pops this screen.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using AvatarFreeFall;

namespace Screens
{
    public class ScoreScreen : Screen
    {
        RandomPieceDrawer m_pieceDrawer;
        SpriteInstance m_bg;
        List<SpriteInstance> m_containers;

        List<string> m_scores;
        List<int> m_levelNums;

        int m_iSelIndex;
        World m_sim;

        string m_playLevel;
        string m_goBack;
        string m_challengeFriend;
        string m_scoresString;

        public ScoreScreen(World world,RandomPieceDrawer pieceDrawer)
            : base(false, false, false)
        {
            m_playLevel = "Y - Play selected Level";
            m_challengeFriend = "X - Challenge Friend";
            m_goBack = "B - Return to Main Menu";
            m_scoresString = "Local High Scores";

            m_sim = world;
            m_pieceDrawer = pieceDrawer;

            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;

            m_containers = new List<SpriteInstance>();
            m_scores = new List<string>();
            m_levelNums = new List<int>();

            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    // The index is x * 10 + y, with column x at x * 300 - 200 and row y at y * 45
                    // - 220 from the camera; slot 13 is column 1, row 3, at offset (100, -85) on
                    // layer 53.
                    m_containers.Add(TextureContainer.GetSprite("images/buttonTex", SceneRenderer.GetCameraPosition() + new Vector2(x * 300 - 200, y * 45 - 220), 40 + y + x * 10));

                    m_levelNums.Add(SaveManager.GetScoreLevel(y + x * 10));
                    m_scores.Add(SaveManager.GetScoreName(y + x * 10) + "\nLevel: " + m_levelNums.Last<int>() + "  Score: " + SaveManager.GetScoreScore(y + x * 10));
                    m_containers.Last<SpriteInstance>().FlatColor = true;
                    // Each container is shrunk to half its width and 0.6 of its height.
                    m_containers.Last<SpriteInstance>().SurfaceScale *= new Vector2(.5f, .6f);
                }
            }

            m_iSelIndex = 0;
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);
            for (int x = 0; x < m_containers.Count; x++)
            {
                // Every frame, the selected slot is tinted lime and every other slot is reset to
                // white.
                if (m_iSelIndex == x)
                    m_containers[x].Color = Color.Lime;
                else
                    m_containers[x].Color = Color.White;
                m_containers[x].Draw(gameTime);
                SceneRenderer.DrawString(fonts.MENU, m_scores[x], m_containers[x].Position - new Vector2(140, 30), Color.Black, new Vector2(.8f, .8f), 100);
            }

            SceneRenderer.DrawString(fonts.MENU, m_playLevel, new Vector2(-260, 210), Color.Black, 100);
            SceneRenderer.DrawString(fonts.MENU, m_challengeFriend, new Vector2(-260, 240), Color.Black, 100);
            SceneRenderer.DrawString(fonts.MENU, m_goBack, new Vector2(70, 210), Color.Black, 100);
            SceneRenderer.DrawStringCentered(fonts.BIG_MENU_FONT, m_scoresString, new Vector2(0, -275 + 15), Color.Black, new Vector2(.75f, .75f), 100);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The button checks are independent, so several buttons pressed in the same frame each
            // take effect, in this order.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
            }
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
            {
                ScreenStorage.PopScreen("");
                ScreenStorage.PopScreen("");
                new LocalGameScreen(m_sim, m_pieceDrawer, m_levelNums[m_iSelIndex]);
            }
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X))
            {
                // The score is read again from the save slot with the same index as the selection.
                new ChallengeFriendsScreen(m_pieceDrawer, m_levelNums[m_iSelIndex], SaveManager.GetScoreScore(m_iSelIndex), false, m_sim.Game);
            }
            // Up and down stay within a column: down wraps from 9 to 0 and from 19 to 10, and up
            // wraps from 0 to 9 and from 10 to 19.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iSelIndex++;
                if (m_iSelIndex == 10 || m_iSelIndex == 20)
                    m_iSelIndex -= 10;
            }
            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iSelIndex--;
                if (m_iSelIndex == -1 || m_iSelIndex == 9)
                    m_iSelIndex += 10;
            }
            // Left and right switch columns by adding or subtracting 10 modulo 20, so 3 goes to 13
            // and 13 goes back to 3.
            if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
            {
                m_iSelIndex += 10;
                if (m_iSelIndex >= 20)
                    m_iSelIndex -= 20;
            }
            if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
            {
                m_iSelIndex -= 10;
                if (m_iSelIndex < 0)
                    m_iSelIndex += 20;
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_pieceDrawer.Update(gameTime);
        }
    }
}
