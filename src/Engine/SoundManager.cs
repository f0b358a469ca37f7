using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Loads sound effects once by asset name and plays the sounds queued during a frame.
/// </summary>
public static class SoundManager
{
    private class QueuedSound
    {
        public SoundEffect Sound;
        public float Volume;
        public float Pitch;
        public int TimeLeft;
    }

    private static ContentManager m_content;
    private static Dictionary<string, SoundEffect> m_sounds = new Dictionary<string, SoundEffect>();
    private static List<QueuedSound> m_queue = new List<QueuedSound>();

    public static void Initialize(ContentManager content)
    {
        m_content = content;
    }

    /// <summary>
    /// The sound stored as Content/asset.wav, loaded on first use.
    /// </summary>
    public static SoundEffect GetSoundEffect(string asset)
    {
        SoundEffect sound;
        if (!m_sounds.TryGetValue(asset, out sound))
        {
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(m_content.RootDirectory, asset + ".wav")))
                sound = SoundEffect.FromStream(stream);
            m_sounds.Add(asset, sound);
        }
        return sound;
    }

    /// <summary>
    /// Plays the sound timeOffset milliseconds from now. Volume is clamped to 0..1 and pitch to
    /// -1..1, the ranges a sound can be played at.
    /// </summary>
    public static void AddSoundToPlay(SoundEffect sound, float volume, float pitch, int timeOffset = 0)
    {
        m_queue.Add(new QueuedSound
        {
            Sound = sound,
            Volume = MathHelper.Clamp(volume, 0, 1),
            Pitch = MathHelper.Clamp(pitch, -1, 1),
            TimeLeft = timeOffset
        });
    }

    public static void Update(TimeTracker gameTime)
    {
        for (int i = m_queue.Count - 1; i >= 0; i--)
        {
            m_queue[i].TimeLeft -= gameTime.ElapsedMilli;
            if (m_queue[i].TimeLeft <= 0)
            {
                m_queue[i].Sound.Play(m_queue[i].Volume, m_queue[i].Pitch, 0);
                m_queue.RemoveAt(i);
            }
        }
    }
}
