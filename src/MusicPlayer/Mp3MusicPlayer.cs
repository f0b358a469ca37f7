using Microsoft.Xna.Framework.Audio;

namespace MusicPlayer
{
    /// <summary>
    /// Plays one music track at a time, paused while the Guide is open.
    /// </summary>
    public static class Mp3MusicPlayer
    {
        private static string m_songAsset;
        private static SoundEffectInstance m_song;

        /// <summary>
        /// Starts the track, looping if shouldReplay. A track that is already playing carries on
        /// unless forceReplay is set.
        /// </summary>
        public static void Initialize(string songAsset, bool shouldReplay, bool forceReplay)
        {
            if (!forceReplay && songAsset == m_songAsset)
                return;
            if (m_song != null)
                m_song.Stop();
            m_songAsset = songAsset;
            m_song = SoundManager.GetSoundEffect(songAsset).CreateInstance();
            m_song.IsLooped = shouldReplay;
            m_song.Play();
        }

        public static void Update(TimeTracker gameTime, bool guideVisible)
        {
            if (m_song == null)
                return;
            if (guideVisible && m_song.State == SoundState.Playing)
                m_song.Pause();
            else if (!guideVisible && m_song.State == SoundState.Paused)
                m_song.Resume();
        }
    }
}
