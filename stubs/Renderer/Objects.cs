// Stand-in for the rendering library the game draws through: its Objects namespace. The game
// imports it (BasicObstacleStrategy.cs) but uses none of its types.
namespace Objects
{
}
