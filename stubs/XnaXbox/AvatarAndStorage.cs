// Stands in for the Xbox-only namespaces Microsoft.Xna.Framework.Avatar and
// Microsoft.Xna.Framework.Storage. The game names them in using lines but uses none of their types
// (XNA keeps its avatar types in GamerServices; saves go through System.IO.IsolatedStorage), so
// they only need to exist.

namespace Microsoft.Xna.Framework.Avatar
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    internal static class NamespacePlaceholder
    {
    }
}
