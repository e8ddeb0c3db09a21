/*
 * Keeps one puzzle's saved links, play time and completion flag in a JSON file named from the
 * puzzle id, read as soon as the object is constructed. Save replaces the links with the grid's
 * completed links unless it is passed null, and writes them with the time. SaveComplete sets the
 * flag and writes. Reading a file whose flag is set brings the data back to an unplayed state.
 */
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;

namespace LinkPix
{
    /// <summary>
    /// A puzzle's saved links, play time and completion, kept in the persistent data folder.
    /// </summary>
    public sealed class PuzzleProgressData : ISerializable
    {
        /// <summary>
        /// A puzzle id of "abc" gives the file LinkPix_solution_abc.json.
        /// </summary>
        private const string k_fileNameFormat = "LinkPix_solution_{0}.json";

        private const string k_keyLinks = "Links";
        private const string k_keyTime = "Time";
        private const string k_keyComplete = "Complete";

        private readonly string m_fileName;

        public float m_playTime;
        public bool m_complete;
        public List<PuzzleProgressLinkData> m_links = new List<PuzzleProgressLinkData>();

        public PuzzleProgressData(string puzzleId)
        {
            m_fileName = string.Format(k_fileNameFormat, puzzleId);
            Deserialize(JsonWrapper.ReadFile(m_fileName));
        }

        /// <summary>Null links keep the saved ones.</summary>
        public void Save(List<List<CellController>> completedLinks, float playTime)
        {
            if (completedLinks != null)
            {
                // Each completed link becomes one PuzzleProgressLinkData.
                m_links = completedLinks.Select(l => new PuzzleProgressLinkData(l)).ToList();
            }
            m_playTime = playTime;
            JsonWrapper.WriteFile(m_fileName, Serialize());
        }

        public void SaveComplete()
        {
            m_complete = true;
            // Links and time are written with the flag, and the next load of this file discards
            // them.
            JsonWrapper.WriteFile(m_fileName, Serialize());
        }

        public int CountCompletedCells()
        {
            // Counts the cells across all saved links; cells that are in no link are not counted.
            return m_links.Sum(l => l.m_cellIds.Count);
        }

        public object Serialize()
        {
            return new Dictionary<string, object>
            {
                [k_keyLinks] = m_links.Select(l => l.Serialize()).ToList(),
                [k_keyTime] = m_playTime,
                [k_keyComplete] = m_complete,
            };
        }

        public void Deserialize(object data)
        {
            var container = JsonWrapper.AsDictionary(data, true);
            m_links = JsonWrapper.AsListOfSerializables<PuzzleProgressLinkData>(JsonWrapper.GetValue(container, k_keyLinks));
            m_playTime = JsonWrapper.AsFloat(JsonWrapper.GetValue(container, k_keyTime));
            m_complete = JsonWrapper.AsBool(JsonWrapper.GetValue(container, k_keyComplete));

            // A completed puzzle is played again from the start, so a faster time can beat its best.
            if (m_complete)
            {
                // Only the loaded copy is reset; the file keeps its completed data until the next
                // Save overwrites it.
                m_links.Clear();
                m_playTime = 0f;
                m_complete = false;
            }
        }
    }
}
