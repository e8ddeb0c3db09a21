using System;
using UnityEngine;

namespace LinkPix
{
    /// <summary>
    /// Lays the cells out on a 1024 board inside the scroll rect's content, row 0 at the top.
    /// </summary>
    public sealed class GridView : MonoBehaviour
    {
        private const float k_boardSize = 1024f;

        [SerializeField] public DrawableGridView m_drawableGrid = null;
        [SerializeField] public ZoomScrollRect m_scrollRect = null;

        public Vector2 m_cellSize;

        public void Initialise(PuzzleData puzzleData)
        {
            float cellSize = k_boardSize / Mathf.Max(puzzleData.m_width, puzzleData.m_height);
            m_cellSize = new Vector2(cellSize, cellSize);
            m_drawableGrid.Initialise(puzzleData);
        }

        /// <summary>The shorter side is centred on the board by the drawable grid's offset.</summary>
        public void AddCell(CellView cellView, int x, int y)
        {
            Vector2 offset = m_drawableGrid.GetOffset();
            cellView.transform.SetParent(m_scrollRect.content, false);
            cellView.transform.localPosition = new Vector3((x + 0.5f) * m_cellSize.x + offset.x, -(y + 0.5f) * m_cellSize.y + offset.y, 0);
            cellView.m_parentTransform = m_scrollRect.content;
            cellView.m_visibleBoardSize = new Vector2(k_boardSize / 2f, -k_boardSize / 2f);
        }

        /// <summary>Keeps the board's centre within the board's own scaled extent.</summary>
        public void OnGridScroll(Vector2 position)
        {
            var content = m_scrollRect.content;
            float limit = k_boardSize / 2f * content.localScale.x;
            content.localPosition = new Vector3(Math.Clamp(position.x, -limit, limit), Math.Clamp(position.y, -limit, limit), 0);
        }
    }
}
