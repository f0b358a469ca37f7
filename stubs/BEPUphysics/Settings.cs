// Stand-in for BEPUphysics v1 (over Jitter2): the 3x3 matrix, global settings, and the namespaces
// the game imports without using anything from them.

using Microsoft.Xna.Framework;

namespace BEPUphysics.MathExtensions
{
    /// <summary>
    /// A 3x3 rotation matrix with XNA's conventions (row vectors; Left is minus the first row,
    /// Up the second row, Forward minus the third row). It is the upper-left part of an XNA Matrix.
    /// </summary>
    public struct Matrix3X3
    {
        Matrix matrix;

        public Vector3 Left
        {
            get { return matrix.Left; }
            set { matrix.Left = value; }
        }

        public Vector3 Up
        {
            get { return matrix.Up; }
        }

        public Vector3 Forward
        {
            get { return matrix.Forward; }
            set { matrix.Forward = value; }
        }

        public static void CreateFromMatrix(ref Matrix matrix, out Matrix3X3 result)
        {
            result.matrix = new Matrix(
                matrix.M11, matrix.M12, matrix.M13, 0,
                matrix.M21, matrix.M22, matrix.M23, 0,
                matrix.M31, matrix.M32, matrix.M33, 0,
                0, 0, 0, 1);
        }

        public static Matrix3X3 CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Matrix3X3 result;
            result.matrix = Matrix.CreateFromAxisAngle(axis, angle);
            return result;
        }

        public static Matrix ToMatrix4X4(Matrix3X3 matrix)
        {
            Matrix result = matrix.matrix;
            result.M44 = 1;
            return result;
        }

        public static void Invert(ref Matrix3X3 matrix, out Matrix3X3 result)
        {
            result.matrix = Matrix.Invert(ToMatrix4X4(matrix));
        }

        public static Vector3 Transform(Vector3 v, Matrix3X3 matrix)
        {
            return Vector3.TransformNormal(v, matrix.matrix);
        }

        public static Matrix3X3 operator *(Matrix3X3 a, Matrix3X3 b)
        {
            Matrix3X3 result;
            result.matrix = ToMatrix4X4(a) * ToMatrix4X4(b);
            return result;
        }
    }
}

namespace BEPUphysics.Settings
{
    using BEPUphysics.PositionUpdating;

    /// <summary>
    /// How entities move. Jitter2 has no such switches (its nearest are per body), so these are
    /// only kept.
    /// </summary>
    public static class MotionSettings
    {
        public static bool ConserveAngularMomentum;
        public static bool UseRk4AngularIntegration;
        public static bool UseExtraExpansionForContinuousBoundingBoxes;
        public static PositionUpdateMode DefaultPositionUpdateMode = PositionUpdateMode.Discrete;
    }
}

namespace BEPUphysics.PositionUpdating
{
    /// <summary>
    /// Whether an entity's move each step is checked for passing through things.
    /// </summary>
    public enum PositionUpdateMode
    {
        Discrete,
        Passive,
        Continuous
    }
}

namespace BEPUphysics.CollisionTests.CollisionAlgorithms
{
    /// <summary>
    /// The general convex collision test. Jitter2 has no simplex caching switch, so it is only kept.
    /// </summary>
    public static class GeneralConvexPairTester
    {
        public static bool UseSimplexCaching;
    }
}

namespace BEPUphysics.DataStructures
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.Constraints.Collision
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.ObjectsInProgress
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.ConstraintSolver
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.OtherSolvers
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.Character
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace BEPUphysics.BroadPhaseEntries
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
