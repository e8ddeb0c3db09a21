/*
 * The main menu's UI component, holding the inspector references. It exposes button handlers that
 * only raise C# events, and the controller subscribes to those events. It also has methods that
 * play the animator states and switch which option panels are active. It keeps a single local
 * state, the audio on flag for the on and off label. Theme buttons are parented under a holder,
 * and their selection is forwarded as OnThemeSelected. The controller also writes directly to its
 * public text, image and reward ad fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CoreFramework;
using FrameworkOverlay;

namespace PixelLink
{
    public sealed class MainMenuView : MonoBehaviour
    {
        private const string k_animationIntro = "Intro";
        private const string k_animationIdle = "Idle";

        [SerializeField] private Animator m_mainMenuAnimator = null;

        /// <summary>
        /// Hidden in Awake; OnDebugPressed toggles it.
        /// </summary>
        [SerializeField] private GameObject m_debugHolder = null;

        //Theme Menu
        [SerializeField] public Image m_themeBackgroundImage = null;
        [SerializeField] public RectTransform m_themeButtonHolder = null;

        //Options
        [SerializeField] private GameObject m_rootOptionsMenu = null;
        [SerializeField] private GameObject m_exitOptionsButton = null;
        [SerializeField] private GameObject m_prevOptionsButton = null;
        [SerializeField] private GameObject m_optionsMenu = null;
        [SerializeField] private GameObject m_creditsMenu = null;
        [SerializeField] private GameObject m_powerupMenu = null;
        [SerializeField] private GameObject m_settingsMenu = null;
        [SerializeField] private GameObject m_audioOnText = null;
        [SerializeField] private GameObject m_audioOffText = null;

        [SerializeField] public TextMeshProUGUI m_settingsBalanceText = null;
        [SerializeField] public TextMeshProUGUI m_creditAmountText = null;
        [SerializeField] public TextMeshProUGUI m_hintAmountText = null;
        [SerializeField] public List<TextMeshProUGUI> m_creditPurchaseText = null;
        [SerializeField] public List<TextMeshProUGUI> m_hintPurchaseText = null;

        [SerializeField] public WatchForRewardView m_rewardedAd = null;
        [SerializeField] public WatchForRewardView m_hintRewardedAd = null;

        /// <summary>
        /// Starts true and is changed only by SwitchAudio, so it stays in step with the real mute
        /// state only if SwitchAudio is called once for each toggle.
        /// </summary>
        private bool m_audioOn = true;

        public event Action<ThemeButtonView> OnThemeSelected;
        public event Action OnOverlayRequested;
        public event Action OnOptionsRequested;
        public event Action OnExitOptionsRequested;
        public event Action OnPrevOptionsRequested;
        public event Action OnCreditsRequested;
        public event Action OnPowerupRequested;
        public event Action OnSettingsRequested;
        public event Action<int> OnHintPurchaseRequested;
        public event Action<string> OnIAPPurchaseRequested;
        public event Action OnAudioChangeRequested;
        public event Action OnSupportRequested;
        public event Action OnLegalRequested;

        private void Awake()
        {
            m_debugHolder.SafeSetActive(false);
        }


        /// <summary>
        /// Resets the labels to the audio-on look without touching m_audioOn. The controller calls
        /// SwitchAudio afterwards when sound is muted.
        /// </summary>
        public void Initialise() {
            

            m_audioOnText.gameObject.SafeSetActive(true);
            m_audioOffText.gameObject.SafeSetActive(false);


        }
        /// <summary>
        /// The button handlers below are meant for UI callbacks. Each one only raises its event for
        /// the controller.
        /// </summary>
        public void OnOverlayPressed()
        {
            OnOverlayRequested.SafeInvoke();
        }

        public void OnOptionsPressed()
        {
            OnOptionsRequested.SafeInvoke();
        }
        public void OnCreditsPressed()
        {
            OnCreditsRequested.SafeInvoke();
        }
        public void OnPowerupPressed()
        {
            OnPowerupRequested.SafeInvoke();
        }
        public void OnSettingsPressed()
        {
            OnSettingsRequested.SafeInvoke();
        }

        public void OnDebugPressed()
        {
            m_debugHolder.SafeToggleActive();
        }

        public void OnExitOptionsPressed()
        {
            OnExitOptionsRequested.SafeInvoke();
        }

        public void OnPrevOptionsPressed()
        {
            OnPrevOptionsRequested.SafeInvoke();
        }

        /// <summary>
        /// The index chooses the hint bundle in the controller: 1 is the larger bundle, and any
        /// other value is the smaller one.
        /// </summary>
        public void OnHintPurchasePressed(int hintButtonIndex)
        {
            OnHintPurchaseRequested.SafeInvoke(hintButtonIndex);
        }

        public void OnIAPPurchasePressed(string productId)
        {
            OnIAPPurchaseRequested.SafeInvoke(productId);
        }

        public void OnAudioChangePressed()
        {
           
            OnAudioChangeRequested.SafeInvoke();

        }


        public void OnSupportPressed()
        {
            OnSupportRequested.SafeInvoke();
        }

        public void OnLegalPressed()
        {
            OnLegalRequested.SafeInvoke();
        }


     
        /// <summary>
        /// The callback is handed to the animator helper with the Intro state. The controller
        /// starts its FSM from it.
        /// </summary>
        public void PlayIntro(Action callback)
        {
            m_mainMenuAnimator.PlayAnimation(k_animationIntro, callback);
        }

        public void PlayIdle()
        {
            m_mainMenuAnimator.PlayAnimation(k_animationIdle);
        }

        public void PlayThemePanelIntro()
        {
            m_mainMenuAnimator.PlayAnimation("ThemePanelIntro");
        }


        public void PlayOutro(Action callback=null)
        {
            m_mainMenuAnimator.PlayAnimation("Outro", callback);

        }

        /// <summary>
        /// Opens the options overlay at its root level with the exit button, without resetting any
        /// submenu that was left active.
        /// </summary>
        public void ShowRootOptions()
        {
            m_rootOptionsMenu.gameObject.SafeSetActive(true);
            m_optionsMenu.gameObject.SafeSetActive(true);
            m_exitOptionsButton.gameObject.SafeSetActive(true);
        }

        public void CloseMenu()
        {
            m_rootOptionsMenu.gameObject.SafeSetActive(false);
            m_optionsMenu.gameObject.SafeSetActive(false);
            m_exitOptionsButton.gameObject.SafeSetActive(false);
        }

        /// <summary>
        /// Returns from a submenu to the options root. It hides all three submenus and swaps the
        /// back button for the exit button.
        /// </summary>
        public void PreviousMenu()
        {

            m_exitOptionsButton.gameObject.SafeSetActive(true);
            m_prevOptionsButton.gameObject.SafeSetActive(false);
            m_powerupMenu.gameObject.SafeSetActive(false);
            m_creditsMenu.gameObject.SafeSetActive(false);
            m_settingsMenu.gameObject.SafeSetActive(false);
            m_optionsMenu.gameObject.SafeSetActive(true);
        }


        /// <summary>
        /// Each submenu method swaps the exit button for the back button and hides the options
        /// root. Only this one also hides the powerup menu.
        /// </summary>
        public void ShowCreditsMenu()
        {
            m_prevOptionsButton.gameObject.SafeSetActive(true);
            m_exitOptionsButton.gameObject.SafeSetActive(false);
            m_optionsMenu.gameObject.SafeSetActive(false);
            m_creditsMenu.gameObject.SafeSetActive(true);
            m_powerupMenu.gameObject.SafeSetActive(false);
        }


        public void ShowPowerupMenu()
        {
            m_prevOptionsButton.gameObject.SafeSetActive(true);
            m_exitOptionsButton.gameObject.SafeSetActive(false);
            m_optionsMenu.gameObject.SafeSetActive(false);
            m_powerupMenu.gameObject.SafeSetActive(true);
        }

        public void ShowSettingsMenu()
        {
            m_prevOptionsButton.gameObject.SafeSetActive(true);
            m_exitOptionsButton.gameObject.SafeSetActive(false);
            m_optionsMenu.gameObject.SafeSetActive(false);
            m_settingsMenu.gameObject.SafeSetActive(true);
        }

        /// <summary>
        /// Flips the flag and shows exactly one of the on and off labels to match it.
        /// </summary>
        public void SwitchAudio()
        {
            m_audioOn = !m_audioOn;
            m_audioOnText.gameObject.SafeSetActive(m_audioOn);
            m_audioOffText.gameObject.SafeSetActive(!m_audioOn);
        }


        /// <summary>
        /// Parents the button without keeping its world position and forwards its selection through
        /// OnThemeButtonTapped.
        /// </summary>
        public void AddThemeButton(ThemeButtonView buttonView) {
            buttonView.transform.SetParent(m_themeButtonHolder,false);
            buttonView.OnSelected += OnThemeButtonTapped;
        }

        public void OnThemeButtonTapped(ThemeButtonView btnView){
            OnThemeSelected.SafeInvoke(btnView);
        }
    }
}
