/*
 * Shows a confirmation after trying to add a level code to the saved favorites. The constructor
 * attempts the save at once and picks the message from its result. Each frame, Draw renders a
 * button sprite, a background panel, the shared piece drawer and the message. Update only advances
 * the piece drawer, and pressing activate on the active menu index pops this screen.
 */
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
   public class SavedCodeConfirmation : Screen
   {
      RandomPieceDrawer m_pieceDrawer;

      SpriteInstance m_spr;
      string m_text;
      SpriteInstance m_bg;

      public SavedCodeConfirmation(int levelCode, RandomPieceDrawer pieceDrawer)
         : base(false, false, false)
      {
         m_pieceDrawer = pieceDrawer;
         m_spr = TextureContainer.GetSprite("images/buttonTex", SceneRenderer.GetCameraPosition(), 10f);
         m_spr.SurfaceScale *= new Vector2(1.3f, 1.0f);
         m_spr.FlatColor = true;

         m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0f);
         m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
         m_bg.FlatColor = true;

         // The default message assumes the save succeeded; it is replaced below when AddFavorite
         // reports that the code was already stored.
         m_text = "Level Code " + levelCode  + " added to favorites";

         if (!SaveCode(levelCode))
             m_text = "Level Code " + levelCode + " already in favorites";
      }

      /// <summary>
      /// Adds the code to the local storage, if it's not already
      /// there.  Returns true if it wasn't.
      /// </summary>
      public bool SaveCode(int codeToSave)
      {
         return AvatarFreeFall.SaveManager.AddFavorite(codeToSave);
      }

      public override void Draw(TimeTracker gameTime)
      {
         m_spr.Draw(gameTime);
         m_bg.Draw(gameTime);

         m_pieceDrawer.Draw(gameTime);

         // The text is centered on the button sprite, which was placed at the camera position when
         // the screen was built.
         SceneRenderer.DrawStringCentered(fonts.encodeSans32, m_text, m_spr.Position, Color.Black, 100f);
      }

      public override void HandleInput(TimeTracker gameTime)
      {
         if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
         {
            ScreenStorage.PopScreen("");
         }
      }

      public override void Update(TimeTracker gameTime)
      {
          m_pieceDrawer.Update(gameTime);
      }
   }
}
