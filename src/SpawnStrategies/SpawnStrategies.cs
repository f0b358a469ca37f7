/*
 * Declares two strategy contracts. One is a plate strategy whose Init must precede GeneratePath,
 * since the shown implementations build their lists there. The other is an obstacle strategy that
 * fills obstacles around given points within a radius band.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameplayComponents;

using AvatarFreeFall;
using Microsoft.Xna.Framework.Graphics;
using Screens;


namespace SpawnStrategies
{
    public interface SpawnStrategy
    {
        void Init();

        void GeneratePath(List<Vector3> widePath, List<Vector3> platePoints,
            float startHeight, float endHeight,
            List<Target> targets, World sim, List<Obstacle> obstacles, GameScreen screen);
    }

    public interface ObstacleSpawnStrategy
    {
        void GenerateObstaclePath(List<Vector3> points, List<Obstacle> obstacles, GameScreen screen, float minCoreRadius, float maxCoreRadius);
    }
}
