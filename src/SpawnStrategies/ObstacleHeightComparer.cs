using System.Collections.Generic;
using GameplayComponents;

namespace SpawnStrategies
{
    /// <summary>
    /// Compares an obstacle to another obstacle, class used for sorting our list of obstacles
    /// </summary>
    /// 
    public class ObstacleHeightComparer : IComparer<Obstacle>
    {
        #region interface
        /// <summary>
        /// Sorts obstacles by ascending Height; equal heights compare as 0, so their order is not
        /// kept.
        /// </summary>
        int IComparer<Obstacle>.Compare(Obstacle a, Obstacle b)
        {
            if (a.Height > b.Height) { return 1; }
            if (a.Height < b.Height) { return -1; }
            return 0;
        }
        #endregion
    }
}
