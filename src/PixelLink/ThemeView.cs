/*
 * Fills the theme scene's list with text entries and forwards presses as events.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PixelLink
{
    public sealed class ThemeView : MonoBehaviour
    {
        [SerializeField] public Image m_background = null;
        [SerializeField] public TextMeshProUGUI m_themeName = null;
        [SerializeField] private RectTransform m_puzzleHolder = null;

        public event Action<int> OnPuzzleSelected;
        public event Action OnBackRequested;

        public void AddPuzzleEntry(string text)
        {
            // Names follow the child count, so entries come out as "Puzzle0", "Puzzle1" and so on.
            var entry = new GameObject("Puzzle" + m_puzzleHolder.childCount).AddComponent<TextMeshProUGUI>();
            entry.text = text;
            // false keeps the entry's local layout values when it goes under the holder.
            entry.transform.SetParent(m_puzzleHolder, false);
        }

        public void OnPuzzlePressed(int puzzleIndex)
        {
            // Passes on the index from the button unchanged.
            OnPuzzleSelected.SafeInvoke(puzzleIndex);
        }

        public void OnBackPressed()
        {
            OnBackRequested.SafeInvoke();
        }
    }
}
