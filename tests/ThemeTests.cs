/*
 * Drives a Game harness with scripted presses and waits, then checks the returned screen text for
 * the theme list and the rating prompt. Each test presets saved progress in which one Garden
 * puzzle is done and the tutorial is finished.
 */
using LinkPix;
using Xunit;

namespace Tests
{
    public class ThemeTests
    {
        [Fact]
        public void ThemeScreenListsCompletionOpensAPuzzleAndGoesBack()
        {
            using var game = new Game();
            // The single "Garden/1" sticker is what makes the Garden theme show 1 of 2 done.
            game.Preset("GameProgress.json", "{\"Stickers\":[\"Garden/1\"],\"TutorialDone\":true}");
            Assert.Contains("theme_garden/m_themeProgress: 1 of 2 done", game.Run());
            string screen = game.Run("ThemeButtonView#1.OnPressed", "wait 0.3");
            Assert.Contains("Theme/m_themeView/m_puzzleHolder/Puzzle0: Puzzle 1", screen);
            // Sticker "Garden/1" maps to index 1, which is the second listed puzzle, so Puzzle 1
            // at index 0 stays incomplete.
            Assert.DoesNotContain("Puzzle 1 - complete", screen);
            Assert.Contains("Theme/m_themeView/m_puzzleHolder/Puzzle1: Puzzle 2 - complete", screen);
            Assert.Contains("theme_animals/m_themeName: Animals", game.Run("ThemeView.OnBackPressed", "wait 0.3"));

            game.OpenPuzzle(1, 1);
            Assert.Equal(1, PuzzleLocalDirector.s_selectedPuzzleIndex);
            // Expects 204.8, which is 1024 split over five cells.
            Assert.Equal(1024f / 5, game.Find<GridView>().m_cellSize.x);
        }

        [Fact]
        public void SecondCompletedPuzzleOfAThemeAsksOnceForARating()
        {
            using var game = new Game();
            game.Preset("GameProgress.json", "{\"Stickers\":[\"Garden/1\"],\"TutorialDone\":true}");
            // Opens index 0, the only unsolved Garden puzzle, so solving it completes the theme's
            // second puzzle.
            game.OpenPuzzle(1, 0);
            foreach (var link in PuzzleTests.k_garden1Solution) game.Draw(link);
            string screen = game.Run("wait 3.5", "AnimatedButtonView.OnPressed", "wait 0.1", "PuzzleView.OnStickerDismissPressed", "wait 0.1", "AnimatedButtonView.OnPressed", "wait 0.3");
            Assert.Contains("PopupGameQuestion/m_headerText: Enjoying the game?", screen);
            Assert.Contains("URL: https://www.studio.example/rate", game.Run("PopupYesNoView.OnConfirmPressed"));

            // Coming back to the same theme must not show the question again, which proves it is
            // asked only once.
            screen = game.Run("ThemeView.OnBackPressed", "wait 0.3", "ThemeButtonView#1.OnPressed", "wait 0.3");
            Assert.Contains("Theme/m_themeView", screen);
            Assert.DoesNotContain("Enjoying the game?", screen);
        }
    }
}
