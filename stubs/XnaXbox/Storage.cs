// Stands in for XNA's Microsoft.Xna.Framework.Storage namespace, which MonoGame does not have.
// The game names it in using lines but uses none of its types (saves go through
// System.IO.IsolatedStorage), so it only needs to exist.

namespace Microsoft.Xna.Framework.Storage
{
    internal static class NamespacePlaceholder
    {
    }
}
