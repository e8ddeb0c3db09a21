/*
 * Draws a puzzle's checkerboard background into a point-filtered texture at 12 pixels per cell and
 * shows it as a sprite. FillCell paints one cell a solid colour, RestoreCell repaints its checker
 * shade, and SaveImage writes the texture to disk as a PNG. Initialise must run first, because it
 * sets the dimensions and creates the texture the other methods write to. Puzzle row 0 is drawn at
 * the top of the grid area, since texture rows count upward from the bottom.
 */
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;

namespace LinkPix
{
    public class DrawableGridView : MonoBehaviour
    {
        /// <summary>
        /// Saved under Application.persistentDataPath, and each save overwrites the previous file.
        /// </summary>
        private const string k_screenshotFilePath = "PixelLinkPuzzleProgress.png";

        [SerializeField]
        private Image m_image;

        private int m_width;
        private int m_height;

        private const int k_cellSize=12;
        private Vector2 m_gridOffset;

        private Texture2D m_gridTexture;

        private Color[] m_backgroundColours;
        private Color[] m_backgroundColours2;

        private Color k_backgroundColour = new Color(0.95f, 0.85f, 0.7f, 1.0f);
        private Color k_backgroundColour2 = new Color(0.91f, 0.79f, 0.6f, 1.0f);
        private Color k_backgroundTransparent = new Color(0, 0, 0, 0f);

        /// <summary>
        /// Replaced in Initialise with a square of m_size * k_cellSize pixels.
        /// </summary>
        private Vector2 m_gridSize = new Vector2(1024f, 1024f);

        /// <summary>
        /// The longest side of the puzzle in cells; it sets the texture's side length.
        /// </summary>
        private int m_size = 0;

        public void Initialise(PuzzleData puzzleData)
        {
            m_width = puzzleData.m_width;
            m_height = puzzleData.m_height;

            Debug.Log("Creating grid - x: " + m_width + " y:" + m_height);

            // A 40-wide, 30-tall puzzle gives m_size 40 and a 480x480 texture. The cells fill the
            // bottom 360 pixel rows, and the top 120 stay transparent.
            m_size = Mathf.Max(m_width, m_height);

            m_gridSize = new Vector2(m_size * k_cellSize, m_size * k_cellSize);

            m_gridOffset.x = m_gridSize.x / 2f - (m_gridSize.x - m_width * k_cellSize) / 2f;
            m_gridOffset.y = m_gridSize.y / 2f + (m_gridSize.y - m_height * k_cellSize) / 2f;

            m_backgroundColours =  new Color[k_cellSize * k_cellSize];
            for (int i = 0; i < m_backgroundColours.Length; i++)
            {
                m_backgroundColours[i] = k_backgroundColour;
            }

            m_backgroundColours2 = new Color[k_cellSize * k_cellSize];
            for (int i = 0; i < m_backgroundColours2.Length; i++)
            {
                m_backgroundColours2[i] = k_backgroundColour2;
            }

            var backgroundTransparent = new Color[1024 * 1024];
            for (int i = 0; i < backgroundTransparent.Length; i++)
            {
                 backgroundTransparent[i] = k_backgroundTransparent;
            }

            m_gridTexture = new Texture2D((int)m_gridSize.x, (int)m_gridSize.y, TextureFormat.RGBA32, false);
            m_gridTexture.filterMode = FilterMode.Point;
            m_gridTexture.SetPixels(backgroundTransparent);

            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width;x++)
                {
                    // Cells whose x and y share parity get the darker shade: (0,0) and (1,1) are
                    // dark, (1,0) is light.
                    if(x % 2 == 0 && y%2 == 0 || x%2==1 && y%2==1)
                    {
                        // Flips rows: with height 30, row 0 lands at pixel y 348, at the top of
                        // the drawn area.
                        m_gridTexture.SetPixels(x * k_cellSize, (m_height* k_cellSize) - k_cellSize - (y * k_cellSize), k_cellSize, k_cellSize, m_backgroundColours2);
                    }
                    else
                    {
                        m_gridTexture.SetPixels(x * k_cellSize, (m_height * k_cellSize) - k_cellSize - (y * k_cellSize), k_cellSize, k_cellSize, m_backgroundColours);
                    }
                }
            }

