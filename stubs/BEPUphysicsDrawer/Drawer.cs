// Stand-in for the BEPU demo drawer (BEPUphysicsDrawer): the debug model and constraint drawers
// only keep what they are given (the game never calls their Update or Draw), and the text drawer
// draws with a SpriteBatch.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BEPUphysicsDrawer.Models
{
    /// <summary>
    /// Keeps the entities to show as debug models.
    /// </summary>
    public abstract class ModelDrawer
    {
        readonly List<object> displayed = new List<object>();

        protected ModelDrawer(Game game)
        {
        }

        public void Add(object objectToDisplay)
        {
            displayed.Add(objectToDisplay);
        }

        public void Remove(object objectToDisplay)
        {
            displayed.Remove(objectToDisplay);
        }

        public void Clear()
        {
            displayed.Clear();
        }

        public void Update()
        {
        }

        public void Draw(Matrix viewMatrix, Matrix projectionMatrix)
        {
        }
    }

    /// <summary>
    /// The model drawer for HiDef devices.
    /// </summary>
    public class InstancedModelDrawer : ModelDrawer
    {
        public InstancedModelDrawer(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// The model drawer for Reach devices.
    /// </summary>
    public class BruteModelDrawer : ModelDrawer
    {
        public BruteModelDrawer(Game game)
            : base(game)
        {
        }
    }
}

namespace BEPUphysicsDrawer.Lines
{
    /// <summary>
    /// The lines shown for one constraint.
    /// </summary>
    public abstract class LineDisplayObjectBase
    {
        public bool IsDrawing { get; set; }
    }

    /// <summary>
    /// Keeps the constraints to show as debug lines. It makes no line objects, so Add returns
    /// null, as it does for anything it cannot show.
    /// </summary>
    public class LineDrawer
    {
        readonly List<object> displayed = new List<object>();

        public LineDrawer(Game game)
        {
        }

        public LineDisplayObjectBase Add(object objectToDisplay)
        {
            displayed.Add(objectToDisplay);
            return null;
        }

        public void Clear()
        {
            displayed.Clear();
        }

        public void Update()
        {
        }

        public void Draw(Matrix viewMatrix, Matrix projectionMatrix)
        {
        }
    }
}

namespace BEPUphysicsDrawer.Font
{
    /// <summary>
    /// Draws text, or a label followed by a value, in one font and colour. It is called between
    /// the caller's SpriteBatch.Begin and End.
    /// </summary>
    public class TextDrawer
    {
        readonly SpriteBatch spriteBatch;
        readonly SpriteFont font;
        readonly Color color;

        public TextDrawer(SpriteBatch spriteBatch, SpriteFont font, Color color)
        {
            this.spriteBatch = spriteBatch;
            this.font = font;
            this.color = color;
        }

        public void Draw(string text, Vector2 position)
        {
            spriteBatch.DrawString(font, text, position, color);
        }

        public void Draw(string label, int value, Vector2 position)
        {
            Draw(label + value, position);
        }

        /// <summary>
        /// The value is shown with at most one decimal place.
        /// </summary>
        public void Draw(string label, double value, Vector2 position)
        {
            Draw(label + value.ToString("0.#"), position);
        }
    }
}
