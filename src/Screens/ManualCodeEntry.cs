/*
 * Lets the active menu controller type a numeric code of up to five characters on an on-screen
 * keypad: a three-by-three grid of 1 to 9, with a column below holding 0, Confirm and Cancel. The
 * selection lives in two cursors, and m_bIsFirstSel tells which one is active. HandleInput moves
 * the cursors and edits m_curCode, and Draw paints the active button lime. Confirm pops the screen
 * with the typed code, Cancel pops it with an empty string, and Update keeps the network handler
 * and piece animation running meanwhile.
 */
using System;
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Screens
{
    public class ManualCodeEntry : Screen
    {
        SpriteInstance m_bg;
        RandomPieceDrawer m_pieceDrawer;

        List<SpriteInstance> m_buttons;
        /// <summary>
        /// Labels for the grid buttons, parallel to m_buttons; index i holds the digit i + 1, so
        /// pressing index 4 appends "5".
        /// </summary>
        List<string> m_text;

        List<SpriteInstance> m_lowerButtons;
        List<string> m_lowerTexts;

        // m_bIsFirstSel == true: select an int
        // m_bIsFirstSel == false: could be "0", "confirm", or "cancel"
        bool m_bIsFirstSel = true;
        /// <summary>
        /// m_iFirstSel indexes the 1-9 grid row by row (row = index / 3, column = index % 3);
        /// m_iSecondSel indexes the lower column: 0 is the zero key, 1 is Confirm and 2 is Cancel.
        /// </summary>
        int m_iFirstSel = 0, m_iSecondSel = 0;
        /// <summary>
        /// Starts as "0", which acts as an empty placeholder: the first digit pressed replaces it
        /// rather than being appended.
        /// </summary>
        string m_curCode = "0";

        SoundEffect m_selected;
        SoundEffect m_click1, m_click2;


        public ManualCodeEntry(RandomPieceDrawer pieceDrawer)
            : base(false, false, false)
        {
            // The piece drawer comes from the caller rather than being created here.
            m_pieceDrawer = pieceDrawer;

            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;

            m_text = new List<string>();
            m_lowerTexts = new List<string>();
            m_buttons = new List<SpriteInstance>();
            m_lowerButtons = new List<SpriteInstance>();

            m_selected = SoundManager.GetSoundEffect("sounds/selected");
            m_click1 = SoundManager.GetSoundEffect("sounds/click2");
            m_click2 = SoundManager.GetSoundEffect("sounds/click3");

            //  Buttons for numbers
            for (int i = 0; i < 9; i++)
            {
                m_text.Add("" + (i + 1));
                // Grid spacing is 100 across and 70 down from (-100, -90); for example, i = 4
                // (label "5") sits at (0, -20), the centre of the grid.
                m_buttons.Add(TextureContainer.GetSprite("images/buttonTex", new Vector2(-100 + 100 * (i % 3), -90 + 70 * (i / 3)), 100));
                m_buttons[i].SurfaceScale = new Vector2(80, 80);
                m_buttons[i].FlatColor = true;
            }

            //  Buttons for zero/confirm/cancel
            for (int i = 0; i < 3; i++)
            {
                // The lower buttons continue the grid's 70-unit row spacing as rows 3 to 5 of the
                // centre column, at y = 120, 190 and 260.
                m_lowerButtons.Add(TextureContainer.GetSprite("images/buttonTex", new Vector2(0, -90 + 70 * (3 + i)), 100));
                if (i == 0)
                {
                    m_lowerButtons[i].SurfaceScale = new Vector2(80, 80);
                }
                else
                {
                    // Confirm and Cancel keep the sprite's own scale shrunk to 80 percent, instead
                    // of the fixed 80 by 80 used for the digit keys.
                    m_lowerButtons[i].SurfaceScale *= new Vector2(.8f, .8f);
                }

                m_lowerButtons[i].FlatColor = true;
            }

            m_lowerTexts.Add("0");
            m_lowerTexts.Add("Confirm");
            m_lowerTexts.Add("Cancel");
        }

        public override void Draw(TimeTracker gameTime)
        {
            //  Draw buttons for numbers
            for (int i = 0; i < m_buttons.Count; i++)
            {
                if (m_bIsFirstSel && m_iFirstSel == i)
                {
                    m_buttons[i].Color = Color.Lime;
                }
                else
                {
                    m_buttons[i].Color = Color.White;
                }

                // The current code is drawn centred above the keypad at (0, -150).
                SceneRenderer.DrawStringCentered(fonts.veraSerifBold, m_curCode, 
                    new Vector2(0, -150), Color.Black, 100.0f);
                m_buttons[i].Draw(gameTime);
                SceneRenderer.DrawStringCentered(fonts.veraSerifBold, m_text[i], 
                    m_buttons[i].Position, Color.Black, 200.0f);
            }

            //  Buttons for zero/confirm/cancel
            for (int i = 0; i < m_lowerButtons.Count; i++)
            {
                if (!m_bIsFirstSel && m_iSecondSel == i)
                {
                    m_lowerButtons[i].Color = Color.Lime;
                }
                else
                {
                    m_lowerButtons[i].Color = Color.White;
                }

                m_lowerButtons[i].Draw(gameTime);
                SceneRenderer.DrawStringCentered(fonts.veraSerifBold, m_lowerTexts[i],
                    m_lowerButtons[i].Position, Color.Black, 200.0f);
            }

            m_bg.Draw(gameTime);
            m_pieceDrawer.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click2, 1, 0, 0);

                // Down steps one row. Leaving the bottom grid row (index 9 or more, e.g. 7 + 3 =
                // 10) moves to the zero key, and stepping past Cancel wraps to the top-left grid
                // key.
                if (m_bIsFirstSel == true)
                {
                    m_iFirstSel += 3;
                    if (m_iFirstSel >= 9)
                    {
                        m_bIsFirstSel = false;
                        m_iSecondSel = 0;
                    }
                }
                else
                {
                    m_iSecondSel++;
                    if (m_iSecondSel > 2)
                    {
                        m_iFirstSel = 0;
                        m_bIsFirstSel = true;
                    }
                }
            }

            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click1, 1, 0, 0);

                // Up mirrors Down: leaving the top grid row goes to Cancel, and leaving the zero
                // key goes to the bottom-right grid key, index 8.
                if (m_bIsFirstSel == true)
                {
                    m_iFirstSel -= 3;
                    if (m_iFirstSel < 0)
                    {
                        m_bIsFirstSel = false;
                        m_iSecondSel = 2;
                    }
                }
                else
                {
                    m_iSecondSel--;
                    if (m_iSecondSel < 0)
                    {
                        m_iFirstSel = 8;
                        m_bIsFirstSel = true;
                    }
                }
            }

            //  only moved between the numbers
            else if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
            {
                if (m_bIsFirstSel == true)
                {
                    SoundManager.AddSoundToPlay(m_click1, 1, 0, 0);

                    m_iFirstSel--;
                    // Left wraps within a row: from 3 it goes to 2, whose column is 2, so 3 is
                    // added to give 5; from 0 it reaches -1 and becomes 2.
                    if (m_iFirstSel < 0 || (m_iFirstSel % 3) == 2)
                    {
                        m_iFirstSel += 3;
                    }
                }
            }
            else if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
            {
                if (m_bIsFirstSel == true)
                {
                    SoundManager.AddSoundToPlay(m_click2, 1, 0, 0);

                    m_iFirstSel++;
                    // Right wraps the same way: from 5 the index becomes 6, which is column 0, so
                    // it drops back to 3.
                    if ((m_iFirstSel % 3) == 0)
                    {
                        m_iFirstSel -= 3;
                    }
                }
            }

            // Activate is checked apart from the direction chain, so a move and a press in the
            // same frame are both applied, the move first.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_selected, 1, 0, 0);

                if (m_bIsFirstSel == true)
                {
                    // Codes stop growing at five characters; further digit presses only play the
                    // sound.
                    if (m_curCode.Length < 5)
                    {
                        if (m_curCode.Equals("0"))
                        {
                            m_curCode = m_text[m_iFirstSel];
                        }
                        else
                        {
                            m_curCode += m_text[m_iFirstSel];
                        }
                    }
                }

                else //do something with m_iSecondSel's value
                {
                    switch (m_iSecondSel)
                    {
                        case 0:
                            // Zero is not appended to the placeholder "0", so a code never gets a
                            // leading zero; from "3" it gives "30".
                            if (m_curCode.Length < 5 && !m_curCode.Equals("0"))
                            {
                                m_curCode += "0";
                            }
                            break;
                        case 1:
                            // ScreenStorage.PopScreen receives the entered code; if nothing was
                            // typed, the code is still "0".
                            ScreenStorage.PopScreen(m_curCode);
                            break;
                        default:
                            ScreenStorage.PopScreen("");
                            break;
                    }
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // The network handler is updated with false every frame while this screen is open.
            GameplayComponents.NetworkHandler.Update(gameTime, false);
            m_pieceDrawer.Update(gameTime);
        }
    }
}
