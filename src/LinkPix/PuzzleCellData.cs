/*
 * Loads one puzzle's JSON text asset from Resources by name and turns it into a colour palette and
 * a list of cells. The constructor finds and parses the asset, then Deserialize reads the hex
 * palette and the cell entries. It converts each hex string to a Unity Color and gives every cell
 * the palette colour its index points to. If no asset exists at the path, nothing is deserialized
 * and the palette stays empty.
 */
using System.Collections.Generic;

using UnityEngine;

using CoreFramework.Json;

namespace LinkPix
{
    /// <summary>
    /// Puzzle data stored in Resources/Metadata/LinkPix.
    /// </summary>
    public class PuzzleCellData : CoreFramework.Json.ISerializable
    {
        private const string k_filePathFormat = "Metadata/LinkPix/{0}";
        private const string k_solutionFilePathFormat = "LinkPix_solution_{0}.json";

        private const string k_keyLinks = "Links";
        private const string k_keyTime = "Time";
        private const string k_keyComplete = "Complete";

        private const string k_keyPalette = "palette";
        private const string k_keyCells = "cells";

        //Private

        private string m_puzzleName = string.Empty;

        //Public

        public float m_playTime;
        public bool m_complete;

        public List<string> m_paletteHex { get; private set; }

        public List<CellData> m_cellData { get; private set; }

        public List<Color> m_palette = new List<Color>();
        public List<PuzzleProgressLinkData> m_links = new List<PuzzleProgressLinkData>();

        public PuzzleCellData(string puzzleName)
        {
            m_puzzleName = puzzleName;

            // A puzzle named "Cat" resolves to Metadata/LinkPix/Cat; Resources.Load takes paths
            // without the file extension.
            string path = string.Format(k_filePathFormat, m_puzzleName);

            TextAsset puzzleJson = Resources.Load<TextAsset>(path);

            if (puzzleJson != null )
            {
                var dict = JsonWrapper.AsDictionary(JsonWrapper.ParseJsonFromTextAsset(puzzleJson));
                Deserialize(dict);
            }
        }

        public object Serialize()
        {
            return null;
        }

        public virtual void Deserialize(object data)
        {
            var datadict = JsonWrapper.AsDictionary(data);

            m_paletteHex = JsonWrapper.AsList<string>(JsonWrapper.GetValue(datadict, k_keyPalette));

            m_cellData = JsonWrapper.AsListOfSerializables<CellData>(JsonWrapper.GetValue(datadict, k_keyCells));


            // Colours are appended in file order, so a cell's palette index is the position of its
            // hex string in the palette array.
            foreach (var colour in m_paletteHex)
            {
                Color newCol;
                ColorUtility.TryParseHtmlString(colour, out newCol);
                m_palette.Add(newCol);
            }

            for (int i = 0; i < m_cellData.Count; ++i)
            {
                // This runs only after the palette loop, because each cell's index is looked up in
                // the finished list; an index outside it makes the List indexer throw.
                m_cellData[i].SetColour(m_palette[m_cellData[i].m_paletteIndex]);
            }
        }
    }
}
