/*
 * Plays single puzzles end to end through the host's commands: opening, the timer and tutorial,
 * drawing and removing links, hints, reset, zoom and scroll, quitting and resuming, the completion
 * ceremony with best times, and the ad countdown. Most tests start from Garden1, which presets a
 * finished tutorial and a bank and opens garden_1; the others write their own save files first.
 * Results are read from the screen text, from view fields found through the scene roots, from the
 * per-puzzle save file and from pixels of the drawn grid texture. Several tests draw
 * k_garden1Solution, the full answer, link by link.
 */
using System.IO;
using System.Linq;
using CoreFramework;
using LinkPix;
using PixelLink;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PuzzleTests
    {
        // garden_1, 4x4: the solution's links as cell ids (y*4+x).
        internal static readonly int[][] k_garden1Solution =
        {
            new[] { 0 }, new[] { 1, 2, 6, 7 }, new[] { 3 }, new[] { 4, 5, 9 }, new[] { 8 }, new[] { 10 }, new[] { 11, 15 }, new[] { 12 }, new[] { 13, 14 },
        };
        private const string k_garden1Save = "LinkPix_solution_garden_1.json";
        /// <summary>
        /// Once its link [4,5,9] is drawn, cell 9 at (1,2) takes this colour, so tests compare
        /// against it to see whether that link is painted.
        /// </summary>
        private static readonly Color k_pink = new Color(224 / 255f, 69 / 255f, 123 / 255f);

        /// <summary>A game past the tutorial, with garden_1 open.</summary>
        internal static Game Garden1(string bank = "{}")
        {
            // Each Preset restarts the game, so the second restart reads both the progress file
            // and the bank file before the puzzle opens. Theme 1 is Garden and its puzzle 0 is
            // garden_1.
            var game = new Game();
            game.Preset("GameProgress.json", "{\"TutorialDone\":true}");
            game.Preset("Bank.json", bank);
            game.OpenPuzzle(1, 0);
            return game;
        }

        /// <summary>The drawable grid's colour in the middle of cell (x, y) of a 4-high grid.</summary>
        private static Color Painted(Game game, int x, int y)
        {
            // Cells are 12 pixels square and texture rows count from the bottom, so y is flipped:
            // cell (1,2) samples pixel (1*12+6, (3-2)*12+6) = (18, 18).
            return game.Find<DrawableGridView>().GetComponentInChildren<Image>().sprite.texture.GetPixel(x * 12 + 6, (3 - y) * 12 + 6);
        }

        /// <summary>
        /// GetChild(cellId) relies on the scroll content holding one child per cell in id order.
        /// </summary>
        private static GameObject Cell(Game game, int cellId) => game.Find<GridView>().m_scrollRect.content.GetChild(cellId).gameObject;

        [Fact]
        public void PuzzleOpensDrawnToItsSizeWithTimerHintsAndTutorial()
        {
            using var game = new Game();
            // A saved Time of 65 seconds shows as 1:05, and one second later as 1:06. No
            // TutorialDone is preset here, so the tutorial runs.
            game.Preset("LinkPix_solution_garden_2.json", "{\"Time\":65}");
            game.Preset("Bank.json", "{\"Hint\":4}");
            string screen = game.OpenPuzzle(1, 1);
            Assert.Contains("m_puzzleTimer/m_timerText: 1:05", screen);
            Assert.Contains("m_hintText: 4", screen);
            Assert.Contains("m_timerText: 1:06", game.Run("wait 1"));

            // garden_2's grid texture is 60 pixels wide, which is five cells of 12 pixels.
            Assert.Equal(5 * 12, game.Find<DrawableGridView>().GetComponentInChildren<Image>().sprite.texture.width);
            var grid = game.Find<DrawableGridView>();
            grid.Initialise(new PuzzleData { m_width = 13, m_height = 13 });
            grid.SetGridCellColour();
            Assert.Equal(new Color(1f, 0f, 0f), grid.GetComponentInChildren<Image>().sprite.texture.GetPixel(12, 12));
            var background = game.Find<DynamicBackgroundView>().m_image.sprite.texture;
            Assert.Equal(new Color(0.91f, 0.79f, 0.6f), background.GetPixel(0, 0));
            Assert.Equal(0f, background.GetPixel(5 * 204 + 1, 0).a);
            Assert.True(Cell(game, 0).activeSelf);

            var view = game.Find<PuzzleView>();
            Assert.Equal("Tutorial_Drag", view.m_tutorialAnimator.currentState);
            // The tutorial has four pages, Drag, then Colour, Undo and Scroll, one per Next press.
            // The fifth press hides the holder, and only then is TutorialDone saved.
            foreach (var page in new[] { "Tutorial_Colour", "Tutorial_Undo", "Tutorial_Scroll" })
            {
                game.Run("PuzzleView.OnNextTutorialPressed");
                Assert.Equal(page, view.m_tutorialAnimator.currentState);
            }
            Assert.DoesNotContain("TutorialDone\":true", game.Save("GameProgress.json"));
            game.Run("PuzzleView.OnNextTutorialPressed");
            Assert.False(view.m_tutorialHolder.activeSelf);
            Assert.Contains("TutorialDone\":true", game.Save("GameProgress.json"));
        }

        [Fact]
        public void DrawingLinksCompletesWarnsDropsAndRemoves()
        {
            using var game = Garden1();
            Assert.True(Cell(game, 5).activeSelf);
            var warning = Game.Field<Animator>(game.Find<PuzzleView>(), "m_linkInfoAnimator");
            // The drag covers five cells, 1-2-6-5-9, while cell 1's solution link [1,2,6,7] has
            // four, so the count reads 5 and the warning animation plays.
            string screen = game.Run("CellView#1.OnPointerDown", "CellView#2.OnPointerEnter", "CellView#6.OnPointerEnter", "CellView#5.OnPointerEnter", "CellView#9.OnPointerEnter");
            Assert.Contains("m_linkInfoText: 5", screen);
            Assert.Equal("Warning", warning.currentState);
            // Releasing that drag drops it: the count resets to 0, the warning goes idle and no
            // save file is written.
            Assert.Contains("m_linkInfoText: 0", game.Run("CellView#9.OnPointerUp"));
            Assert.Equal("Idle", warning.currentState);
            Assert.False(File.Exists(Path.Combine(game.m_dataPath, k_garden1Save)));

            game.Draw(4, 5, 9);
            Assert.Contains("\"Links\":[[4,5,9]]", game.Save(k_garden1Save));
            // After 0.1 s, cell 5's selector has been destroyed and the progress image has been
            // written to the save folder.
            game.Run("wait 0.1");
            Assert.True(Game.Field<GameObject>(Cell(game, 5).GetComponent<CellView>(), "m_selector") == null);
            Assert.True(File.Exists(Path.Combine(game.m_dataPath, "PixelLinkPuzzleProgress.png")));
            Assert.Equal(k_pink, Painted(game, 1, 2));

            // Pressing a cell of a finished link removes the link and clears its colour.
            game.Run("CellView#5.OnPointerDown");
            Assert.Contains("\"Links\":[]", game.Save(k_garden1Save));
            Assert.NotEqual(k_pink, Painted(game, 1, 2));
        }

        [Fact]
        public void HintCompletesTheCellsSolutionLinkOnlyWhileHintsLast()
        {
            using var game = Garden1("{\"Hint\":1}");
            // With hint mode on, pressing cell 6 draws its solution link [1,2,6,7] and spends the
            // only hint.
            string screen = game.Run("PuzzleView.OnHintPressed", "CellView#6.OnPointerDown");
            Assert.Contains("m_hintText: 0", screen);
            Assert.Contains("\"Links\":[[1,2,6,7]]", game.Save(k_garden1Save));

            // With no hints left, pressing cell 0 adds nothing, and the bank still holds 0.
            game.Run("CellView#0.OnPointerDown");
            Assert.Contains("\"Links\":[[1,2,6,7]]", game.Save(k_garden1Save));
            Assert.Equal(0, GlobalDirector.Service<BankService>().GetBalance("Hint"));
        }

        [Fact]
        public void ResetClearsEveryLink()
        {
            using var game = Garden1();
            // One reset removes both a one-cell link and a three-cell link.
            game.Draw(0);
            game.Draw(4, 5, 9);
            game.Run("PuzzleView.OnResetPressed");
            Assert.Contains("\"Links\":[]", game.Save(k_garden1Save));
            Assert.NotEqual(k_pink, Painted(game, 1, 2));
        }

        [Fact]
        public void ZoomPinchAndScrollMoveTheContentAndHideCellsOffTheBoard()
        {
            using var game = new Game();
            game.Preset("GameProgress.json", "{\"TutorialDone\":true}");
            game.OpenPuzzle(0, 0);
            var content = game.Find<GridView>().m_scrollRect.content;

            // Slider value 1 zooms the content to scale 1.5. This pushes cell 0 off the board and
            // hides it, while cell 12 stays visible.
            game.Run("PuzzleView.OnZoomSliderChanged 1");
            Assert.Equal(1.5f, content.localScale.x, 3);
            Assert.False(Cell(game, 0).activeSelf);
            Assert.True(Cell(game, 12).activeSelf);

            // Dragging 200 pixels right moves the content by exactly 200, which brings cell 0 back
            // and hides cell 4.
            game.Run("ScrollRect.OnDrag 200,0");
            Assert.Equal(200f, content.localPosition.x, 3);
            Assert.True(Cell(game, 0).activeSelf);
            Assert.False(Cell(game, 4).activeSelf);

            // After the slider is reset to 0, spreading two touches from 100 to 350 pixels apart
            // raises the slider to 0.5 and the scale to 1.25. SetTouches with no points ends the
            // gesture.
            game.Run("PuzzleView.OnZoomSliderChanged 0", "Input.SetTouches 0,0 100,0", "Input.SetTouches 0,0 350,0", "Input.SetTouches");
            Assert.Equal(0.5f, game.Find<PuzzleView>().m_zoomSlider.value, 3);
            Assert.Equal(1.25f, content.localScale.x, 3);
        }

        [Fact]
        public void UnusedCellsAreHighlightedWhenZoomedOutPastNinetyPercent()
        {
            using var game = new Game();
            // Groups animals_1's cells by solution path id and keeps every group except the one
            // holding cell 24, so the preset save leaves only that link undrawn.
            var links = new PuzzleCellData("animals_1").m_cellData.Select((c, id) => (c.m_pathId, id)).GroupBy(c => c.m_pathId)
                .Select(g => g.Select(c => c.id).ToList()).Where(l => !l.Contains(24)).ToList();
            game.Preset("LinkPix_solution_animals_1.json", "{\"Links\":" + System.Text.Json.JsonSerializer.Serialize(links) + "}");
            game.Preset("GameProgress.json", "{\"TutorialDone\":true}");
            game.OpenPuzzle(0, 0);
            var highlightHolder = Game.Field<Transform>(Cell(game, 24).GetComponent<CellView>(), "m_completedHolder");

            // At slider 0 the unused cell 24 gets one highlight child, and at 0.5 it has none.
            game.Run("PuzzleView.OnZoomSliderChanged 0");
            Assert.Equal(1, highlightHolder.childCount);
            game.Run("PuzzleView.OnZoomSliderChanged 0.5");
            Assert.Equal(0, highlightHolder.childCount);
        }

        [Fact]
        public void QuitSavesTheTimeAndReopeningResumesLinksAndTime()
        {
            using var game = Garden1();
            game.Draw(4, 5, 9);
            // Quitting asks for confirmation first. Confirming saves the play time and returns to
            // the Garden theme screen.
            Assert.Contains("Leave the puzzle?", game.Run("PuzzleView.OnQuitPressed", "wait 1"));
            string screen = game.Run("PopupYesNoView.OnConfirmPressed", "wait 0.3");
            Assert.Contains("Theme/m_themeView/m_themeName: Garden", screen);
            float savedTime = new PuzzleProgressData("garden_1").m_playTime;
            Assert.True(savedTime >= 1.5f);

            game.Run("ThemeView.OnPuzzlePressed 0", "wait 0.3");
            // Reopening restores the drawn link's colour and resumes the timer from the saved time
            // rather than from zero.
            Assert.Equal(k_pink, Painted(game, 1, 2));
            Assert.True(game.Find<PuzzleView>().m_puzzleTimer.GetTime() > savedTime);
            Assert.Contains("\"Links\":[[4,5,9]]", game.Save(k_garden1Save));
        }

        [Fact]
        public void CompletingThePuzzleRunsTheCeremonyAndStoresProgress()
        {
            using var game = Garden1();
            // Every link except [0] is drawn first, so the puzzle stays incomplete until the lone
            // 0 is drawn.
            foreach (var link in k_garden1Solution.Skip(1)) game.Draw(link);
            Assert.DoesNotContain("\"Complete\":true", game.Save(k_garden1Save));
            string screen = game.Draw(0);
            Assert.Contains("\"Complete\":true", game.Save(k_garden1Save));
            // A complete time beginning 0:0 means under ten seconds of play.
            Assert.Contains("m_puzzleCompleteTime: 0:0", screen);
            Assert.Contains("\"Stickers\":[\"Garden/0\"]", game.Save("GameProgress.json"));
            Assert.Contains("\"BestTimes\":{\"Garden/0\":", game.Save("GameProgress.json"));

            // The ceremony is timed: the panel with the best-time badge shows by 1.5 s, and the
            // Next button by 3.5 s, with the grid zoomed back out to scale 0.5.
            screen = game.Run("wait 1.5");
            Assert.Contains("m_puzzleCompletePanel", screen);
            Assert.Contains("m_bestTimeBadge", screen);
            screen = game.Run("wait 2");
            Assert.Contains("m_nextButton", screen);
            Assert.Equal(0.5f, game.Find<GridView>().m_scrollRect.content.localScale.x, 3);

            // Next leads to the sticker panel with Garden's sticker 0. Dismissing it shows the
            // quit button, and pressing that returns to the theme list with puzzle 1 marked
            // complete.
            Assert.Contains("m_stickerUnlockedPanel", game.Run("AnimatedButtonView.OnPressed", "wait 0.1"));
            Assert.Equal("Images/Stickers/Sticker_Garden_0", game.Find<PuzzleView>().m_stickerImage.sprite.name);
            Assert.Contains("m_quitButton", game.Run("PuzzleView.OnStickerDismissPressed", "wait 0.1"));
            Assert.Contains("Puzzle0: Puzzle 1 - complete", game.Run("AnimatedButtonView.OnPressed", "wait 0.3"));
        }

        [Fact]
        public void BestTimeIsOnlyAFasterOne()
        {
            using var game = Garden1();
            // Plays garden_1 after waiting, quits through the ceremony and opens it again.
            string Play(int wait, out string reopened)
            {
                game.Run($"wait {wait}");
                foreach (var link in k_garden1Solution) game.Draw(link);
                // 3.5 s covers the ceremony up to the Next button, as timed in the test above.
                string ceremony = game.Run("wait 3.5");
                Assert.Contains("Puzzle0: Puzzle 1 - complete", game.Run("AnimatedButtonView.OnPressed", "wait 0.1", "PuzzleView.OnStickerDismissPressed", "wait 0.1", "AnimatedButtonView.OnPressed", "wait 0.3"));
                reopened = game.Run("ThemeView.OnPuzzlePressed 0", "wait 0.3");
                return ceremony;
            }

            // The first run has no earlier best, so it shows the badge and saves 5. Reopening the
            // completed puzzle starts clean, with the timer at 0:00 and cell 9 unpainted.
            Assert.Contains("m_bestTimeBadge", Play(3, out string screen));
            Assert.Contains("\"BestTimes\":{\"Garden/0\":5}", game.Save("GameProgress.json"));
            Assert.Contains("m_timerText: 0:00", screen);
            Assert.NotEqual(k_pink, Painted(game, 1, 2));

            // With no wait the run is faster, so the badge shows and 2 replaces 5. With a 1-second
            // wait the run is slower than 2, so no badge shows and 2 stays.
            Assert.Contains("m_bestTimeBadge", Play(0, out _));
            Assert.Contains("\"BestTimes\":{\"Garden/0\":2}", game.Save("GameProgress.json"));
            Assert.DoesNotContain("m_bestTimeBadge", Play(1, out _));
            Assert.Contains("\"BestTimes\":{\"Garden/0\":2}", game.Save("GameProgress.json"));
        }

        [Fact]
        public void AdCountdownWaitsForTheDrawingThenOffersTheCreditsStore()
        {
            using var game = Garden1();
            // After 300.5 s the ad countdown reads 4.
            Assert.Contains("m_adShowingText: Ad in 4", game.Run("wait 300.5"));
            // The countdown stood at 4, yet six more seconds pass without the offer while a drag
            // is held. The offer appears within a second of the release.
            Assert.DoesNotContain("Tired of ads?", game.Run("CellView#1.OnPointerDown", "wait 6"));
            Assert.Contains("Tired of ads?", game.Run("CellView#1.OnPointerUp", "wait 1"));

            // After cancelling, the offer comes again once another 306 s have passed.
            game.Run("PopupYesNoView.OnCancelPressed");
            Assert.Contains("Tired of ads?", game.Run("wait 306"));
            // Confirming opens the puzzle's own credits store with its labels and balance, and a
            // purchase there fails here.
            string screen = game.Run("PopupYesNoView.OnConfirmPressed");
            Assert.Contains("m_creditsMenuView/Label2: 2000 credits for $9.99", screen);
            Assert.Contains("m_creditsMenuView/m_creditsInfoText: Credits: 0", screen);
            Assert.Contains("You have not been charged.", game.Run("CreditsMenuView.OnIAPPurchaseTapped credits_100"));

            // Closing the failure popup and then the store lets the ad cycle run again.
            Assert.DoesNotContain("m_creditsMenuView", game.Run("PopupYesNoView.OnConfirmPressed", "CreditsMenuView.OnExitTapped"));
            Assert.Contains("Tired of ads?", game.Run("wait 306"));
        }
    }
}
