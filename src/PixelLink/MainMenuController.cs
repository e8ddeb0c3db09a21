/*
 * Runs the main menu scene's logic: it fetches shared services from GlobalDirector, starts the
 * menu music, and waits for the game progress service to connect before wiring the view and
 * starting a two-state FSM. Entering the Initialising state builds one theme button per theme in
 * index order, fills the price and balance labels, and subscribes handlers to every view event:
 * menu navigation, audio toggling, store purchases, hint purchases, support and legal links, and
 * theme selection. Spending credits always goes through a yes/no popup. The bank labels are
 * refreshed after each change. Picking an unlocked theme stores its data and background in static
 * fields on ThemeLocalDirector and switches to the theme scene.
 */
using UnityEngine;


using CoreFramework;
using FrameworkOverlay;
using LinkPix;



using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;


namespace PixelLink
{


    public sealed class MainMenuController : Controller
    {
        /// <summary>
        /// Resources path templates; {0} takes the theme name here and the theme's image name in
        /// the background template below.
        /// </summary>
        private const string k_imagePathFormat = "Images/ThemeButtonIcons/{0}";
        private const string k_themeBGImagePathFormat = "Images/Backgrounds/{0}";

        private const string k_supportEmail = "gamesupport@studio.example";
        /// <summary>
        /// Template for the support mail link, with slots for the address, the encoded subject and
        /// the encoded body.
        /// </summary>
        private const string k_supportURLFormat = "mailto:{0}?subject={1}&body={2}";
        /// <summary>
        /// Subject slots are the game title, the application version and the login service's user
        /// ID.
        /// </summary>
        private const string k_supportSubjectFormat = "{0} Support - Version: {1} - UserID: {2}";

        private ThemeDataLoader m_themeDataLoader = null;


        private const string k_themeButtonPrefab = "Prefabs/ThemeButton";

        /// <summary>
        /// Builds the localisation key for a theme's display name, e.g. theme name Forest gives key
        /// Theme_Forest.
        /// </summary>
        private const string k_themeNameFormat = "Theme_{0}";
        LocalisationService m_localisationService = null;

        /// <summary>
        /// Static, so it outlives this controller: after the first intro finishes, later visits to
        /// the menu scene play the idle animation instead.
        /// </summary>
        private static bool s_playedIntro = false;

        /// <summary>
        /// Set by SetOnLanuageChange and read in OnOverlayClosed to decide whether to reload the
        /// menu.
        /// </summary>
        private bool m_languageChanged = false;

        private FSM<MainMenuControllerFSM> m_fsm = null;
        private AudioService m_audioService = null;
        private UserMessageService m_userMessageService = null;
        private ConnectionService m_connectionService = null;
        SceneService m_sceneService = null;
        GameProgressService m_gameProgressService = null;
        TransactionService m_transactionService = null;
        PopupService m_popupService = null;
        MainMenuView m_mainMenuView = null;
        BankService m_bankService = null;
        IAPService m_iapService = null;
        PuzzleDataLoader m_puzzleDataLoader = null;
        MetricsService m_metricsService = null;

        /// <summary>
        /// Resolves the services once and keeps them in fields for the handlers below. View
        /// subscriptions and the FSM start are deferred until the game progress service reports a
        /// connection, so no menu input is handled before progress data is available.
        /// </summary>
        public MainMenuController(LocalDirector localDirector, MainMenuView mainView) : base(localDirector)
        {
            m_mainMenuView = mainView;
            m_themeDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<ThemeData>() as ThemeDataLoader;
            m_bankService = GlobalDirector.Service<BankService>();
            m_iapService = GlobalDirector.Service<IAPService>();
            m_puzzleDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<PuzzleData>() as PuzzleDataLoader;
            m_audioService = GlobalDirector.Service<AudioService>();
            m_audioService.PlayMusic(AudioIdentifiers.k_musicMainMenu, true);
            m_userMessageService = GlobalDirector.Service<UserMessageService>();
            m_connectionService = GlobalDirector.Service<ConnectionService>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_transactionService = GlobalDirector.Service<TransactionService>();
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();
            m_sceneService = GlobalDirector.Service<SceneService>();

            m_fsm = new FSM<MainMenuControllerFSM>();
            // Initialising has only an enter callback; Idling has both enter and exit callbacks,
            // and both of those are empty.
            m_fsm.AddStateBinding(MainMenuControllerFSM.State.Initialising, StartInitialisingState);
            m_fsm.AddStateBinding(MainMenuControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);


            // The overlay and options subscriptions are added here rather than at construction, so
            // those buttons do nothing until the connection is ready.
            m_gameProgressService.CallWhenConnected(() => {
                m_mainMenuView.OnOverlayRequested += OnOverlayRequested;
                m_mainMenuView.OnOptionsRequested += OnOptionsRequested;
                if (!s_playedIntro)
                {
                    // On the first visit the FSM starts only after the intro animation finishes,
                    // so theme buttons and store labels are built after the intro.
                    m_mainMenuView.PlayIntro(() => {
                        s_playedIntro = true;

                        m_fsm.Start<MainMenuControllerFSM.State>(MainMenuControllerFSM.State.Initialising);
                    });
                }
                else
                {
                    m_mainMenuView.PlayIdle();
                    m_fsm.Start<MainMenuControllerFSM.State>(MainMenuControllerFSM.State.Initialising);
                }
            });

        }
        /// <summary>
        /// Drives the FSM each frame; the controller has no other per-frame work.
        /// </summary>
        public override void Update()
        {
            m_fsm.Update();
        }

