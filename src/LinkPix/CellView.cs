/*
 * Drives the visuals of one board cell and forwards pointer down, up and enter to subscribers as
 * events carrying itself. Initialise resets the per-use state on a pooled view, hides it and
 * creates the number image, so it must come before the selection calls. A selector overlay appears
 * on selection, a completion or highlight overlay shares one slot, and the number switches to a
 * contrasting colour. Visibility is switched by SetVisible or by VisibilityTest's screen-bounds
 * check. Despawn destroys the overlays and detaches the object to the scene root.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LinkPix
{
    public sealed class CellView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
    {
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private GameObject m_textPrefab;
        [SerializeField]
        private GameObject m_selectorPrefab;
        [SerializeField]
        private GameObject m_completedPrefab;
        [SerializeField]
        private GameObject m_highlightPrefab;
        [SerializeField]
        private GameObject m_startburstPrefab;
        [SerializeField]
        private RectTransform m_rectTransform;
        [SerializeField]
        private Transform m_numberHolder;
        [SerializeField]
        private Transform m_selectorHolder;
        [SerializeField]
        private Transform m_completedHolder;
        [SerializeField]
        private Transform m_starburstHolder;
        [SerializeField]
        private List<Sprite> m_numberSprites;
        [SerializeField]
        private List<Sprite> m_selectedSprites;
        [SerializeField]
        private List<Sprite> m_selectedHighlightSprites;
        private Color k_colourGrey = new Color((float)(233.0 / 255.0), (float)(202.0 / 255.0), (float)(153.0 / 255.0));
        private Color k_colourBlack = new Color((float)(0 / 255.0), (float)(0 / 255.0), (float)(0.0 / 255.0));
        private Color k_colourWhite = new Color((float)(255 / 255.0), (float)(255 / 255.0), (float)(255 / 255.0));
        private GameObject m_completed;
        private GameObject m_selector;
        private Image m_linkImage;
        private Color m_cellColour;
        /// <summary>
        /// Applied to the completion overlay when SetCompleted animates; it must be set through
        /// SetCompletedColour before that call.
        /// </summary>
        public Color m_completedColour;
        /// <summary>
        /// This field and m_visibleBoardSize must be assigned before VisibilityTest, which reads
        /// the parent's position and scale.
        /// </summary>
        public Transform m_parentTransform;
        private bool m_colourIsDark;
        private bool m_isCompleted;
        private bool m_isVisible;
        /// <summary>
        /// Margin in local units added beyond the ±540 horizontal and ±800 vertical bounds that
        /// VisibilityTest checks.
        /// </summary>
        private int k_visibilitySize = 64;
        /// <summary>
        /// Remembers the last selector sprite index so that SetCompleted can switch to the
        /// highlight sprite of the same shape.
        /// </summary>
        private int m_selectorSpriteIndex;
        public Vector2 m_visibleBoardSize;

        public event Action<CellView> OnCellTouchDown;
        public event Action<CellView> OnCellTouchUp;
        public event Action<CellView> OnCellTouchEnter;

        public void Awake()
        {
            // Keeps the pooled cell alive across scene loads. Unity applies this only to root
            // objects, which is why Despawn detaches the cell and calls it again.
            DontDestroyOnLoad(transform.gameObject);
        }

        public void Initialise(CellData cellData)
        {
            // All per-use flags are cleared because the view comes back from a pool with the
            // previous puzzle's state.
            m_isVisible = false;
            m_colourIsDark = false;
            m_isCompleted = false;
            m_selectorSpriteIndex = 0;
            m_linkImage = null;

            // The cell starts hidden; SetVisible, BeginEnterAnimation or VisibilityTest show it
            // later.
            gameObject.SafeSetActive(false);

            m_cellColour = cellData.m_colour;
            // A count of zero creates no number, so m_linkImage stays null and marks the cell as
            // blank for the visibility checks.
            SetLinkText(cellData.m_numLinks.ToString());

            if (m_linkImage != null)
            {
                m_linkImage.color = m_cellColour;
            }

            // Computes luminance with Rec. 709 weights. Pure red (1,0,0) gives 0.2126, which is
            // below 0.5, so the cell counts as dark and its number turns white when selected. Pure
            // green gives 0.7152, so its number turns black.
            var brightness = m_cellColour.r * 0.2126 + m_cellColour.g * 0.7152 + m_cellColour.b * 0.0722;

            if (brightness < 0.5)
            {
                m_colourIsDark = true;
            }
        }

        /// <summary>
        /// The text is parsed as an int and number n uses sprite n-1, so "1" maps to
        /// m_numberSprites[0]. Text that is not numeric throws, and a number beyond the sprite
        /// count is out of range.
        /// </summary>
        public void SetLinkText(string linkText)
        {
            if (linkText != "0")
            {
                var textObject = Instantiate(m_textPrefab);
                // SetParent keeps the world transform here, which changes the local scale, so the
                // scale is reset to 1 below.
                textObject.transform.SetParent(m_numberHolder);

                int index = int.Parse(linkText);
                m_linkImage = textObject.GetComponent<Image>();
                m_linkImage.sprite = m_numberSprites[index-1];

                textObject.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Does nothing until SetSelected has created the selector.
        /// </summary>
        public void SetSelectedColour(Color colour)
        {
            if (m_selector != null)
            {
                m_selector.GetComponent<Image>().color = colour;
            }
        }
        
        public void SetCompletedColour(Color colour)
        {
            m_completedColour = colour;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnCellTouchDown.SafeInvoke(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnCellTouchUp.SafeInvoke(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnCellTouchEnter.SafeInvoke(this);
        }

        /// <summary>
        /// Completed cells ignore selection. The selector is created once and reused until
        /// SetDeselected or Despawn destroys it.
        /// </summary>
        public void SetSelected(bool updateNumberColour)
        {
            if( m_isCompleted)
            {
                return;
            }

            if (m_selector == null)
            {
                m_selector = Instantiate(m_selectorPrefab);
                // Passing false keeps the prefab's local layout inside the holder.
                m_selector.transform.SetParent(m_selectorHolder, false);
                m_selector.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            if(updateNumberColour)
            {
                SetNumberColour();
            }
            
        }

        /// <summary>
        /// Picks a contrasting number colour: white on a dark cell, black on a light one.
        /// </summary>
        public void SetNumberColour()
        {
            if(m_linkImage != null)
            {
                if (m_colourIsDark)
                {
                    m_linkImage.color = k_colourWhite;
                }
                else
                {
                    m_linkImage.color = k_colourBlack;
                }
            }
        }

        /// <summary>
        /// A completed cell keeps its contrast colour; any other cell returns its number to the
        /// cell colour.
        /// </summary>
        public void SetDeselected()
        {
            if( m_selector != null)
            {
                Destroy(m_selector);
                m_selector = null;
            }

            if( m_isCompleted)
            {
                SetNumberColour();
            }
            else if (m_linkImage != null)
            {
                m_linkImage.color = m_cellColour;
            }
        }

        /// <summary>
        /// The completed flag is set first, so later SetSelected calls are ignored even when no
        /// animation plays. OnComplete runs at once when not animating or when the object is
        /// inactive, because an inactive object cannot play the animation. Otherwise OnComplete
        /// runs when the "Completed" animation ends.
        /// </summary>
        public void SetCompleted(bool animate = true, Action OnComplete=null)
        {
            m_isCompleted = true;

            if (animate)
            {
                if(!gameObject.activeSelf)
                {
                    OnComplete.SafeInvoke();
                }
                else
                {
                    if (m_selector != null)
                    {
                        m_selector.GetComponent<Image>().color = k_colourWhite;
                        
                        // Uses the index stored by the last SetSelectedImage or
                        // SetSelectedHighlightImage call, so the path shape is kept while the
                        // sprite set changes.
                        m_selector.GetComponent<Image>().sprite = m_selectedHighlightSprites[m_selectorSpriteIndex];
                    }

                    // Replaces any overlay already in the shared slot, such as one from
                    // HighlightCell.
                    if (m_completed != null)
                    {
                        Destroy(m_completed);
                    }

                    m_completed = Instantiate(m_completedPrefab);
                    m_completed.transform.SetParent(m_completedHolder, false);
                    m_completed.GetComponent<Image>().color = m_completedColour;
                    m_completed.transform.localScale = new Vector3(1f, 1f, 1f);

                    var starburst = Instantiate(m_startburstPrefab);
                    starburst.transform.SetParent(m_starburstHolder, false);
                    starburst.transform.localScale = new Vector3(0.05f, 0.05f, 6.80529f);

                    m_animator.enabled = true;

                    // When the animation finishes, the selector and the completion overlay are
                    // removed and the animator is turned off before the callback runs.
                    m_animator.PlayAnimation("Completed", ()=> 
                    {
                        if (m_selector != null)
                        {
                            Destroy(m_selector);
                        }

                        if (m_completed != null)
                        {
                            Destroy(m_completed);
                        }

                        m_animator.enabled = false;
                        OnComplete.SafeInvoke();
                    });
                }


            }
            else
            {
                OnComplete.SafeInvoke();
            }

            // Runs in every branch immediately, not when the animation ends.
            SetNumberColour();


        }

        /// <summary>
        /// Clears completion and restores the number's cell colour; any overlays are left as they
        /// are.
        /// </summary>
        public void SetUnused()
        {
            m_isCompleted = false;

            if (m_linkImage != null)
            {
                m_linkImage.color = m_cellColour;
            }
        }

        public void SetSelectedImage(int imageIndex, float rotation=0f)
        {
            // The index is stored even when no selector exists, so a later SetCompleted still has
            // it.
            m_selectorSpriteIndex = imageIndex;

            if (m_selector != null)
            {
                m_selector.GetComponent<Image>().sprite = m_selectedSprites[imageIndex];
                m_selector.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rotation));
            }
        }

        public void SetSelectedHighlightImage(int imageIndex, float rotation=0f)
        {
            m_selectorSpriteIndex = imageIndex;

            if (m_selector != null)
            {
                m_selector.GetComponent<Image>().sprite = m_selectedHighlightSprites[imageIndex];
                m_selector.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rotation));
            }
        }

        /// <summary>
        /// Only numbered or completed cells are shown; blank cells that are not completed stay
        /// hidden.
        /// </summary>
        public void BeginEnterAnimation()
        {
            if (m_linkImage != null || m_isCompleted)
            {
                SetVisible();
            }
        }


        public void BeginExitAnimation()
        {
            if (m_linkImage == null && m_isCompleted)
            {
            }
        }

        public void SetVisible()
        {
            if (m_linkImage != null || m_isCompleted)
            {
                m_isVisible = true;

                gameObject.SafeSetActive(true);
            }
        }

        public void SetInvisible()
        {
            m_isVisible = false;

            gameObject.SafeSetActive(false);
        }

        /// <summary>
        /// Shares the m_completed slot with the completion overlay, so highlighting replaces that
        /// overlay and disabling removes whichever one is present.
        /// </summary>
        public void HighlightCell(bool enable)
        {
            if (m_completed != null)
            {
                Destroy(m_completed);
            }

            if(enable)
            {
                m_completed = Instantiate(m_highlightPrefab);
                m_completed.transform.SetParent(m_completedHolder, false);
                m_completed.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                m_completed.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Unlike SetVisible, this check does not skip blank cells. The active state is changed
        /// only when the result differs from m_isVisible.
        /// </summary>
        public void VisibilityTest()
        {
            var visible = true;

            var parent = m_parentTransform;

            // For example, a parent at x 0 with scale 2, a cell at local x 300 and board x 0 gives
            // 600, which is under 540+64=604, so the cell stays visible.
            var posX = parent.localPosition.x + (m_rectTransform.localPosition.x - m_visibleBoardSize.x) * parent.localScale.x;
            if ( posX > 540 + k_visibilitySize || posX < -540 - k_visibilitySize)
            {
                visible = false;
            }

            // The vertical position uses the same formula as the horizontal one, but against ±800
            // plus the margin.
            var posY =  parent.localPosition.y + (m_rectTransform.localPosition.y - m_visibleBoardSize.y) * parent.localScale.y;

            if (posY > 800 + k_visibilitySize || posY < -800 - k_visibilitySize)
            {
                visible = false;
            }

            if( m_isVisible != visible)
            {
                m_isVisible = visible;

                if(visible)
                {
                    gameObject.SafeSetActive(true);
                }
                else
                {
                    gameObject.SafeSetActive(false);
                }
            }
        }

        /// <summary>
        /// Numbered cells play "PuzzleComplete" and then hide; blank cells hide at once.
        /// </summary>
        public void PlayPuzzleCompleteCeremony()
        {
            if (m_linkImage != null)
            {
                m_animator.enabled = true;
                m_animator.PlayAnimation("PuzzleComplete", ()=> { 
                    m_animator.enabled = false;
                    gameObject.SafeSetActive(false);
                });
            }
            else
            {
                gameObject.SafeSetActive(false);
            }
          
        }

        /// <summary>
        /// Destroys the children created during use so the pooled view starts clean. Initialise
        /// resets m_linkImage for the next use.
        /// </summary>
        public void Despawn()
        {
            if( m_selector != null)
            {
                Destroy(m_selector);
                m_selector = null;
            }

            if(m_completed != null)
            {
                Destroy(m_completed);
            }

            if (m_linkImage != null)
            {
                Destroy(m_linkImage.gameObject);
            }

            // Detaching to the scene root lets DontDestroyOnLoad take effect on the pooled object.
            transform.SetParent(null);

            DontDestroyOnLoad(transform.gameObject);

        }
    }
}
