/*
 * Loads all progress from one JSON file in its constructor and keeps it in two lists, a dictionary
 * and a flag. Every change goes through a method that saves the whole state again, and stickers
 * and best times share one "theme/index" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using CoreFramework.Json;

namespace PixelLink
{
    /// <summary>
    /// Unlocked themes, completed stickers, best times and the tutorial flag, kept in the
    /// persistent data folder. There is no server, so progress is ready once this is made.
    /// </summary>
    public sealed class GameProgressService
    {
        /// <summary>
        /// Read once in the constructor and overwritten in full by each Save.
        /// </summary>
        private const string k_fileName = "GameProgress.json";
        private const string k_keyUnlockedThemes = "UnlockedThemes";
        private const string k_keyStickers = "Stickers";
        private const string k_keyBestTimes = "BestTimes";
        private const string k_keyTutorialDone = "TutorialDone";

        private readonly List<string> m_unlockedThemes;
        private readonly List<string> m_stickers;
        /// <summary>
        /// Values are plain objects because they come from JSON; HasNewBestTime reads them back
        /// with AsInt.
        /// </summary>
        private readonly Dictionary<string, object> m_bestTimes;

        public bool TutorialDone { get; private set; }

        public GameProgressService()
        {
            var data = JsonWrapper.ReadFile(k_fileName);
            m_unlockedThemes = JsonWrapper.AsList<string>(JsonWrapper.GetValue(data, k_keyUnlockedThemes));
            m_stickers = JsonWrapper.AsList<string>(JsonWrapper.GetValue(data, k_keyStickers));
            // A missing best-times entry gives an empty dictionary.
            m_bestTimes = JsonWrapper.AsDictionary(JsonWrapper.GetValue(data, k_keyBestTimes)) ?? new Dictionary<string, object>();
            TutorialDone = JsonWrapper.AsBool(JsonWrapper.GetValue(data, k_keyTutorialDone));
        }

        public void CallWhenConnected(Action action)
        {
            // Runs the action at once, because there is nothing to wait for.
            action.SafeInvoke();
        }

        public bool IsThemeUnlocked(string themeName) => m_unlockedThemes.Contains(themeName);

        public void UnlockTheme(string themeName)
        {
            if (!IsThemeUnlocked(themeName))
            {
                m_unlockedThemes.Add(themeName);
                Save();
            }
        }

        /// <summary>
        /// The trailing slash keeps themes apart: with stickers "Forest/0" and "Forest/3", "Forest"
        /// counts 2, and "For" counts 0.
        /// </summary>
        public int CountPuzzlesCompleteWithTheme(string themeName) => m_stickers.Count(s => s.StartsWith(themeName + "/"));

        public bool IsStickerComplete(string themeName, int puzzleIndex) => m_stickers.Contains(Key(themeName, puzzleIndex));

        public void SetStickerComplete(string themeName, int puzzleIndex)
        {
            m_stickers.Add(Key(themeName, puzzleIndex));
            Save();
        }

        /// <summary>True when no time is stored for the puzzle or the new one is lower.</summary>
        public bool HasNewBestTime(string themeName, int puzzleIndex, int time)
        {
            // With 95 stored, a time of 90 gives true, while 95 or 100 gives false.
            return !m_bestTimes.TryGetValue(Key(themeName, puzzleIndex), out var best) || time < JsonWrapper.AsInt(best);
        }

        public void SetPuzzleCompleteTime(string themeName, int puzzleIndex, int time)
        {
            // Stores the time whether or not it beats the stored one.
            m_bestTimes[Key(themeName, puzzleIndex)] = time;
            Save();
        }

        public void SetTutorialCompleted()
        {
            TutorialDone = true;
            Save();
        }

        /// <summary>
        /// For example, ("Forest", 2) gives "Forest/2".
        /// </summary>
        private static string Key(string themeName, int puzzleIndex) => themeName + "/" + puzzleIndex;

        /// <summary>
        /// Writes all four keys every time, so each change persists the whole state.
        /// </summary>
        private void Save()
        {
            JsonWrapper.WriteFile(k_fileName, new Dictionary<string, object>
            {
                [k_keyUnlockedThemes] = m_unlockedThemes,
                [k_keyStickers] = m_stickers,
                [k_keyBestTimes] = m_bestTimes,
                [k_keyTutorialDone] = TutorialDone,
            });
        }
    }
}