        /// <summary>
        /// Removes only the two handlers added in the constructor; the lambda handlers added during
        /// initialisation are not removed here.
        /// </summary>
        public override void OnDispose()
        {

            m_mainMenuView.OnOverlayRequested -= OnOverlayRequested;
            m_mainMenuView.OnOptionsRequested -= OnOptionsRequested;
        }

        /// <summary>
        /// Enter callback of Initialising, so it runs once per controller. It builds the theme
        /// list, fills the store and balance labels, and attaches all remaining view handlers. The
        /// localisation and metrics services are fetched here rather than in the constructor, and
        /// the handlers below rely on these fields.
        /// </summary>
        private void StartInitialisingState()
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();
            // Records a language switch so that closing the overlay can reload the scene with the
            // new texts.
            m_localisationService.OnLanguageChanged += SetOnLanuageChange;

            List<ThemeData> allThemes = m_themeDataLoader.GetAllItems();

            // Orders the buttons by m_themeIndex: for each i from 0 to Count-1 the inner loop adds
            // every theme whose index equals i. A theme with an index outside that range gets no
            // button, and two themes sharing an index both get one.
            for (int i = 0; i < allThemes.Count;i++){
                for (int j = 0; j < allThemes.Count; j++)
                {
                    if (allThemes[j].m_themeIndex == i)
                    {
                        var theme = allThemes[j];
                       
                        GameObject buttonObject = ResourceUtils.LoadAndInstantiateGameObject(k_themeButtonPrefab, theme.m_id);
                        
                        ThemeButtonView btnView = buttonObject.GetComponent<ThemeButtonView>();
                        btnView.m_background.color = theme.m_themeButtonColour;
                        btnView.m_themeData = theme;
                        btnView.m_themeName.text = m_localisationService.GetGameText(string.Format(k_themeNameFormat, theme.m_themeName));
                        // The progress label receives the total number of puzzles in the theme
                        // first and the number completed second.
                        int numTotalPuzzles = m_puzzleDataLoader.GetAllItemsWithTheme(theme.m_themeName).Count;
                        btnView.m_themeProgress.text = string.Format(m_localisationService.GetGameText("ThemeButtonProgress"), numTotalPuzzles, m_gameProgressService.CountPuzzlesCompleteWithTheme(theme.m_themeName));
                        string imagePath = string.Format(k_imagePathFormat, theme.m_themeName);
                        
                        btnView.m_themeImage.sprite = Resources.Load<Sprite>(imagePath);
                        m_mainMenuView.AddThemeButton(btnView);

                        // Cleared first so that unlocked themes show no cost text.
                        btnView.m_unlockCost.text = string.Empty;
                        if (!m_gameProgressService.IsThemeUnlocked(btnView.m_themeData.m_themeName))
                        {
                            // A locked theme with an unlock value of zero or less is unlocked on
                            // the spot and never shows the lock image.
                            if (btnView.m_themeData.m_unlockValue <= 0)
                            {
                                m_gameProgressService.UnlockTheme(btnView.m_themeData.m_themeName);
                            }
                            else
                            {
                                btnView.m_lockedImage.SafeSetActive(true);
                                btnView.m_unlockCost.text = string.Format(m_localisationService.GetGameText("ThemeCostText"), btnView.m_themeData.m_unlockValue);
                            }

                        }
                    }
                  
                }
            }

            // Needs at least three products, because indices 0 to 2 map to the 100, 500 and 2000
            // credit labels. The quantities are label text only.
            var products = GlobalDirector.Service<IAPService>().GetProducts();

