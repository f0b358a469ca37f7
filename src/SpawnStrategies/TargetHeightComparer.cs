using System.Collections.Generic;
using GameplayComponents;

namespace SpawnStrategies
{
    /// <summary>
    /// Compares a target to another target, class used for sorting our list of targets
    /// </summary>
    public class TargetHeightComparer: IComparer<Target>
    {
        #region interface
        /// <summary>
        /// Sorts targets by ascending Height; equal heights compare as 0, so their order is not
        /// kept.
        /// </summary>
        int IComparer<Target>.Compare(Target a, Target b)
        {
            if (a.Height > b.Height) { return 1; }
            if (a.Height < b.Height) { return -1; }
            return 0;
        }
        #endregion
    }
}
