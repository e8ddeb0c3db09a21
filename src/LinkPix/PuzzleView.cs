/*
 * Holds the puzzle screen's scene references and passes its UI callbacks on as events. Awake hides
 * each part that appears only on request, and Initialise then resets the zoom slider and the link
 * text. PlayIntro and PlayOutro run states on the screen's own Animator, and PlayIntro also raises
 * OnTriggerGridIntro in the same call. The remaining handlers each forward one press, slider value
 * or scroll position to one matching event, and keep no state of their own.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LinkPix
{
    /// <summary>
    /// The puzzle screen: the grid, the timer, the hint button, the tutorial, the completion
    /// ceremony and the in-puzzle credits menu. Its buttons raise the requests.
    /// </summary>
    public sealed class PuzzleView : MonoBehaviour
    {
        /// <summary>
        /// Plays the whole screen's Intro and Outro states.
        /// </summary>
        [SerializeField] private Animator m_animator = null;
        /// <summary>
        /// Switches only between the Warning and Idle states, through SetLinkWarningAnim.
        /// </summary>
        [SerializeField] private Animator m_linkInfoAnimator = null;
        /// <summary>
        /// Cleared by Initialise and otherwise set only through SetLinkInfoText.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_linkInfoText = null;

        [SerializeField] public GridView m_gridView = null;
        [SerializeField] public DynamicBackgroundView m_gridBackgroundView = null;
        [SerializeField] public ScrollRect m_puzzleScrollRect = null;
        [SerializeField] public Transform m_puzzleGridTransform = null;
        [SerializeField] public Slider m_zoomSlider = null;

        /// <summary>
        /// Starts disabled (its own Awake), so the time does not run until its Start is called.
        /// </summary>
        [SerializeField] public PuzzleTimerView m_puzzleTimer = null;
        /// <summary>
        /// Hidden in Awake; ShowAdTimer is the only call here that shows it again.
        /// </summary>
        [SerializeField] public TextMeshProUGUI m_adShowingText = null;

        [SerializeField] public PowerupView m_powerupHintView = null;
        [SerializeField] public TextMeshProUGUI m_hintText = null;
        [SerializeField] public Animator m_hintButtonAnimator = null;
        /// <summary>
        /// Hidden in Awake, and nothing in this class shows it again.
        /// </summary>
        [SerializeField] public GameObject m_hintOverlay = null;

        [SerializeField] public GameObject m_tutorialHolder = null;
        [SerializeField] public GameObject m_tutorialButton = null;
        [SerializeField] public Animator m_tutorialAnimator = null;

        /// <summary>
        /// The completion ceremony, panel, badge, buttons and sticker panel all start hidden in
        /// Awake, and nothing in this class turns them on.
        /// </summary>
        [SerializeField] public GameObject m_puzzleCompleteCeremony = null;
        [SerializeField] public GameObject m_puzzleCompletePanel = null;
        [SerializeField] public TextMeshProUGUI m_puzzleCompleteTime = null;
        [SerializeField] public GameObject m_bestTimeBadge = null;
        [SerializeField] public AnimatedButtonView m_nextButton = null;
        [SerializeField] public AnimatedButtonView m_quitButton = null;
        [SerializeField] public GameObject m_stickerUnlockedPanel = null;
        [SerializeField] public Animator m_stickerUnlockedAnimator = null;
        [SerializeField] public Image m_stickerImage = null;

        /// <summary>
        /// Also hidden in Awake, so the credits menu opens only when other code activates it.
        /// </summary>
        [SerializeField] public CreditsMenuView m_creditsMenuView = null;

        /// <summary>
        /// Each event is raised by exactly one handler below, which passes its argument on
        /// unchanged.
        /// </summary>
        public event Action<Vector2> OnGridMovement;
        public event Action<float> OnZoomLevelChange;
        public event Action OnTriggerGridIntro;
        public event Action OnQuitRequested;
        public event Action OnResetRequested;
        public event Action OnHintRequested;
        public event Action OnNextTutorialRequested;
        public event Action OnStickerDismiss;

        private void Awake()
        {
            // Shown only by the controller: the ad countdown, the hint mode, the tutorial and the
            // completion ceremony, with its buttons.
            m_adShowingText.gameObject.SafeSetActive(false);
            m_hintOverlay.SafeSetActive(false);
            m_tutorialHolder.SafeSetActive(false);
            m_tutorialButton.SafeSetActive(false);
            m_puzzleCompleteCeremony.SafeSetActive(false);
            m_puzzleCompletePanel.SafeSetActive(false);
            m_bestTimeBadge.SafeSetActive(false);
            // The two buttons are AnimatedButtonView components, so their GameObjects are hidden,
            // not the components.
            m_nextButton.gameObject.SafeSetActive(false);
            m_quitButton.gameObject.SafeSetActive(false);
            m_stickerUnlockedPanel.SafeSetActive(false);
            m_creditsMenuView.gameObject.SafeSetActive(false);
        }

        /// <summary>
        /// Setting value on a Unity Slider notifies its onValueChanged listeners when the value
        /// changes, so zoom listeners can hear the reset to 0.
        /// </summary>
        public void Initialise()
        {
            m_zoomSlider.value = 0;
            SetLinkInfoText(string.Empty);
        }

        /// <summary>There are no animation events here, so the grid's intro is triggered at once.</summary>
        public void PlayIntro(Action callback)
        {
            // The callback goes to PlayAnimation with the Intro state, and the grid intro event
            // fires straight after, without waiting for that clip.
            m_animator.PlayAnimation("Intro", callback);
            OnTriggerGridIntro.SafeInvoke();
        }

        public void PlayOutro(Action callback)
        {
            m_animator.PlayAnimation("Outro", callback);
        }

        public void SetLinkInfoText(string text)
        {
            m_linkInfoText.text = text;
        }

        public void SetLinkWarningAnim(bool enable)
        {
            // true selects "Warning" and false selects "Idle"; no other state is reachable from
            // here.
            m_linkInfoAnimator.PlayAnimation(enable ? "Warning" : "Idle");
        }

        public void ShowAdTimer(bool show)
        {
            // The ad countdown text's GameObject is toggled, which reverses the hiding done in
            // Awake.
            m_adShowingText.gameObject.SafeSetActive(show);
        }

        public void OnQuitPressed()
        {
            OnQuitRequested.SafeInvoke();
        }

        public void OnResetPressed()
        {
            OnResetRequested.SafeInvoke();
        }

        public void OnHintPressed()
        {
            OnHintRequested.SafeInvoke();
        }

        public void OnNextTutorialPressed()
        {
            OnNextTutorialRequested.SafeInvoke();
        }

        public void OnStickerDismissPressed()
        {
            OnStickerDismiss.SafeInvoke();
        }

        /// <summary>
        /// Passes the slider's value on unchanged, with no clamping or scaling.
        /// </summary>
        public void OnZoomSliderChanged(float zoomLevel)
        {
            OnZoomLevelChange.SafeInvoke(zoomLevel);
        }

        public void OnScrollValueChanged(Vector2 position)
        {
            // The signature fits ScrollRect.onValueChanged, which passes the normalized scroll
            // position, from 0 to 1 on each axis.
            OnGridMovement.SafeInvoke(position);
        }
    }
}
