/*
 * Builds the theme scene from statics that the loading scene sets on ThemeLocalDirector:
 * background, title and one text entry for each puzzle. Picking an entry stores the theme and
 * index on PuzzleLocalDirector before switching to the puzzle scene. A pending rating request is
 * cleared and shown as a yes/no popup.
 */
using CoreFramework;
using LinkPix;
using UnityEngine;

namespace PixelLink
{
    /// <summary>
    /// Lists the selected theme's puzzles with their completion and opens the one picked.
    /// </summary>
    public sealed class ThemeController : SceneController
    {
        /// <summary>
        /// The theme "Forest" gives the localisation key "Theme_Forest".
        /// </summary>
        private const string k_themeNameFormat = "Theme_{0}";
        private const string k_rateURL = "https://www.studio.example/rate";

        public ThemeController(LocalDirector localDirector, ThemeView themeView) : base(localDirector, themeView, SceneIdentifiers.k_theme)
        {
            var localisationService = GlobalDirector.Service<LocalisationService>();
            var gameProgressService = GlobalDirector.Service<GameProgressService>();
            var puzzleDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<PuzzleData>() as PuzzleDataLoader;
            // Read once here, so later changes to the static don't reach this scene.
            ThemeData themeData = ThemeLocalDirector.s_themeData;

            themeView.m_background.sprite = ThemeLocalDirector.s_themeSprite;
            themeView.m_themeName.text = localisationService.GetGameText(string.Format(k_themeNameFormat, themeData.m_themeName));

            // "PuzzleEntry" and "PuzzleEntryComplete" take the puzzle's number, from 1, as {0}.
            int numPuzzles = puzzleDataLoader.GetAllItemsWithTheme(themeData.m_themeName).Count;
            for (int i = 0; i < numPuzzles; i++)
            {
                // Puzzle i is looked up by index from 0, the same index that is stored as its
                // sticker key.
                string key = gameProgressService.IsStickerComplete(themeData.m_themeName, i) ? "PuzzleEntryComplete" : "PuzzleEntry";
                themeView.AddPuzzleEntry(string.Format(localisationService.GetGameText(key), i + 1));
            }

            // The index comes from ThemeView.OnPuzzlePressed unchanged.
            themeView.OnPuzzleSelected += (puzzleIndex) =>
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                PuzzleLocalDirector.s_themeData = themeData;
                PuzzleLocalDirector.s_selectedPuzzleIndex = puzzleIndex;
                m_sceneService.SwitchToScene(SceneIdentifiers.k_puzzle);
            };

            themeView.OnBackRequested += () =>
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_exitMenu);
                m_sceneService.SwitchToScene(SceneIdentifiers.k_mainMenu);
            };

            if (ThemeLocalDirector.s_showRatingPrompt)
            {
                // Cleared before the popup is queued, so one request gives one prompt.
                ThemeLocalDirector.s_showRatingPrompt = false;
                var popup = GlobalDirector.Service<PopupService>().QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;
                popup.SetHeaderText(localisationService.GetGameText("RateHeader"));
                popup.SetBodyText(localisationService.GetGameText("RateBody"));
                popup.OnPopupDecided += (confirmed) =>
                {
                    if (confirmed)
                    {
                        // Opened only on a yes; a no does nothing.
                        Application.OpenURL(k_rateURL);
                    }
                };
            }
        }
    }
}