            m_mainMenuView.m_creditPurchaseText[0].text = string.Format(m_localisationService.GetGameText("BuyCreditsButton"), "100", products[0].m_localisedPriceString);
            m_mainMenuView.m_creditPurchaseText[1].text = string.Format(m_localisationService.GetGameText("BuyCreditsButton"), "500", products[1].m_localisedPriceString);
            m_mainMenuView.m_creditPurchaseText[2].text = string.Format(m_localisationService.GetGameText("BuyCreditsButton"), "2000", products[2].m_localisedPriceString);
            // These hint labels show the amount and cost pairs 10 for 15 and 100 for 100, the same
            // values the hint purchase handler charges.
            m_mainMenuView.m_hintPurchaseText[0].text = string.Format(m_localisationService.GetGameText("BuyHintsButton"), "10", 15);
            m_mainMenuView.m_hintPurchaseText[1].text = string.Format(m_localisationService.GetGameText("BuyHintsButton"), "100", 100);

            m_mainMenuView.PlayThemePanelIntro();


            // Fills the balance labels before the options menus can be opened.
            UpdateBankText();
            m_mainMenuView.OnExitOptionsRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_exitMenu);
                
                m_mainMenuView.CloseMenu();
            };
            m_mainMenuView.OnPrevOptionsRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_exitMenu);

                m_mainMenuView.PreviousMenu();
            };
            // A successful rewarded ad only triggers a refresh of the labels here; the reward
            // itself is not deposited by this handler.
            m_mainMenuView.m_rewardedAd.OnAdWatched += (success) => {
                if (success)
                    UpdateBankText();
            };
            m_mainMenuView.m_hintRewardedAd.OnAdWatched += (success) => {
                if (success)
                    UpdateBankText();
            };

            m_mainMenuView.OnCreditsRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                UpdateBankText();
                m_mainMenuView.ShowCreditsMenu();
            };
            m_mainMenuView.OnPowerupRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                UpdateBankText();
                m_mainMenuView.ShowPowerupMenu();
            };
            m_mainMenuView.OnSettingsRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                m_mainMenuView.ShowSettingsMenu();
            };

            m_mainMenuView.Initialise();
            // The view starts in the audio-on look after Initialise, so it is flipped once when
            // sound effects are already muted.
            if (m_audioService.SFXMuted)
            {
                m_mainMenuView.SwitchAudio();
            }

            // Sound effects and music are each toggled from their own current value; only the
            // sound effect flag is mirrored by the view's on and off text.
            m_mainMenuView.OnAudioChangeRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                m_mainMenuView.SwitchAudio();
                m_audioService.SetSFXMuted(!m_audioService.SFXMuted);
                m_audioService.SetMusicMuted(!m_audioService.MusicMuted);
            };

            m_mainMenuView.OnIAPPurchaseRequested += (productId) => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                // Every purchase outcome queues a result popup and refreshes the balances; only
                // Successful gets the success texts.
                m_iapService.BuyProductID(productId,(status)=> {

                    var popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion,true);
                    if (status == PurchaseStatus.Successful)
                    {
                        popup.SetLocalisedHeaderText("IAPSuccessHeader");
                        popup.SetLocalisedBodyText("IAPSuccessBody");
                    }
                    else if (status == PurchaseStatus.InvalidReceipt)
                    {
                        popup.SetLocalisedHeaderText("IAPFailedHeader");
                        popup.SetLocalisedBodyText("IAPFailedBody");
                    }
                    else { 
                        popup.SetLocalisedHeaderText("IAPFailedHeader");
                        popup.SetLocalisedBodyText("IAPFailedNoCharge");
                    }
                    UpdateBankText();

                }
                );
            };

            // Button index 1 buys 100 hints for 100 credits; any other index buys 10 for 15. Both
            // rewards are above 1, so the plural item name is always used. Credits are withdrawn
            // only after the player confirms the popup, and the cancel action is empty.
            m_mainMenuView.OnHintPurchaseRequested += (hintButtonIndex) =>
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                int cost = 15;
                int reward = 10;
                if (hintButtonIndex == 1)
                {
                    cost = 100;
                    reward = 100;
                }
                string itemName = m_localisationService.GetGameText("PowerupName");
                if (reward > 1) {
                    itemName = m_localisationService.GetGameText("PowerupNamePlural");
                }
               
                if(m_bankService.CanAfford("credits", cost)){
                    ShowConfirmPopup(itemName, cost, reward,
                        () => {
                            m_bankService.Withdraw("credits", cost);
                            m_bankService.Deposit(PowerupType.Hint.ToString(), reward);
                            m_metricsService.LogSinkCreditsEvent(cost, MetricsIdentifiers.k_typePurchase, "Hints");
                            UpdateBankText();
                        },
                        () => { });

                }
                else
                {
                    // Without enough credits, this popup asks whether to open the credits store.
                    // The cost fills the body text.
                    var popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;
                    popup.SetHeaderText(m_localisationService.GetGameText("GoToCreditsStoreHeader"));
                    popup.SetBodyText(m_localisationService.GetGameText("GoToCreditsStoreBody"), cost);
                    popup.OnPopupDecided += (confirmed) => {
                        if (confirmed)
                        {
                            m_mainMenuView.ShowCreditsMenu();
                        }
                    };
                }

            };
            

            m_mainMenuView.OnSupportRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                // The user ID comes from the login service and goes into the mail subject.
                string userID = GlobalDirector.Service<LoginService>().m_playFabID; 
                string gameTitleName = "Pixel Link";
                // Subject and body are passed through StringExtension.FormatURL before being
                // placed in the mail link. The body is empty.
                string subjLine = StringExtension.FormatURL(string.Format(k_supportSubjectFormat, gameTitleName, Application.version, userID));

                string bodyLine = StringExtension.FormatURL(string.Empty);
                string fullURL = string.Format(k_supportURLFormat, k_supportEmail, subjLine, bodyLine);
                Application.OpenURL(fullURL);
            };



            m_mainMenuView.OnLegalRequested += () => {
                m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                Application.OpenURL("https://www.studio.example/gamespublishingEULA");
            };
            // Buttons without theme data are ignored. The background image is swapped to the
            // selected theme before the lock check, so even a locked theme shows its background. A
            // locked theme never opens here: the handler offers a purchase or the store and then
            // returns.
            m_mainMenuView.OnThemeSelected += (themeButtonView) => {
                if (themeButtonView.m_themeData != null)
                {
                    m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
                    string imagePath = string.Format(k_themeBGImagePathFormat, themeButtonView.m_themeData.m_imageName);
                    m_mainMenuView.m_themeBackgroundImage.sprite = Resources.Load<Sprite>(imagePath);
                    if (!m_gameProgressService.IsThemeUnlocked(themeButtonView.m_themeData.m_themeName))
                    {
                        if (themeButtonView.m_themeData.m_unlockValue > 0)
                        {
                            int cost = themeButtonView.m_themeData.m_unlockValue;
                            // Affordability is checked when the popup is built. The withdrawal
                            // happens later, when the player confirms.
                            if (m_bankService.CanAfford("credits", cost))
                            {
                                var popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;
                                popup.SetHeaderText(m_localisationService.GetGameText("ConfirmHintPurchaseHeader"));

                                string themeName = m_localisationService.GetGameText(string.Format(k_themeNameFormat, themeButtonView.m_themeData.m_themeName));
                                string formattedCost = string.Format("{0} {1}", themeButtonView.m_themeData.m_unlockValue,
                                    m_localisationService.GetGameText("CreditsText"));

                                // The body text receives the localised theme name, the cost with
                                // the localised credits word, and the current credit balance.
                                string bodyText = string.Format(m_localisationService.GetGameText("ConfirmPackPurchaseBody"), themeName, formattedCost, m_bankService.GetBalance("credits"));
                                popup.SetBodyText(bodyText);
                                popup.OnPopupDecided += (confirmed) =>
                                {
                                    if (confirmed)
                                    {
                                        // On confirmation the credits are taken, the lock image is
                                        // hidden and the theme is marked unlocked. The player must
                                        // tap the button again to open the theme.
                                        m_bankService.Withdraw("credits", cost);
                                        themeButtonView.m_lockedImage.SafeSetActive(false);
                                        m_gameProgressService.UnlockTheme(themeButtonView.m_themeData.m_themeName);
                                        UpdateBankText();
                                        m_metricsService.LogSinkCreditsEvent(cost, MetricsIdentifiers.k_typePurchase, "Theme");

                                    }
                                };
                            }
                            else {
                                var popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;
                                popup.SetHeaderText(m_localisationService.GetGameText("GoToCreditsStoreHeader"));
                                popup.SetBodyText(m_localisationService.GetGameText("GoToCreditsStoreBody"),cost);
                                popup.OnPopupDecided += (confirmed) =>
                                {
                                    if (confirmed)
                                    {
                                        m_mainMenuView.ShowCreditsMenu();
                                    }
                                };
                            }


                        }
                        // Reached for every locked theme, including one with an unlock value of
                        // zero or less, which has no popup.
                        return;
                    }


                    // This static field and s_themeData in LoadTheme carry the selection into the
                    // theme scene. The scene switch waits for the outro animation to finish.
                    ThemeLocalDirector.s_themeSprite = m_mainMenuView.m_themeBackgroundImage.sprite;
                    m_mainMenuView.PlayOutro(() => {
                        LoadTheme(themeButtonView.m_themeData);

                    });
                }
            };

        }

        private void StartIdlingState()
        {

            


        }

        /// <summary>
        /// Builds the hint confirmation popup. The body receives the reward count, the item name
        /// and the cost with the localised credits word. Confirming runs callbackConfirmed; any
        /// other answer runs callbackCancelled.
        /// </summary>
        private void ShowConfirmPopup(string itemName, int cost, int reward, Action callbackConfirmed, Action callbackCancelled = null)
        {
            var popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;
            popup.SetHeaderText(m_localisationService.GetGameText("ConfirmHintPurchaseHeader"));
            string formattedCost = string.Format("{0} {1}", cost,
                m_localisationService.GetGameText("CreditsText"));

            string bodyText = string.Format(m_localisationService.GetGameText("ConfirmHintPurchaseBody"), reward,itemName,formattedCost);
            popup.SetBodyText(bodyText);
            popup.OnPopupDecided += (confirmed) => {
                if (confirmed)
                {
                    callbackConfirmed.SafeInvoke();
                }
                else {
                    callbackCancelled.SafeInvoke();
                }
            };
    }


        /// <summary>
        /// Rewrites the three balance labels from the bank. The hints display and the settings
        /// balance use the same template, which receives the hint balance and then the credit
        /// balance.
        /// </summary>
        private void UpdateBankText() {

            m_mainMenuView.m_creditAmountText.text = string.Format(m_localisationService.GetGameText("NumCreditsDisplay"),m_bankService.GetBalance("credits"));
            m_mainMenuView.m_hintAmountText.text = string.Format(m_localisationService.GetGameText("NumHintsDisplay"), m_bankService.GetBalance(PowerupType.Hint.ToString()),m_bankService.GetBalance("credits"));

            m_mainMenuView.m_settingsBalanceText.text = string.Format(m_localisationService.GetGameText("NumHintsDisplay"), m_bankService.GetBalance(PowerupType.Hint.ToString()), m_bankService.GetBalance("credits"));

        }

        /// <summary>
        /// Plays the enter sound effect and opens the root options panel.
        /// </summary>
        private void OnOptionsRequested() {
            m_audioService.PlaySFX(AudioIdentifiers.k_enterMenu);
            m_mainMenuView.ShowRootOptions();
        }



        /// <summary>
        /// Stores the theme data before switching scenes so that the theme scene can read it. It
        /// also removes the language handler and hides the banner ad.
        /// </summary>
        private void LoadTheme(ThemeData themeData) {
            Debug.Log("Load Theme");
            //This is to pass down theme specifics to Theme Scene
            ThemeLocalDirector.s_themeData = themeData;

            m_sceneService.SwitchToScene(SceneIdentifiers.k_theme);

            // Removed because this controller stops reacting once the theme scene is loading.
            m_localisationService.OnLanguageChanged -= SetOnLanuageChange;

            GlobalDirector.Service<AdService>().HideBanner();
        }

        /// <summary>
        /// The overlay reports its closing through OnOverlayClosed, which handles a language change
        /// made while it was open.
        /// </summary>
        private void OnOverlayRequested()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            OverlayLocalDirector.ShowOverlay(OnOverlayClosed);
        }

        private void EndIdlingState()
        {
           
        }

        private void SetOnLanuageChange() {
            m_languageChanged = true;
        }

        /// <summary>
        /// If the language changed, the menu scene is reloaded so that all texts are rebuilt. The
        /// handler is removed first, so it is not left on the service.
        /// </summary>
        private void OnOverlayClosed()
        {
          if (m_languageChanged) {
                var localisationService = GlobalDirector.Service<LocalisationService>();
                localisationService.OnLanguageChanged -= SetOnLanuageChange;
                m_sceneService.SwitchToScene(SceneIdentifiers.k_mainMenu);
            }
        }

        /// <summary>
        /// Transition table for the controller's FSM.
        /// </summary>
        private sealed class MainMenuControllerFSM : FSMData
        {
            public enum Action
            {
                Idle,
            }

            public enum State
            {
                Initialising,
                Idling,
            }

            public MainMenuControllerFSM()
            {
                // The Idle action moves Initialising to Idling.
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
            }
        }
    }
}
