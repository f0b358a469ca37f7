using System;

/// <summary>
/// The one generator every part of the game draws from. Init(seed) gives the same sequence for the
/// same level code, so shared codes and networked peers build the same shaft.
/// </summary>
public static class RandomGen
{
    private static Random m_random = new Random();

    /// <summary>
    /// Seeds from the clock.
    /// </summary>
    public static void Init()
    {
        m_random = new Random();
    }

    public static void Init(int seed)
    {
        m_random = new Random(seed);
    }

    /// <summary>
    /// A float from min up to max.
    /// </summary>
    public static float GetRand(float min, float max)
    {
        return min + (float)m_random.NextDouble() * (max - min);
    }

    /// <summary>
    /// An int from min up to, but not including, maxExclusive.
    /// </summary>
    public static int GetRandInt(int min, int maxExclusive)
    {
        return m_random.Next(min, maxExclusive);
    }
}
