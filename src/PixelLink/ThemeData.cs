/*
 * Holds one theme read from JSON; Deserialize fills every field from its key.
 */
using CoreFramework.Json;
using UnityEngine;

namespace PixelLink
{
    /// <summary>
    /// One theme of the menu, read from Resources/Metadata/Themes.
    /// </summary>
    public sealed class ThemeData : ISerializable
    {
        private const string k_keyId = "id";
        private const string k_keyIndex = "index";
        private const string k_keyName = "name";
        private const string k_keyButtonColour = "buttonColour";
        private const string k_keyUnlockValue = "unlockValue";
        private const string k_keyImageName = "imageName";

        public string m_id;
        public int m_themeIndex;
        public string m_themeName;
        public Color m_themeButtonColour;
        public int m_unlockValue;
        public string m_imageName;

        public object Serialize()
        {
            // Gives null, so only Deserialize fills these fields.
            return null;
        }

        public void Deserialize(object data)
        {
            var container = JsonWrapper.AsDictionary(data, true);
            m_id = JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyId));
            // The theme's place in the menu, from the "index" key.
            m_themeIndex = JsonWrapper.AsInt(JsonWrapper.GetValue(container, k_keyIndex));
            m_themeName = JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyName));
            // Unity parses "#RRGGBB", "#RRGGBBAA" or a colour name here; the bool result is not
            // checked.
            ColorUtility.TryParseHtmlString(JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyButtonColour)), out m_themeButtonColour);
            // The unlock cost shown on a locked theme's button.
            m_unlockValue = JsonWrapper.AsInt(JsonWrapper.GetValue(container, k_keyUnlockValue));
            m_imageName = JsonWrapper.AsString(JsonWrapper.GetValue(container, k_keyImageName));
        }
    }
}
