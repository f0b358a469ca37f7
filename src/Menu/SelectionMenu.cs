/*
 * Keeps a vertical list of labelled items, each with a callback and a button sprite. HandleInput
 * moves the highlight with wrap-around and invokes the highlighted callback on activate, playing a
 * different sound for each key. Update drops the one purchase-only item once the game is no longer
 * a trial, and Draw stacks the buttons downward and enlarges the highlighted one. Subclasses add
 * items in their constructors and may draw extra content after the base list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Renderer;
using AvatarFreeFall;

namespace Menu
{
    /// <summary>
    /// This class allows for keyboard based vertical menu systems.  The 
    /// menu will render text with specific callbacks.
    /// </summary>
    public class SelectionMenu
    {
        /// <summary>
        /// m_text, m_actions and m_buttons stay the same length and order, and every add and remove
        /// touches all three, so one index picks a label, its callback and its sprite.
        /// </summary>
        private List<String> m_text;
        private List<ActionTaken> m_actions;
        private int m_iSelectedIndex;

        private List<SpriteInstance> m_buttons;

        private SoundEffect m_selected;
        private SoundEffect m_click1, m_click2;

        /// <summary>
        /// Index of the item to drop after purchase, or -1 for none; only the last item added with
        /// removeOnPurchase is remembered.
        /// </summary>
        private int m_iRemoveOnPurchase;

        public delegate void ActionTaken();

        public SelectionMenu()
        {
            m_text=new List<string>();
            m_actions=new List<ActionTaken>();
            m_buttons = new List<SpriteInstance>();

            m_selected = SoundManager.GetSoundEffect("sounds/selected");
            m_click1 = SoundManager.GetSoundEffect("sounds/click2");
            m_click2 = SoundManager.GetSoundEffect("sounds/click3");

            m_iRemoveOnPurchase = -1;

            Offset = new Vector2();
            Scale = 1.0f;
        }

        /// <summary>
        /// The offset to use when placing the menu
        /// </summary>
        public Vector2 Offset
        {
            get;
            set;
        }

        /// <summary>
        /// The amount to scale the menu by.
        /// </summary>
        public float Scale
        {
            get;
            set;
        }

        /// <summary>
        /// Adds an item
        /// </summary>
        public void AddItem(String text, ActionTaken action)
        {
            AddItem(text,action,false);
        }

        public int CurIndex
        {
            get
            {
                return m_iSelectedIndex;
            }
        }

        public void AddItem(String text, ActionTaken action,bool removeOnPurchase)
        {
            // Outside trial mode a purchase-only item is never added at all.
            if (!removeOnPurchase || Game1.IsTrial)
            {
                m_text.Add(text);
                m_actions.Add(action);

                m_buttons.Add(TextureContainer.GetSprite("images/buttonTex", new Vector2(), 100.0f));

                m_buttons.Last().FlatColor = true;
                if (removeOnPurchase)
                    m_iRemoveOnPurchase = m_buttons.Count - 1;
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {

            // Down and up are separate ifs, so both can act in one frame. With three items, down
            // from 2 wraps to 0 and up from 0 wraps to 2.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click2, 1.0f, 0.0f);
                m_iSelectedIndex++;
                if (m_iSelectedIndex >= m_text.Count)
                    m_iSelectedIndex = 0;
            } if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_click1, 1.0f, 0.0f);
                m_iSelectedIndex--;
                if (m_iSelectedIndex < 0)
                    m_iSelectedIndex = m_text.Count - 1;

            } if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                SoundManager.AddSoundToPlay(m_selected, 1.0f, 0.0f);
                // The callback list is indexed directly, so at least one item must exist before
                // activate is handled.
                m_actions[m_iSelectedIndex].Invoke();

            }

        }

        public void Update(TimeTracker gameTime)
        {
            if (m_iRemoveOnPurchase >= 0 && !Game1.IsTrial)
            {
                // The highlight goes back to 0 because the removed entry may be the highlighted
                // one or lie before it, which would shift the old index onto another item or past
                // the end.
                m_iSelectedIndex = 0;
                m_buttons.RemoveAt(m_iRemoveOnPurchase);
                m_text.RemoveAt(m_iRemoveOnPurchase);
                m_actions.RemoveAt(m_iRemoveOnPurchase);
                m_iRemoveOnPurchase = -1;
            }
        }


        /// <summary>
        /// Draws the Selection Menu
        /// </summary>
        public virtual void Draw(TimeTracker gameTime)
        {
            // Rows start at y = -100 and are 70 apart, scaled by Scale and shifted by Offset; with
            // Scale 1 and no Offset the third item (i = 2) sits at (0, 40).
            Vector2 SceneCorner=new Vector2(0,-100);
            const float diff=70;
            Vector2 vOffset=new Vector2();

            for (int i=0;i<m_text.Count;i++)
            {

                Vector2 vScale=new Vector2(0.7f,0.7f);

                if (i==m_iSelectedIndex)
                {
                    vScale = new Vector2(1, 1);
                }

                
                
                // The highlighted button is drawn at its image size times Scale, the others at 0.7
                // of that, and its label uses the same factor.
                m_buttons[i].SurfaceScale=Scale*vScale*new Vector2(m_buttons[i].GetSpriteImage().Width, m_buttons[i].GetSpriteImage().Height);
                m_buttons[i].Position=SceneCorner+Scale*vOffset+Offset;
                m_buttons[i].Draw(gameTime);
                SceneRenderer.DrawStringCentered(fonts.Modern, m_text[i], m_buttons[i].Position, Color.Black,Scale*vScale, 1000);


                vOffset.Y += diff;
            }

        }


    }
}
