/*
 * Reads puzzle data from Metadata/Puzzles and lists one theme's puzzles.
 */
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using LinkPix;

namespace PixelLink
{
    public sealed class PuzzleDataLoader : MetadataLoader<PuzzleData>
    {
        public PuzzleDataLoader() : base("Metadata/Puzzles")
        {
        }

        /// <summary>The theme's puzzles in m_index order.</summary>
        public List<PuzzleData> GetAllItemsWithTheme(string themeName)
        {
            // Puzzles with m_index 2, 0 and 1 come back as 0, 1, 2.
            return GetAllItems().Where(p => p.m_theme == themeName).OrderBy(p => p.m_index).ToList();
        }
    }
}
