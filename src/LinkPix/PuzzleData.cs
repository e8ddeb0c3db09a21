/*
 * Reads one puzzle's id, theme, index within the theme, and width and height in cells from a JSON
 * object. The width is what turns a cell id into its column and row elsewhere. Serialize returns
 * null, so these objects are only ever read.
 */
using CoreFramework.Json;

namespace LinkPix
{
    /// <summary>
    /// One puzzle of a theme, read from Resources/Metadata/Puzzles. Its cells are in
    /// Resources/Metadata/LinkPix/&lt;m_id&gt;.
    /// </summary>
    public sealed class PuzzleData : ISerializable
    {
        private const string k_keyId = "id";
        private const string k_keyTheme = "theme";
        private const string k_keyIndex = "index";
        private const string k_keyWidth = "width";
        private const string k_keyHeight = "height";

        public string m_id;
        public string m_theme;
        public int m_index;
        public int m_width;
        public int m_height;

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            // The object is read with the same AsDictionary call that PuzzleProgressData uses for
            // its save file.
            var container = JsonWrapper.AsDictionary(data, true);
            m_id = JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyId));
            m_theme = JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyTheme));
            m_index = JsonWrapper.AsInt(JsonWrapper.GetValue(container, k_keyIndex));
            m_width = JsonWrapper.AsInt(JsonWrapper.GetValue(container, k_keyWidth));
            m_height = JsonWrapper.AsInt(JsonWrapper.GetValue(container, k_keyHeight));
        }
    }
}
