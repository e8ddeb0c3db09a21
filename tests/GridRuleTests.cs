/*
 * Checks the link-drawing rules on the 4x4 garden_1 puzzle by sending CellView pointer commands
 * through the host, then reading the screen text and the puzzle's save file. Each test opens its
 * own game past the tutorial with PuzzleTests.Garden1 and disposes it, which deletes its save
 * folder. Cell ids are y*4+x, and the saved Links list the cells of each kept link.
 */
using Xunit;

namespace Tests
{
    /// <summary>The grid's rules, on garden_1.</summary>
    public class GridRuleTests
    {
        private const string k_save = "LinkPix_solution_garden_1.json";

        [Fact]
        public void DragStartsOnAFreeNumberedCellFollowsNeighboursAndStepsBack()
        {
            using var game = PuzzleTests.Garden1();
            Assert.DoesNotContain("m_linkInfoText", game.Run("CellView#5.OnPointerDown", "CellView#5.OnPointerUp"));
            // Cell 6 is diagonal to cell 1, not a neighbour, so the count stays at 1.
            Assert.Contains("m_linkInfoText: 1", game.Run("CellView#1.OnPointerDown", "CellView#6.OnPointerEnter"));
            game.Run("CellView#1.OnPointerUp");

            Assert.Contains("m_linkInfoText: 3", game.Run("CellView#4.OnPointerDown", "CellView#5.OnPointerEnter", "CellView#6.OnPointerEnter"));
            // Re-entering cell 5 steps back off cell 6, so the count goes from 3 to 2.
            Assert.Contains("m_linkInfoText: 2", game.Run("CellView#5.OnPointerEnter"));
            game.Run("CellView#9.OnPointerEnter", "CellView#9.OnPointerUp");
            Assert.Contains("\"Links\":[[4,5,9]]", game.Save(k_save));
        }

        [Fact]
        public void LinksStopAtNumbersAndDoNotCrossOtherLinks()
        {
            using var game = PuzzleTests.Garden1();
            game.Draw(1, 5, 6, 7);
            Assert.Contains("\"Links\":[[1,5,6,7]]", game.Save(k_save));
            Assert.Contains("m_linkInfoText: 1", game.Run("CellView#4.OnPointerDown", "CellView#5.OnPointerEnter"));
            game.Run("CellView#4.OnPointerUp");

            // Cell 15 ends the solution link [11,15], so the drag stops there and cell 14 is not
            // added.
            Assert.Contains("m_linkInfoText: 2", game.Run("CellView#11.OnPointerDown", "CellView#15.OnPointerEnter", "CellView#14.OnPointerEnter"));
            game.Run("CellView#15.OnPointerUp");
            Assert.Contains("\"Links\":[[1,5,6,7],[11,15]]", game.Save(k_save));
        }

        [Fact]
        public void EndsMustMatchInNumberColourAndLength()
        {
            using var game = PuzzleTests.Garden1();
            // Cells 15 and 14 end different solution links ([11,15] and [13,14]), and a lone 11 is
            // shorter than its two-cell link, so only the lone 0 is kept, which is a one-cell link
            // itself.
            game.Draw(15, 14);
            game.Draw(11);
            game.Draw(0);
            Assert.Contains("\"Links\":[[0]]", game.Save(k_save));
        }

        [Fact]
        public void HintRemovesTheLinksInItsWay()
        {
            using var game = PuzzleTests.Garden1("{\"Hint\":1}");
            game.Draw(1, 5, 6, 7);
            // The hint draws cell 9's solution link [4,5,9] and removes 1-5-6-7, which holds cell
            // 5.
            game.Run("PuzzleView.OnHintPressed", "CellView#9.OnPointerDown");
            Assert.Contains("\"Links\":[[4,5,9]]", game.Save(k_save));
        }
    }
}
