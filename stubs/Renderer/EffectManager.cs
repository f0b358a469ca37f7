// Stand-in for the rendering library the game draws through: the names of its effects.
namespace RenderLibrary
{
    /// <summary>
    /// Effects a ShapeInstanceHandler can be made with. The stand-in draws every shape with
    /// BasicEffect, so the value only has to exist.
    /// </summary>
    public static class EffectManager
    {
        /// <summary>
        /// The lit effect.
        /// </summary>
        public const byte LightingEffect = 1;
    }
}
