/*
 * Holds one grid cell's link count, palette index, path id and display colour, and fills the first
 * three from a parsed JSON dictionary. The colour is not read from the data, so it has to be set
 * separately through SetColour or the property.
 */
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace LinkPix
{
    public sealed class CellData : ISerializable
    {
        private const string k_keyNumber = "number";
        private const string k_keyPaletteIndex = "palIndex";
        private const string k_keyPathId = "pid";

        public CellData()
        {

        }

        public Color m_colour { get; set; }
        public int m_numLinks { get; set; }
        public int m_pathId { get; set; }
        public int m_paletteIndex { get; set; }

        public void SetColour(Color colour)
        {
            m_colour = colour;
        }

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            // Each field is looked up by a short key ("number", "palIndex", "pid"), and each value
            // is converted to an int through JsonWrapper.AsInt.
            var container = JsonWrapper.AsDictionary(data, true);
            m_numLinks = JsonWrapper.AsInt( JsonWrapper.GetValue(container, k_keyNumber));
            m_paletteIndex = JsonWrapper.AsInt( JsonWrapper.GetValue(container, k_keyPaletteIndex));
            m_pathId = JsonWrapper.AsInt( JsonWrapper.GetValue(container, k_keyPathId));
        }


        
    }
}
