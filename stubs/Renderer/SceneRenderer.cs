// Stand-in for the rendering library the game draws through: a plain 2-D scene renderer on
// MonoGame's SpriteBatch. Post effects (the radial blur) are not done.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    // The game's callers spell the name in lower case, so the warning about such names is off.
#pragma warning disable CS8981
    /// <summary>
    /// The sprite fonts the scene renderer can draw text with. Each one is loaded from the content
    /// asset "fonts/" + its name, except MENU (see SceneRenderer.Initialize).
    /// </summary>
    public enum fonts
#pragma warning restore CS8981
    {
        Modern,
        Banger,
        MENU,
        Menu,
        menuFont,
        BIG_MENU_FONT,
        SmallFont,
        VeraSerif,
        veraSerifBold,
        bebasNeueRegular,
        encodeSans32,
        DesktopNormal,
        CarbonSmall,
        CarbonLarge,
        Arial,
        grin
    }

    /// <summary>
    /// Draws the 2-D scene: sprites and text queued during a frame, in a space centred on the
    /// camera position with +Y pointing down. RenderScene draws the queue over whatever the screens
    /// drew in 3-D, lowest depth first, so a higher depth is on top; equal depths keep the order
    /// they were queued in.
    /// </summary>
    public static class SceneRenderer
    {
        private static GraphicsDevice m_device;
        private static SpriteBatch m_batch;
        private static Dictionary<fonts, SpriteFont> m_fonts = new Dictionary<fonts, SpriteFont>();
        private static List<KeyValuePair<float, Action>> m_queue = new List<KeyValuePair<float, Action>>();

        private static Vector2 m_cameraPosition;
        private static float m_cameraRotation;
        private static float m_cameraZoom = 1;

        /// <summary>
        /// Keeps the device and loads a SpriteFont for every member of fonts.
        /// </summary>
        public static void Initialize(GraphicsDevice d, ContentManager c)
        {
            m_device = d;
            m_batch = new SpriteBatch(d);
            m_fonts.Clear();
            foreach (fonts f in Enum.GetValues(typeof(fonts)))
            {
                // The content builder does not tell file names apart by case, so MENU cannot be
                // stored as "fonts/MENU" next to "fonts/Menu".
                string name = f == fonts.MENU ? "MENU_caps" : f.ToString();
                m_fonts.Add(f, c.Load<SpriteFont>("fonts/" + name));
            }
        }

        /// <summary>
        /// Moves the 3-D particles on by the frame time.
        /// </summary>
        public static void Update(TimeTracker t)
        {
            Renderer3D.ParticleManager3D.Update(t);
        }

        /// <summary>
        /// Opens a frame: empties the queue and sets the device up for the 3-D drawing that the
        /// screens do before RenderScene.
        /// </summary>
        public static void SetRendering()
        {
            m_queue.Clear();
            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Draws the 3-D particles, then the queued sprites and text by depth, and empties the queue.
        /// </summary>
        public static void RenderScene()
        {
            Renderer3D.ParticleManager3D.Draw(m_device);

            Begin(BlendState.AlphaBlend);
            foreach (KeyValuePair<float, Action> item in m_queue.OrderBy(item => item.Key))
            {
                item.Value();
            }
            m_batch.End();
            m_queue.Clear();
        }

        /// <summary>
        /// Closes the frame. The scene is drawn straight to the back buffer, so there is nothing
        /// left to do.
        /// </summary>
        public static void EndRendering()
        {
        }

        /// <summary>
        /// Centres the scene on pos, turned by rotation (radians) and scaled by zoom.
        /// </summary>
        public static void MoveCamera(Vector2 pos, float rotation, float zoom)
        {
            m_cameraPosition = pos;
            m_cameraRotation = rotation;
            m_cameraZoom = zoom;
        }

        public static Vector2 GetCameraPosition()
        {
            return m_cameraPosition;
        }

        /// <summary>
        /// The back buffer's size in pixels.
        /// </summary>
        public static Vector2 GetScreenDim()
        {
            return new Vector2(m_device.PresentationParameters.BackBufferWidth, m_device.PresentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Sets the radial blur. The stand-in draws no blur, so the values are not used.
        /// </summary>
        public static void SetRadialBlurOpt(float a, float b)
        {
        }

        /// <summary>
        /// Queues text with its top-left corner at pos.
        /// </summary>
        public static void DrawString(fonts f, string s, Vector2 pos, Color c, float depth = 0)
        {
            QueueText(f, s, pos, c, Vector2.One, 0, depth, false);
        }

        public static void DrawString(fonts f, string s, Vector2 pos, Color c, Vector2 scale, float depth)
        {
            QueueText(f, s, pos, c, scale, 0, depth, false);
        }

        public static void DrawString(fonts f, StringBuilder s, Vector2 pos, Color c, Vector2 scale, float depth)
        {
            QueueText(f, s.ToString(), pos, c, scale, 0, depth, false);
        }

        /// <summary>
        /// Queues text centred on pos.
        /// </summary>
        public static void DrawStringCentered(fonts f, string s, Vector2 pos, Color c, float depth = 0)
        {
            QueueText(f, s, pos, c, Vector2.One, 0, depth, true);
        }

        public static void DrawStringCentered(fonts f, string s, Vector2 pos, Color c, Vector2 scale, float depth = 0)
        {
            QueueText(f, s, pos, c, scale, 0, depth, true);
        }

        /// <summary>
        /// Queues text centred on pos and turned by rotation (radians) about its centre.
        /// </summary>
        public static void DrawStringCentered(fonts f, string s, Vector2 pos, Color c, Vector2 scale, float rotation, float depth)
        {
            QueueText(f, s, pos, c, scale, rotation, depth, true);
        }

        /// <summary>
        /// Queues a texture drawn at size (in scene units) and centred on pos.
        /// </summary>
        internal static void DrawTexture(Texture2D texture, Vector2 pos, Vector2 size, Color c, float depth)
        {
            Vector2 textureSize = new Vector2(texture.Width, texture.Height);
            m_queue.Add(new KeyValuePair<float, Action>(depth, () =>
                m_batch.Draw(texture, pos, null, c, 0, textureSize / 2, size / textureSize, SpriteEffects.None, 0)));
        }

        /// <summary>
        /// The sprite batch the scene is drawn with, for the 2-D particles.
        /// </summary>
        internal static SpriteBatch Batch
        {
            get { return m_batch; }
        }

        /// <summary>
        /// Begins the sprite batch in scene space: the camera position lands on the screen's centre.
        /// </summary>
        internal static void Begin(BlendState blend)
        {
            Matrix view = Matrix.CreateTranslation(-m_cameraPosition.X, -m_cameraPosition.Y, 0) *
                          Matrix.CreateRotationZ(-m_cameraRotation) *
                          Matrix.CreateScale(m_cameraZoom) *
                          Matrix.CreateTranslation(GetScreenDim().X / 2, GetScreenDim().Y / 2, 0);
            m_batch.Begin(SpriteSortMode.Deferred, blend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, view);
        }

        private static void QueueText(fonts f, string s, Vector2 pos, Color c, Vector2 scale, float rotation, float depth, bool centred)
        {
            SpriteFont font = m_fonts[f];
            Vector2 origin = centred ? font.MeasureString(s) / 2 : Vector2.Zero;
            m_queue.Add(new KeyValuePair<float, Action>(depth, () =>
                m_batch.DrawString(font, s, pos, c, rotation, origin, scale, SpriteEffects.None, 0)));
        }
    }
}
