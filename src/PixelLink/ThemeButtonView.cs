/*
 * One button in the theme list, with the images and texts that others fill in.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PixelLink
{
    public sealed class ThemeButtonView : MonoBehaviour
    {
        [SerializeField] public Image m_background = null;
        [SerializeField] public TextMeshProUGUI m_themeName = null;
        [SerializeField] public TextMeshProUGUI m_themeProgress = null;
        [SerializeField] public Image m_themeImage = null;
        [SerializeField] public GameObject m_lockedImage = null;
        [SerializeField] public TextMeshProUGUI m_unlockCost = null;

        /// <summary>
        /// Set from outside; the handler reads it from the button passed with OnSelected.
        /// </summary>
        public ThemeData m_themeData = null;

        public event Action<ThemeButtonView> OnSelected;

        public void OnPressed()
        {
            // Sends the button itself, so one handler can serve every button and read its
            // m_themeData.
            OnSelected.SafeInvoke(this);
        }
    }
}
