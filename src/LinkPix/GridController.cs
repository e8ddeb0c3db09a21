/*
 * Builds one puzzle's cells from the pool, lays them out on the grid view, and turns touches into
 * links. A touch down on a numbered cell starts m_currentLink. Entering other cells extends the
 * link or steps it back. Lifting the touch either completes the link or cancels it. Completed
 * links are kept in m_completedLinks, coloured on both the cell views and the drawable grid, and
 * passed out through OnRequestSave; OnPuzzleComplete is raised once every numbered cell lies in
 * one. Cell ids are row-major in the puzzle's width. Initialise follows the constructor to restore
 * saved links, and DestroyCells returns the cells to the pool and unhooks their events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using UnityEngine;

namespace LinkPix
{
    /// <summary>
    /// The puzzle's rules. A link is dragged from a numbered cell through blank cells to a numbered
    /// cell; it completes when both ends carry the same number and colour and it is that many cells
    /// long. The puzzle is complete when every numbered cell is in a completed link.
    /// </summary>
    public sealed class GridController : Controller
    {
        // Indices into the cell's selected sprite lists.
        private const int k_imageEnd = 0;
        private const int k_imageStraight = 1;
        private const int k_imageCorner = 2;

        public GridView m_gridView;

        /// <summary>
        /// Listeners receive m_completedLinks itself.
        /// </summary>
        public event Action<List<List<CellController>>> OnRequestSave;
        public event Action<bool> OnCanShowAd;
        public event Action<int> OnLinkLengthChanged;
        public event Action OnPuzzleComplete;
        /// <summary>
        /// Raised only from Initialise, with true, when any cell has a solution path.
        /// </summary>
        public event Action<bool> OnSolutionAvaialableChange;
        /// <summary>
        /// Raised in place of drawing when hint mode is on and a cell is touched.
        /// </summary>
        public event Action<CellController> OnRequestCellSolution;

        private readonly PuzzleData m_puzzleData;
        private readonly CellFactory m_cellFactory;
        private readonly List<CellController> m_cells = new List<CellController>();
        private readonly List<List<CellController>> m_completedLinks = new List<List<CellController>>();
        /// <summary>
        /// The link being dragged, or null when none is; its first cell always carries a number.
        /// </summary>
        private List<CellController> m_currentLink;
        private bool m_touchEnabled = true;
        private bool m_hintEnabled;

        public GridController(LocalDirector localDirector, GridView gridView, DynamicBackgroundView backgroundView, PuzzleData puzzleData) : base(localDirector)
        {
            m_gridView = gridView;
            m_puzzleData = puzzleData;
            m_cellFactory = localDirector.GetFactory<CellFactory>();

            m_gridView.Initialise(puzzleData);
            backgroundView.Initialise(puzzleData);

            // The cast means only a PuzzleLocalDirector can build a grid.
            var cellPrefab = ((PuzzleLocalDirector)localDirector).m_cellPoolView.m_cellPrefab;
            var cellData = new PuzzleCellData(puzzleData.m_id).m_cellData;
            // Ids are row-major: with width 5, cell 7 sits at x 2, y 1.
            for (int cellId = 0; cellId < cellData.Count; cellId++)
            {
                var cell = m_cellFactory.CreateGridCell(cellData[cellId], cellId, cellPrefab);
                m_gridView.AddCell(cell.m_cellView, cellId % puzzleData.m_width, cellId / puzzleData.m_width);
                // These handlers are removed in DestroyCells, so pooled cells stop reaching this
                // grid once they are handed back.
                cell.OnCellTouchDown += OnCellTouchDown;
                cell.OnCellTouchEnter += OnCellTouchEnter;
                cell.OnCellTouchUp += OnCellTouchUp;
                m_cells.Add(cell);
            }
        }

        /// <summary>Restores the saved links without animation.</summary>
        public void Initialise(PuzzleProgressData progressData)
        {
            foreach (var linkData in progressData.m_links)
            {
                // Saved ids index m_cells directly; without animation nothing is saved and
                // completion is not checked.
                CompleteLink(linkData.m_cellIds.Select(id => m_cells[id]).ToList(), false);
            }

            if (m_cells.Any(c => c.m_cellData.m_pathId > 0))
            {
                OnSolutionAvaialableChange.SafeInvoke(true);
            }
        }

        public int GetCurrentStartLinkLength()
        {
            // This is the number on the start cell, the length the link needs, not its current
            // length.
            return m_currentLink == null ? 0 : m_currentLink[0].m_cellData.m_numLinks;
        }

        public void EnableHint(bool enable)
        {
            m_hintEnabled = enable;
        }

        public void EnableCellTouch()
        {
            m_touchEnabled = true;
        }

        public void DisableCellTouch()
        {
            m_touchEnabled = false;
        }

        /// <summary>Completes the cell's solution link, removing the links in its way.</summary>
        public void OnHintRequested(CellController cellController)
        {
            int pathId = cellController.m_cellData.m_pathId;
            // A path id of zero or less means the cell has no known solution.
            if (pathId <= 0)
            {
                return;
            }

            // Walks the path from a numbered end, so the cells are in drawing order.
            var path = m_cells.Where(c => c.m_cellData.m_pathId == pathId).ToList();
            // The walk starts at the path's first numbered cell, or at the touched cell when the
            // path has none.
            var ordered = new List<CellController> { path.FirstOrDefault(c => c.m_cellData.m_numLinks > 0) ?? cellController };
            CellController next;
            // Each step adds the first unvisited path cell next to the last one added. For the
            // path (0,0)#, (1,0), (2,0)#, the order is (0,0), (1,0), (2,0); cells not reachable
            // this way are left out.
            while ((next = path.FirstOrDefault(c => !ordered.Contains(c) && IsNeighbour(c, ordered[ordered.Count - 1]))) != null)
            {
                ordered.Add(next);
            }

            // Every completed link sharing a cell with the path is removed first, so no cell ends
            // up in two links; ToList is needed because RemoveLink changes m_completedLinks.
            foreach (var link in m_completedLinks.Where(l => l.Intersect(ordered).Any()).ToList())
            {
                RemoveLink(link);
            }
            // Animated completion saves and checks whether the puzzle is done.
            CompleteLink(ordered, true);
        }

        public void Reset()
        {
            CancelCurrentLink();
            foreach (var link in m_completedLinks.ToList())
            {
                RemoveLink(link);
            }
            // Saves the now empty list of links.
            OnRequestSave.SafeInvoke(m_completedLinks);
        }

        public void HighlightUnusedCells(bool enable)
        {
            // Unused means in no completed link; cells of a link still being dragged count as
            // unused.
            foreach (var cell in m_cells.Where(c => LinkOf(c) == null))
            {
                cell.m_cellView.HighlightCell(enable);
            }
        }

        public void CellVisibilityTest()
        {
            m_cells.ForEach(c => c.m_cellView.VisibilityTest());
        }

        public void BeginIntro()
        {
            m_cells.ForEach(c => c.m_cellView.BeginEnterAnimation());
        }

        public void BeginOutro()
        {
            m_cells.ForEach(c => c.m_cellView.BeginExitAnimation());
        }

        public void PlayPuzzleCompleteCeremony()
        {
            m_cells.ForEach(c => c.m_cellView.PlayPuzzleCompleteCeremony());
        }

        /// <summary>Hands every cell back to the pool.</summary>
        public void DestroyCells()
        {
            foreach (var cell in m_cells)
            {
                cell.OnCellTouchDown -= OnCellTouchDown;
                cell.OnCellTouchEnter -= OnCellTouchEnter;
                cell.OnCellTouchUp -= OnCellTouchUp;
                // Events are unhooked before each cell goes back to the factory's pool.
                cell.m_cellView.Despawn();
                m_cellFactory.Despawn(cell.m_cellView.gameObject);
            }
            m_cells.Clear();
        }

        private void OnCellTouchDown(CellController cell)
        {
            if (!m_touchEnabled)
            {
                return;
            }

            // In hint mode a touch asks for that cell's solution and never starts a link.
            if (m_hintEnabled)
            {
                OnRequestCellSolution.SafeInvoke(cell);
                return;
            }

            var link = LinkOf(cell);
            // Touching any cell of a completed link removes the whole link and saves.
            if (link != null)
            {
                RemoveLink(link);
                OnRequestSave.SafeInvoke(m_completedLinks);
                return;
            }

            // Only a numbered cell starts a link, and ads are held back until the touch is lifted.
            if (cell.m_cellData.m_numLinks > 0)
            {
                m_currentLink = new List<CellController> { cell };
                OnCanShowAd.SafeInvoke(false);
                ShowLink(m_currentLink);
                OnLinkLengthChanged.SafeInvoke(m_currentLink.Count);
            }
        }

        private void OnCellTouchEnter(CellController cell)
        {
            if (m_currentLink == null || !m_touchEnabled)
            {
                return;
            }

            int count = m_currentLink.Count;
            var last = m_currentLink[count - 1];
            // Moving back onto the second-to-last cell drops the last; for a link A, B, C,
            // entering B removes C.
            if (count > 1 && cell == m_currentLink[count - 2])
            {
                // Back onto the cell before the last: the last one is dropped.
                m_currentLink.RemoveAt(count - 1);
                last.m_cellView.SetDeselected();
            }
            else if ((count == 1 || last.m_cellData.m_numLinks == 0) && IsNeighbour(last, cell) && !m_currentLink.Contains(cell) && LinkOf(cell) == null)
            {
                m_currentLink.Add(cell);
            }
            else
            {
                return;
            }

            ShowLink(m_currentLink);
            OnLinkLengthChanged.SafeInvoke(m_currentLink.Count);
        }

        private void OnCellTouchUp(CellController cell)
        {
            if (m_currentLink == null)
            {
                return;
            }

            var link = m_currentLink;
            var start = link[0].m_cellData;
            var end = link[link.Count - 1].m_cellData;
            // For example, a red 3 dragged through one blank cell to another red 3 has length 3
            // and completes. A cell numbered 1 completes on its own when touched down and up,
            // since it is both start and end.
            if (end.m_numLinks == start.m_numLinks && end.m_colour == start.m_colour && link.Count == start.m_numLinks)
            {
                // Cleared first, so the list belongs to m_completedLinks alone and a later cancel
                // cannot deselect it.
                m_currentLink = null;
                CompleteLink(link, true);
            }
            else
            {
                CancelCurrentLink();
            }

            // Either way, the shown length goes back to 0 and ads are allowed again.
            OnLinkLengthChanged.SafeInvoke(0);
            OnCanShowAd.SafeInvoke(true);
        }

        private void CancelCurrentLink()
        {
            m_currentLink?.ForEach(c => c.m_cellView.SetDeselected());
            m_currentLink = null;
        }

        private void CompleteLink(List<CellController> link, bool animate)
        {
            // The whole link takes its start cell's colour.
            Color colour = link[0].m_cellData.m_colour;
            if (animate)
            {
                ShowLink(link);
            }

            m_completedLinks.Add(link);
            foreach (var cell in link)
            {
                cell.m_cellView.SetCompletedColour(colour);
                cell.m_cellView.SetCompleted(animate);
                // The drawable grid is filled at the same column and row as the cell.
                m_gridView.m_drawableGrid.FillCell(GridPosition(cell), colour);
            }

            if (animate)
            {
                OnRequestSave.SafeInvoke(m_completedLinks);
                // Checked only for animated completion, so restoring a saved puzzle never raises
                // OnPuzzleComplete.
                if (m_cells.Where(c => c.m_cellData.m_numLinks > 0).All(c => LinkOf(c) != null))
                {
                    OnPuzzleComplete.SafeInvoke();
                }
            }
        }

        private void RemoveLink(List<CellController> link)
        {
            // Links are removed by reference, so this is the exact list that LinkOf returned.
            m_completedLinks.Remove(link);
            foreach (var cell in link)
            {
                cell.m_cellView.SetUnused();
                cell.m_cellView.SetDeselected();
                // Undoes the fill that CompleteLink made on the drawable grid.
                m_gridView.m_drawableGrid.RestoreCell(GridPosition(cell));
            }
        }

        /// <summary>
        /// Selects the link's cells in its start's colour, each with the end, straight or corner
        /// image turned towards its neighbours in the link.
        /// </summary>
        private void ShowLink(List<CellController> link)
        {
            for (int i = 0; i < link.Count; i++)
            {
                var view = link[i].m_cellView;
                view.SetSelected(true);
                view.SetSelectedColour(link[0].m_cellData.m_colour);

                var directions = new List<float>();
                // A cell's directions point towards its previous neighbour and then its next one
                // in the link.
                if (i > 0) directions.Add(Direction(link[i], link[i - 1]));
                if (i < link.Count - 1) directions.Add(Direction(link[i], link[i + 1]));

                if (directions.Count < 2)
                {
                    // A cell with one neighbour turns its end image towards it; a single-cell link
                    // uses 0.
                    view.SetSelectedImage(k_imageEnd, directions.Count == 0 ? 0f : directions[0]);
                }
                else if ((directions[0] - directions[1]) % 180f == 0f)
                {
                    view.SetSelectedImage(k_imageStraight, directions[0] % 180f);
                }
                else
                {
                    // The corner image joins right (0) and up (90) unrotated.
                    bool firstFollowsSecond = (directions[0] - directions[1] + 360f) % 360f == 90f;
                    // Up 90 then right 0 gives (90 - 0 + 360) % 360 = 90, so the rotation is
                    // right's 0. Right 0 then up 90 gives 270, so the rotation is directions[0],
                    // also 0; both orders place the same corner.
                    view.SetSelectedImage(k_imageCorner, firstFollowsSecond ? directions[1] : directions[0]);
                }
            }
        }

        /// <summary>Degrees from one cell to its neighbour: right 0, up 90, left 180, down 270.</summary>
        private float Direction(CellController from, CellController to)
        {
            // Rows grow downwards, so a smaller y means up.
            Vector2 a = GridPosition(from), b = GridPosition(to);
            if (b.x > a.x) return 0f;
            if (b.y < a.y) return 90f;
            return b.x < a.x ? 180f : 270f;
        }

        private bool IsNeighbour(CellController a, CellController b)
        {
            Vector2 pa = GridPosition(a), pb = GridPosition(b);
            // Neighbours share a side: their column and row differences add up to exactly 1, which
            // rules out diagonals.
            return Math.Abs(pa.x - pb.x) + Math.Abs(pa.y - pb.y) == 1;
        }

        private Vector2 GridPosition(CellController cell)
        {
            return new Vector2(cell.m_cellId % m_puzzleData.m_width, cell.m_cellId / m_puzzleData.m_width);
        }

        private List<CellController> LinkOf(CellController cell)
        {
            // The first completed link holding the cell, or null when it is in none.
            return m_completedLinks.Find(l => l.Contains(cell));
        }
    }
}