            // The pixel changes show only after Apply uploads them. false skips mipmap generation,
            // and the texture has none anyway.
            m_gridTexture.Apply(false);

            // The pivot is at the bottom-left and the sprite uses 1 pixel per unit.
            m_image.sprite = Sprite.Create(m_gridTexture, new Rect(0.0f, 0.0f, m_gridTexture.width, m_gridTexture.height), new Vector2(0.0f, 0.0f), 1f);
        }

        /// <summary>
        /// Paints an m_size by m_size pixel block opaque red at the texture's bottom-left corner.
        /// </summary>
        public void SetGridCellColour()
        {
            var selectedColours = new Color[m_size * m_size];
            for (int i = 0; i < selectedColours.Length; i++)
            {
                selectedColours[i] = new Color(1.0f, 0f, 0f, 1f);
            }

            m_gridTexture.SetPixels(0, 0, m_size, m_size, selectedColours);

            m_gridTexture.Apply(false);
        }

        public void FillCell(Vector2 gridPos, Color selectedColour)
        {
            var selectedColours = new Color[(k_cellSize*k_cellSize)];
            for(int i =0; i<selectedColours.Length;i++)
            {
                selectedColours[i] = selectedColour;
            }

            // The cast applies to the coordinate before multiplying, so fractions are dropped. For
            // gridPos (2,0) with height 30 this gives posX 24 and posY 348.
            int posX = (int)gridPos.x * k_cellSize;
            int posY = ((m_height* k_cellSize) - (int)gridPos.y * k_cellSize)- k_cellSize;
            m_gridTexture.SetPixels(posX, posY, k_cellSize, k_cellSize, selectedColours);

            // Each call uploads the whole texture again, even though only one cell changed.
            m_gridTexture.Apply(false);
        }

        /// <summary>
        /// Uses FillCell's position maths and Initialise's parity rule, so the cell gets back
        /// exactly the shade it started with.
        /// </summary>
        public void RestoreCell(Vector2 gridPos)
        {
            var x = (int)gridPos.x;
            var y = (int)gridPos.y;

            int posX = (int)gridPos.x * k_cellSize;
            int posY = (m_height * k_cellSize) - (int)gridPos.y * k_cellSize - k_cellSize;

            if (x % 2 == 0 && y % 2 == 0 || x % 2 == 1 && y % 2 == 1)
            {
                m_gridTexture.SetPixels(posX, posY, k_cellSize, k_cellSize, m_backgroundColours2);
            }
            else
            {
                m_gridTexture.SetPixels(posX, posY, k_cellSize, k_cellSize, m_backgroundColours);
            }

            m_gridTexture.Apply(false);
        }

        /// <summary>
        /// Returns the shift needed to centre a non-square grid, in units of a 1024-wide layout.
        /// For 30 wide by 40 tall, cellOffset is 5 and x is 1024/40*5 = 128. A wider grid shifts y
        /// negatively instead, and a square grid gives zero.
        /// </summary>
        public Vector2 GetOffset()
        {
            float cellOffset = 0.0f;
            Vector2 offset = new Vector2();

            var minSize = Mathf.Min(m_width, m_height);
            if(minSize!=m_size)
            {
                cellOffset = (m_size - minSize) / 2.0f;

                if(minSize == m_width)
                {
                    offset.x = (1024f / m_size) * cellOffset;
                }
                else
                {
                    offset.y = -(1024f / m_size) * cellOffset;
                }
            }


            return offset;
        }

        /// <summary>
        /// Writes the texture's current state, including any filled cells.
        /// </summary>
        public void SaveImage()
        {
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, k_screenshotFilePath), m_gridTexture.EncodeToPNG());
        }

    }
}
