using UnityEngine;
using CoreFramework;

namespace PixelLink
{
    public sealed class ThemeLocalDirector : LocalDirector
    {
        // Set by the scene that loads this one: the menu's background and theme, and the puzzle
        // screen's request for a rating prompt.
        public static Sprite s_themeSprite = null;
        public static ThemeData s_themeData = null;
        public static bool s_showRatingPrompt = false;

        [SerializeField] private ThemeView m_themeView = null;

        protected override void OnRegisteringLocalServices()
        {
        }

        protected override void StartInitialisedState()
        {
            new ThemeController(this, m_themeView);
        }
    }
}
