/*
 * Builds a fixed 1024x1024 checkerboard texture for a puzzle and shows it in an image as a sprite.
 * The cell size is scaled so that the longest side fills the texture. Unlike DrawableGridView, row
 * 0 is drawn at the bottom, and the texture is not changed after Initialise.
 */
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;

namespace LinkPix
{
    public class DynamicBackgroundView : MonoBehaviour
    {
        #region Members 
        [SerializeField]
        public Image m_image;

        private int m_width;
        private int m_height;

        private Vector2 m_gridOffset;

        private Color k_backgroundColour = new Color(0.95f, 0.85f, 0.7f, 1.0f);
        private Color k_backgroundColour2 = new Color(0.91f, 0.79f, 0.6f, 1.0f);
        private Color k_backgroundTransparent = new Color(0, 0, 0, 0f);

        private Vector2 m_gridSize = new Vector2(1024f, 1024f);
        #endregion 

        #region API
        public void Initialise(PuzzleData puzzleData)
        {
            m_width = puzzleData.m_width;
            m_height = puzzleData.m_height;

            var longest = Mathf.Max(m_width, m_height);
            Debug.Log("Grid Dimensions: " + m_width + "," + m_height);
            
            // Integer division drops the remainder. For 30x40 cells, 1024/40 = 25, so the grid
            // covers 750x1000 pixels and leaves transparent strips on the right and top.
            int cellSize = (int)(m_gridSize.x / longest);
            Debug.Log("Cellsize: " + cellSize);

            m_gridOffset.x = m_gridSize.x / 2f - (m_gridSize.x - m_width * cellSize) / 2f;
            m_gridOffset.y = m_gridSize.y / 2f + (m_gridSize.y - m_height * cellSize) / 2f;

            var backgroundColours = new Color[cellSize * cellSize];
            for (int i = 0; i < backgroundColours.Length; i++)
            {
                backgroundColours[i] = k_backgroundColour;
            }

            var backgroundColours2 = new Color[cellSize * cellSize];
            for (int i = 0; i < backgroundColours2.Length; i++)
            {
                backgroundColours2[i] = k_backgroundColour2;
            }

            // Clears the whole texture first, so any area outside the grid is see-through.
            var backgroundTransparent = new Color[1024 * 1024];
            for (int i = 0; i < backgroundTransparent.Length; i++)
            {
                backgroundTransparent[i] = k_backgroundTransparent;
            }

            // The default format has mipmaps, so Apply(true) rebuilds them from the pixels. The
            // sprite pivot is at the bottom-left with 1 pixel per unit.
            var texture = new Texture2D(1024, 1024);
            texture.SetPixels( backgroundTransparent);

            int xCell = (int)m_gridOffset.x / cellSize;
            int yCell = (int)m_gridOffset.y / cellSize;

            Debug.Log("GridOffset: " + m_gridOffset.x + ":" + m_gridOffset.y);

            Debug.Log("offset: " + xCell + ":" + yCell);

            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                {
                    // Same-parity cells get the darker shade; with no row flip, row 0 sits at
                    // pixel y 0.
                    if (x % 2 == 0 && y % 2 == 0 || x % 2 == 1 && y % 2 == 1)
                    {
                        texture.SetPixels(x * cellSize, y * cellSize, cellSize, cellSize, backgroundColours2);
                    }
                    else
                    {
                        texture.SetPixels(x * cellSize, y * cellSize, cellSize, cellSize, backgroundColours);
                    }
                }
            }

            texture.Apply(true);



            m_image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f),1f);
        }
        #endregion 
    }
}
