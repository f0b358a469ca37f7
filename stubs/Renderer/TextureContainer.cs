// Stand-in for the rendering library the game draws through: textures, images and sprites,
// drawn by SceneRenderer as tinted rectangles of their images.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Loads textures by asset name and hands out images and sprites made from them.
    /// </summary>
    public static class TextureContainer
    {
        private static ContentManager m_content;
        private static Dictionary<string, SpriteImage> m_images = new Dictionary<string, SpriteImage>();

        /// <summary>
        /// Keeps the content manager the textures are loaded from. The device is not needed.
        /// </summary>
        public static void Initialize(GraphicsDevice d, ContentManager c)
        {
            m_content = c;
            m_images.Clear();
        }

        /// <summary>
        /// The texture stored under asset; its pixels can be read back with GetData.
        /// </summary>
        public static Texture2D GetTexture(string asset)
        {
            return m_content.Load<Texture2D>(asset);
        }

        /// <summary>
        /// The image of the whole texture stored under asset, made once and then shared.
        /// </summary>
        public static SpriteImage GetImage(string asset)
        {
            SpriteImage image;
            if (!m_images.TryGetValue(asset, out image))
            {
                image = new SpriteImage(GetTexture(asset));
                m_images.Add(asset, image);
            }
            return image;
        }

        /// <summary>
        /// A new sprite of the image stored under asset, centred on position, drawn at its
        /// image's pixel size.
        /// </summary>
        public static SpriteInstance GetSprite(string asset, Vector2 position, float depth = 0)
        {
            return new SpriteInstance(GetImage(asset), position, depth);
        }
    }

    /// <summary>
    /// An image a sprite shows: here always a whole texture.
    /// </summary>
    public class SpriteImage
    {
        internal SpriteImage(Texture2D texture)
        {
            Texture = texture;
        }

        internal Texture2D Texture { get; private set; }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width
        {
            get { return Texture.Width; }
        }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int Height
        {
            get { return Texture.Height; }
        }
    }

    /// <summary>
    /// One placed copy of an image. Draw queues it for the current frame only, so it must be
    /// called every frame the sprite should show.
    /// </summary>
    public class SpriteInstance
    {
        private SpriteImage m_image;

        internal SpriteInstance(SpriteImage image, Vector2 position, float depth)
        {
            m_image = image;
            Position = position;
            Depth = depth;
            SurfaceScale = new Vector2(image.Width, image.Height);
            Color = Color.White;
        }

        /// <summary>
        /// The centre, in scene units.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The drawn size in scene units; it starts at the image's pixel size.
        /// </summary>
        public Vector2 SurfaceScale { get; set; }

        /// <summary>
        /// Sets the drawn width, with the height following the image's aspect ratio.
        /// </summary>
        public float WidthScale
        {
            set { SurfaceScale = new Vector2(value, value * m_image.Height / m_image.Width); }
        }

        /// <summary>
        /// The tint the image is multiplied by; white leaves it as it is.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Marks a sprite as flat UI. The stand-in has no scene lighting or effects on sprites, so
        /// every sprite is drawn flat and the flag changes nothing.
        /// </summary>
        public bool FlatColor { get; set; }

        /// <summary>
        /// The depth it is drawn at: a higher depth is on top.
        /// </summary>
        public float Depth { get; private set; }

        public SpriteImage GetSpriteImage()
        {
            return m_image;
        }

        /// <summary>
        /// Queues the sprite on the scene renderer for this frame.
        /// </summary>
        public void Draw(TimeTracker t)
        {
            SceneRenderer.DrawTexture(m_image.Texture, Position, SurfaceScale, Color, Depth);
        }
    }
}
