using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer;

namespace GameplayComponents
{
    /// <summary>
    /// This is a static class that generates a variety of color schemes.  The
    /// color schemes will be persistent over multiple calls, but the exact
    /// palet will differ based upon different calls to the
    /// ChangeSet function.
    /// </summary>
    public static class ColorScapes
    {

        /// <summary>
        /// The colors in the texture
        /// </summary>
        private static Color[] m_colors;

        /// <summary>
        /// The height of the file
        /// </summary>
        private static int height;

        /// <summary>
        /// The width of the file
        /// </summary>
        private static int width;

        /// <summary>
        /// The current active set
        /// </summary>
        private static int m_iActiveSet;

        /// <summary>
        /// A list of index orders
        /// </summary>
        private static List<int> indexOrder;

        /// <summary>
        /// The current index
        /// </summary>
        private static int m_iCurrentIndex;


        /// <summary>
        /// Initializes this static class
        /// </summary>
        public static void Init()
        {
            Texture2D tex = TextureContainer.GetTexture("images/ColorScapes");

            // The texture is read row by row. Each row is one palette and each column one colour
            // in it, so a colour sits at row * width + column.
            m_colors=new Color[tex.Height*tex.Width];

            height = tex.Height;
            width = tex.Width;

            tex.GetData<Color>(m_colors);

            m_iActiveSet = 0;
            m_iCurrentIndex = 0;

            indexOrder = new List<int>();

            // indexOrder starts as 0 to width - 1 in order, and ChangeSet reshuffles it.
            for (int i = 0; i < width; i++)
            {
                indexOrder.Add(i);
            }


        }


        /// <summary>
        /// Choose another color set
        /// </summary>
        public static void ChangeSet()
        {
            // A random row becomes the active palette, and the position resets so the next
            // GetColor returns that row's first column.
            m_iActiveSet = RandomGen.GetRandInt(0, height);
            m_iCurrentIndex = 0;
            indexOrder.Clear();
            // Inserting each index at a random position of the growing list shuffles 0 to width -
            // 1.
            for (int i = 0; i < width; i++)
                indexOrder.Insert(RandomGen.GetRandInt(0, indexOrder.Count), i);


        }

        public static Color GetColor()
        {
            // Each call returns the next colour of the active row in the shuffled order, and
            // starts that order again after width calls.
            return m_colors[m_iActiveSet * width + indexOrder[(m_iCurrentIndex++) % width]];
        }

        


    }
}
