/*
 * Declares an enum of profiling slot identifiers for update, input, drawing and physics; PROF_FULL
 * is declared last, so its underlying value is the highest.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Screens;

namespace AvatarFreeFall
{
    public enum ProfileTypes
    {
        PROF_UPDATE1,
        PROF_HANDLEINPUT1,
        

        PROF_DRAW1,
        PROF_DRAWOBS,
        PROF_DRAWOBS2,
        
        PROF_DRAWTRG,
        PROF_DRAWOTHER,

        PROF_PHYSICS1,

      

        PROF_FULL
    };
}
