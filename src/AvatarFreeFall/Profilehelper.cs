using System.Diagnostics;
using System.Text;

namespace AvatarFreeFall
{
    /// <summary>
    /// A stopwatch for each ProfileTypes slot, running only while Enabled. The pause menu shows
    /// the times GenerateOutput collects.
    /// </summary>
    public static class Profilehelper
    {
        private static Stopwatch[] m_timers;
        private static string m_output = "";

        public static bool Enabled { get; set; }

        public static void Init()
        {
            m_timers = new Stopwatch[(int)ProfileTypes.PROF_FULL];
            for (int i = 0; i < m_timers.Length; i++)
                m_timers[i] = new Stopwatch();
        }

        public static void StartTimer(ProfileTypes type)
        {
            if (Enabled)
                m_timers[(int)type].Start();
        }

        public static void EndTimer(ProfileTypes type)
        {
            if (Enabled)
                m_timers[(int)type].Stop();
        }

        /// <summary>
        /// Collects each slot's time since the last output as "slot: ms" lines, and restarts the
        /// count.
        /// </summary>
        public static void GenerateOutput()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < m_timers.Length; i++)
            {
                text.AppendLine((ProfileTypes)i + ": " + m_timers[i].ElapsedMilliseconds + " ms");
                m_timers[i].Reset();
            }
            m_output = text.ToString();
        }

        public static string GetOutput()
        {
            return m_output;
        }
    }
}
