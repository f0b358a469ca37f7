using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionTests.CollisionAlgorithms;
using BEPUphysics;

namespace AvatarFreeFall
{
    /// <summary>
    /// Contains commonly used BEPU Physics configurations.
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Applies default settings to the space.
        /// This uses discrete position updating, no angular momentum conservation and the basic angular integration,
        /// with a moderate solver iteration limit.
        /// </summary>
        /// <param name="space">Space to configure.</param>
        public static void ApplyDefaultSettings(Space space)
        {
            // These are static settings in BEPUphysics, so each preset changes every space, not
            // just the one passed in.
            BEPUphysics.Settings.MotionSettings.ConserveAngularMomentum = false;
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Discrete;
            BEPUphysics.Settings.MotionSettings.UseRk4AngularIntegration = false;
            //A particularly important and commonly used configuration
            BEPUphysics.Constraints.SolverSettings.DefaultMinimumIterations = 1;
            // The iteration limit is per space; only this line and the other presets' limit lines
            // touch the passed space.
            space.Solver.IterationLimit = 10;
            GeneralConvexPairTester.UseSimplexCaching = false;
            BEPUphysics.Settings.MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = false;
        }

        /// <summary>
        /// Enables angular momentum conservation and the higher quality angular integration.
        /// </summary>
        public static void ApplyRotationSettings() {
            // Only flips the two angular flags on; applying the default settings later turns them
            // back off.
            BEPUphysics.Settings.MotionSettings.ConserveAngularMomentum = true;
            BEPUphysics.Settings.MotionSettings.UseRk4AngularIntegration = true;
        }

        /// <summary>
        /// Unlike the super speedy preset, this leaves the iteration limit and simplex caching as
        /// they were.
        /// </summary>
        public static void ApplySemiSpeedySettings()
        {
            //A particularly important and commonly used configuration
            BEPUphysics.Constraints.SolverSettings.DefaultMinimumIterations = 0;
        }

        /// <summary>
        /// Improves speed at the cost of stability.
        /// </summary>
        /// <param name="space">Space to configure.</param>
        public static void ApplySuperSpeedySettings(Space space)
        {
            BEPUphysics.Constraints.SolverSettings.DefaultMinimumIterations = 0;
            space.Solver.IterationLimit = 5;
            // Simplex caching is turned back off only by ApplyDefaultSettings.
            GeneralConvexPairTester.UseSimplexCaching = true;
        }

        /// <summary>
        /// Some objects require more stability, so these settings improve the stability of non-static objects at the cost of some performance.
        /// </summary>
        /// <param name="space">Space to configure.</param>
        public static void ApplyMediumHighStabilitySettings(Space space)
        {
            // Continuous updating lowers tunnelling for fast objects at extra cost; this applies
            // to entities using the default mode.
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;


            //More iterations for more accurate constraint solving.
            BEPUphysics.Constraints.SolverSettings.DefaultMinimumIterations = 2;
            space.Solver.IterationLimit = 15;
           
        }

        /// <summary>
        /// Some objects require more stability, so these settings improve the stability of non-static objects at the cost of some performance.
        /// </summary>
        /// <param name="space">Space to configure.</param>
        public static void ApplyHighStabilitySettings(Space space)
        {
            // Calling this after the default settings overrides their discrete mode and low
            // iteration counts; calling the default settings afterwards undoes all of it.
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;

            //Extra expansion on continuous objects, also good for faster objects.
            BEPUphysics.Settings.MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = true;

            //More iterations for more accurate constraint solving.
            BEPUphysics.Constraints.SolverSettings.DefaultMinimumIterations = 5;

            space.Solver.IterationLimit = 50;
        }

    }
}
