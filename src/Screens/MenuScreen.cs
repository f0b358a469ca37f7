/*
 * Runs the title and main menu. Until a controller presses a button, it shows a title bar and a
 * "Press A" prompt. After that, ControlManager.ActiveMenuIndex is set, and input, update and
 * drawing pass to MainSelectionMenu. A RandomPieceDrawer animates the background in both states,
 * and Update swaps this screen for a lobby or join-in-progress screen when a network invitation is
 * joined.
 */
using BEPUphysics.MathExtensions;
using GameplayComponents;
using AvatarFreeFall;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using SpawnStrategies;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Renderer;
using Renderer3D;
using SelectionMenus;
using MusicPlayer;
using Primitives3D;
using RenderLibrary;

namespace Screens
{
    public class MenuScreen : Screen
    {
        MainSelectionMenu m_menuItems;
        World m_sim;
        RandomPieceDrawer m_pieceDrawer;
        SpriteInstance m_bg;
        SpriteInstance m_promptButton;
        SpriteInstance m_titleBar;
        SoundEffect m_selected;
        public MenuScreen(World world)
            : base(false, false, false)
        {
            // Menu music starts as soon as the screen is built.
            Mp3MusicPlayer.Initialize("audionautix/FO-NightRunner", true, false);
            m_sim = world;
            m_pieceDrawer = new RandomPieceDrawer(m_sim.Game);
            m_menuItems = new MainSelectionMenu(m_sim, m_pieceDrawer);
            m_bg = TextureContainer.GetSprite("images/menuBg", SceneRenderer.GetCameraPosition(), 0);
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim() * .9f;
            m_bg.FlatColor = true;
            m_promptButton = TextureContainer.GetSprite("images/buttonTex", SceneRenderer.GetCameraPosition() + new Vector2(0,100), 11);
            m_promptButton.FlatColor = true;
            m_titleBar = TextureContainer.GetSprite("images/titleBar", SceneRenderer.GetCameraPosition() - new Vector2(0, 100), 10);
            m_titleBar.FlatColor = true;
            m_selected = SoundManager.GetSoundEffect("sounds/selected");
        }

        public override void Draw(TimeTracker gameTime)
        {
            SceneRenderer.SetRadialBlurOpt(0, 0);
            m_bg.Draw(gameTime);
            // A negative ActiveMenuIndex means no controller has claimed the menu yet, so the
            // title and prompt are shown instead of the menu.
            if (ControlManager.ActiveMenuIndex >= 0)
                m_menuItems.Draw(gameTime);
            else
            {
                m_titleBar.Draw(gameTime);
                m_promptButton.Draw(gameTime);
                SceneRenderer.DrawStringCentered(fonts.SmallFont, "Press A to begin", SceneRenderer.GetCameraPosition()+new Vector2(0,100), Color.Black, 100);
                
            }
            m_pieceDrawer.Draw(gameTime);
        }
        public override void Update(TimeTracker gameTime)
        {
            if (ControlManager.ActiveMenuIndex >= 0)
                m_menuItems.Update(gameTime);
            m_pieceDrawer.Update(gameTime);
            // Invitations are acted on only once a controller is active, and && ensures
            // JoinInvitedSession runs only when IsInvited is true.
            if (ControlManager.ActiveMenuIndex >= 0 && GameplayComponents.NetworkHandler.IsInvited() && GameplayComponents.NetworkHandler.JoinInvitedSession())
            {
                m_sim.Init();
                // This screen is popped before the next one is built; a session still in the
                // Creating state leads to the lobby, any other state to the join-in-progress
                // screen, each with its own fresh piece drawer.
                ScreenStorage.PopScreen("");
                if (GameplayComponents.NetworkHandler.GetPureState() == NetworkSessionState.Creating)
                    new LIVELobby(m_sim, new RandomPieceDrawer(m_sim.Game), -1);
                else
                    new LIVEJoinInProgress(m_sim, new RandomPieceDrawer(m_sim.Game));
            }
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            if(ControlManager.ActiveMenuIndex >= 0)
                m_menuItems.HandleInput(gameTime);
            else if (ControlManager.DetectInput() >= 0)
            {
                // The first press loads save data, plays the selection sound and makes the
                // pressing controller active; DetectInput is queried a second time to get that
                // index.
                SaveManager.InitLoad();
                SoundManager.AddSoundToPlay(m_selected, 1f, 0f, 0);
                ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
            }
        }
    }
}
