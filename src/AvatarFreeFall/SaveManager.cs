/*
 * Keeps the player's favorite level codes, a fixed table of twenty high scores and two play
 * counters in static lists, and writes them all to one binary file in isolated storage. InitLoad
 * must run first: it creates the lists and then either reads the file through LoadState or seeds
 * the table with random entries. AddFavorite and AddScore change the lists and then write
 * everything back through SaveData and SaveState. LoadState reads the fields in the same order
 * that SaveState writes them.
 */
#region Using statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO.IsolatedStorage;
using System.IO;
#endregion
namespace AvatarFreeFall
{
    public static class SaveManager
    {
        /// <summary>
        /// Favorite level codes, newest first; AddFavorite rejects duplicates.
        /// </summary>
        static List<int> m_favorites;

        /// <summary>
        /// These three lists run in parallel: index i in each describes the same high score entry.
        /// Every insert and removal touches all three, so they stay aligned at twenty entries.
        /// </summary>
        static List<string> m_highScoresNames;
        static List<int> m_highScoreLevels;
        static List<int> m_highScoreScores;

        public static int NumGamesPlayed = 0;
        /// <summary>
        /// Holds the value of NumGamesPlayed the last time the vote flag was raised. It is saved
        /// with NumGamesPlayed, so the interval survives restarts.
        /// </summary>
        public static int LastShownVoteAd = 0;
        /// <summary>
        /// This flag is not saved, so it reads false after every InitLoad until AddScore raises it.
        /// </summary>
        public static bool ShowVoteAd = false;

        public static void InitLoad()
        {
            m_favorites = new List<int>();
            m_highScoreLevels = new List<int>();
            m_highScoreScores = new List<int>();
            m_highScoresNames = new List<string>();

            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            BinaryReader reader = null;

            // The counters are reset before loading, so a file written without them leaves both at
            // zero.
            NumGamesPlayed = 0;
            LastShownVoteAd = 0;
            ShowVoteAd = false;

            {
                if (storage.FileExists("AvatarWithoutAChuteSave"))
                {
                    reader = new BinaryReader(storage.OpenFile(
                        "AvatarWithoutAChuteSave", FileMode.Open, FileAccess.Read));

                    try
                    {
                        LoadState(reader);
                    }
                    finally
                    {
                        // Closing in finally releases the file even when a short or corrupt file
                        // makes LoadState throw; the exception still propagates.
                        reader.Close();
                    }
                }
                else
                {
                    // With no save file yet, the table is filled with twenty placeholder entries
                    // so every index from 0 to 19 exists for the getters and for SaveState.
                    // Sorting and then reversing leaves the scores in descending order, which
                    // AddScore relies on to find its insertion point.
                    for (int i = 0; i < 20; ++i)
                    {
                        m_highScoreLevels.Add(RandomGen.GetRandInt(1, 10000));
                        m_highScoresNames.Add("BravonoGames");
                        m_highScoreScores.Add(RandomGen.GetRandInt(1000, 10000));
                        m_highScoreScores.Sort();
                        m_highScoreScores.Reverse();
                    }
                }
            }
        }
        /// <summary>
        /// Puts levelCode at the front and saves. Returns false without saving when the code is
        /// already present.
        /// </summary>
        public static bool AddFavorite(int levelCode)
        {
            if (m_favorites.Contains(levelCode))
            {
                return false;
            }
            m_favorites.Insert(0, levelCode);
            SaveData();
            return true;
        }
        /// <summary>
        /// Counts a game and updates the vote flag. It then inserts the score above the first entry
        /// it strictly beats and drops the last entry, so the table stays at twenty. Example: with
        /// scores 9000, 5000 and so on, a score of 6000 goes in at index 1, while a score equal to
        /// an entry goes below it. It saves either way and returns whether the score entered the
        /// table.
        /// </summary>
        public static bool AddScore(string name, int level, int score)
        {
            NumGamesPlayed++;
            // The flag rises once more than twenty games have passed since LastShownVoteAd; for
            // example, with LastShownVoteAd at 0 it rises on the 21st game. Once true it stays
            // true, and LastShownVoteAd then follows every game.
            if (NumGamesPlayed > LastShownVoteAd + 20 || ShowVoteAd)
            {
                ShowVoteAd = true;
                LastShownVoteAd = NumGamesPlayed;
            }
            for (int i = 0; i < m_highScoreScores.Count; ++i)
            {
                if (score > m_highScoreScores[i])
                {
                    m_highScoreScores.Insert(i, score);
                    m_highScoreLevels.Insert(i, level);
                    m_highScoresNames.Insert(i, name);

                    m_highScoreScores.RemoveAt(m_highScoreScores.Count - 1);
                    m_highScoresNames.RemoveAt(m_highScoresNames.Count - 1);
                    m_highScoreLevels.RemoveAt(m_highScoreLevels.Count - 1);
                    SaveData();
                    return true;
                }
            }
            SaveData();
            return false;
        }
        /// <summary>
        /// Writes the whole state on each call, so a change to the lists reaches the disk only on
        /// the next call.
        /// </summary>
        public static void SaveData()
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

            BinaryWriter writer = new BinaryWriter(storage.OpenFile(
                "AvatarWithoutAChuteSave", FileMode.OpenOrCreate, FileAccess.Write));

            SaveState(writer);

            writer.Close();
        }
        public static string GetScoreName(int i)
        {
            return m_highScoresNames[i];
        }
        public static int GetScoreLevel(int i)
        {
            return m_highScoreLevels[i];
        }
        public static int GetScoreScore(int i)
        {
            return m_highScoreScores[i];
        }
        /// <summary>
        /// Reads the fields in exactly SaveState's order. A file whose version is 1 or lower has no
        /// counters, so those stay at zero. Exactly twenty score records are read, each as name,
        /// score, level.
        /// </summary>
        static void LoadState(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            if (version > 1)
            {
                NumGamesPlayed = reader.ReadInt32();
                LastShownVoteAd = reader.ReadInt32();
            }
            int size = reader.ReadInt32();
            for (int i = 0; i < size; ++i)
            {
                m_favorites.Add(reader.ReadInt32());
            }

            for (int i = 0; i < 20; ++i)
            {
                m_highScoresNames.Add(reader.ReadString());
                m_highScoreScores.Add(reader.ReadInt32());
                m_highScoreLevels.Add(reader.ReadInt32());
            }
        }
        static void SaveState(BinaryWriter writer)
        {
            // LoadState reads the two counters that follow only when this value is above 1.
            writer.Write(2); // version number
            writer.Write(NumGamesPlayed);
            writer.Write(LastShownVoteAd);
            writer.Write(m_favorites.Count);
            for (int i = 0; i < m_favorites.Count; ++i)
            {
                writer.Write(m_favorites[i]);
            }

            // Requires the table to hold at least twenty entries, which InitLoad and AddScore
            // maintain.
            for (int i = 0; i < 20; ++i)
            {
                writer.Write(m_highScoresNames[i]);
                writer.Write(m_highScoreScores[i]);
                writer.Write(m_highScoreLevels[i]);
            }
        }
        /// <summary>
        /// Returns the live list, not a copy, so any change a caller makes reaches the file on the
        /// next SaveData.
        /// </summary>
        public static List<int> GetFavorites()
        {
            return m_favorites;
        }
    }
}
