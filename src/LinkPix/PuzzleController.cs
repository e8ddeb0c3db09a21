/*
 * Runs one puzzle scene as a small state machine: Initialising, then Idling, then Completing. The
 * constructor restores saved progress and elapsed time, creates the hint powerup and starts the
 * machine. Entering Initialising wires the grid controller and view events, then plays the intro,
 * whose callback moves to Idling. While Idling, each frame blocks cell input during multi-touch
 * and runs an interstitial ad countdown. The grid's completion event moves to Completing, which
 * records results and plays a timed ceremony. Both the quit popup and the quit button after the
 * ceremony leave through PlayOutro, which shows an interstitial before returning to the theme
 * scene.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using CoreFramework;

using TMPro;

using DG.Tweening;
using UnityEngine.UI;

using PixelLink;

using FrameworkOverlay;

using Random = UnityEngine.Random;

namespace LinkPix
{
    public sealed class PuzzleController : SceneController
    {
        #region Internal

        /// <summary>
        /// Only two transitions exist, so Completing can be reached only from Idling, and Idling
        /// only from Initialising.
        /// </summary>
        private sealed class ControllerFSM : FSMData
        {
            public enum State
            {
                Initialising,
                Idling,
                Completing,
            }

            public enum Action
            {
                Idle,
                Complete,
            }

            public ControllerFSM()
            {
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
                AddTransitionInfo(Action.Complete, State.Idling, State.Completing);
            }
        }

        #endregion // Internal

        #region Constants

        private const float k_puzzleCompleteStartDelay = 1.0f;

        private const float k_puzzleShrinkDelay = 0.4f;
        private const float k_puzzleShrinkSpeed = 0.7f;
        private const float k_stickerCeremonyDelay = 1.7f;

        /// <summary>
        /// Seconds of idle play that must build up before an ad countdown starts.
        /// </summary>
        private const float k_adShowTime = 300f;

        private const string k_imagePathFormat = "Images/Stickers/{0}";

        #endregion // Constants

        #region Public Events

        public event System.Action OnPuzzleComplete;
        public event System.Action OnPuzzleExit;

        #endregion // Public Events

        #region Publics

        /// <summary>
        /// Only Idling has a per-frame callback, so the ad timer and touch gating run only in that
        /// state.
        /// </summary>
        public override void Update()
        {
            m_fsm.Update();
        }

        #endregion // Publics

        #region Privates

        private string m_levelID = string.Empty;

        //Private

        private PuzzleView m_puzzleView;

        private GridController m_gridController;
        private PuzzleData m_puzzleData;

        private FSM<ControllerFSM> m_fsm;

        private PowerupController m_powerupHint;

        private ZoomPanelController m_zoomPanelController;

        private GameProgressService m_gameProgressService;

        private PuzzleProgressData m_progressData;

        private PopupService m_popupService;

        private IAPService m_iapService;
        private BankService m_bankService;

        private MetricsService m_metricsService;

        /// <summary>
        /// m_adTimer counts play time toward k_adShowTime; m_adCountdownTimer is the visible
        /// countdown before an ad, where zero means no countdown is running.
        /// </summary>
        private float m_adTimer = 0f;
        private float m_adCountdownTimer = 0f;

        private bool m_adTimerRunning = false;
        /// <summary>
        /// Set by the grid through OnCanShowAd; a countdown that ends while this is false keeps
        /// retrying instead of showing the ad.
        /// </summary>
        private bool m_canShowAd = false;

        private bool m_hasBestTime = false;

        private bool m_hintEnabled = false;

        private LocalisationService m_localisationService;

        #endregion // Privates

        public PuzzleController(LocalDirector localDirector, PuzzleView mainView, PuzzleData puzzleData)
         : base(localDirector, mainView, string.Empty)
        {
            m_puzzleView = mainView;
            m_puzzleData = puzzleData;
           
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();

            m_iapService = GlobalDirector.Service<IAPService>();
            m_bankService = GlobalDirector.Service<BankService>();


            // Progress is keyed by the puzzle's id, and the saved play time seeds the timer so a
            // resumed puzzle continues from its earlier elapsed time.
            m_progressData = new PuzzleProgressData(m_puzzleData.m_id);

            m_puzzleView.m_puzzleTimer.SetTime(m_progressData.m_playTime);

            var powerupFactory = localDirector.GetFactory<PowerupFactory>();

            m_powerupHint = powerupFactory.CreatePowerup(PowerupType.Hint, m_puzzleView.m_powerupHintView);
            // The hint powerup stays hidden until the grid reports that a solution is available.
            m_powerupHint.HidePowerupImmediate();

            m_puzzleView.m_hintText.text = m_powerupHint.GetAmount().ToString();

            m_fsm = new FSM<ControllerFSM>();

            // Each state binds a start callback and, for Idling, a per-frame update; the null
            // arguments leave the other slots unbound.
            m_fsm.AddStateBinding(ControllerFSM.State.Initialising, StartInitialisingState, null, null);
            m_fsm.AddStateBinding(ControllerFSM.State.Idling, StartIdlingState, UpdateIdlingState, null);
            m_fsm.AddStateBinding(ControllerFSM.State.Completing, StartCompletingState, null, null);

            m_fsm.Start(ControllerFSM.State.Initialising);
        }

        private void StartInitialisingState()
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();


            m_popupService = GlobalDirector.Service<PopupService>();

            m_gridController = new GridController(m_localDirector, m_puzzleView.m_gridView, m_puzzleView.m_gridBackgroundView, m_puzzleData);

            // Saves the completed links with the current elapsed time, then stores the drawn grid
            // image alongside the progress.
            m_gridController.OnRequestSave += (List<List<CellController>> completedLinks) =>
            {
                m_progressData.Save(completedLinks, m_puzzleView.m_puzzleTimer.GetTime());
                
                m_gridController.m_gridView.m_drawableGrid.SaveImage();                
            };

            // If the countdown is in its last second (nonzero and below 1), it is pushed back to
            // 0.9 so the ad waits a little after the grid changes whether an ad may show.
            m_gridController.OnCanShowAd += (bool canShow) =>
            {
                m_canShowAd = canShow;
                if (m_adCountdownTimer < 1 && m_adCountdownTimer != 0)
                {
                    m_adCountdownTimer = 0.9f;
                }
            };

            // Ads are allowed until the grid reports otherwise.
            m_canShowAd = true;

            m_gridController.OnLinkLengthChanged += (int numLinks) =>
            {
                m_puzzleView.SetLinkInfoText(numLinks.ToString());
                // Warns when the link being drawn is longer than its start cell allows; for
                // example, a start length of 4 with a 5-cell link turns the warning on.
                if (numLinks > 0 && m_gridController.GetCurrentStartLinkLength() < numLinks)
                {
                    m_puzzleView.SetLinkWarningAnim(true);
                }
                else
                {
                    m_puzzleView.SetLinkWarningAnim(false);
                }
            };

            m_gridController.OnPuzzleComplete += () =>
            {
                // The FSM switches to Completing before the outside event and the metrics log run.
                m_fsm.ExecuteAction(ControllerFSM.Action.Complete);
                OnPuzzleComplete.SafeInvoke();

                m_metricsService.LogEvent("Puzzle", m_levelID, "complete");
                
            };

            m_gridController.OnSolutionAvaialableChange += (bool available) =>
            {
                if (available)
                {
                    m_powerupHint.ShowPowerup();
                }
                else
                {
                    m_powerupHint.HidePowerup();
                }
            };

            m_puzzleView.OnGridMovement += OnGridScroll;

            m_puzzleView.OnQuitRequested += () =>
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_exitMenu);

                var popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;

                popupView.SetHeaderText(m_localisationService.GetGameText("QuitPuzzleHeader"));
                popupView.SetBodyText(m_localisationService.GetGameText("QuitPuzzleBody"));

                popupView.OnPopupDecided += (bool confirmed) =>
                {
                    if (confirmed)
                    {
                        // Saves with no link list, only the elapsed time, then saves the grid
                        // image before leaving.
                        m_progressData.Save(null, m_puzzleView.m_puzzleTimer.GetTime());

                        m_gridController.m_gridView.m_drawableGrid.SaveImage();
                        PlayOutro();
                    }
                };
            };

            // The quit button is shown only after the sticker panel is dismissed, so this hides
            // the completion UI before the outro.
            m_puzzleView.m_quitButton.OnAnimationEnd += () =>
            {
                m_puzzleView.m_puzzleCompletePanel.SetActive(false);
                m_puzzleView.m_quitButton.gameObject.SetActive(false);

                m_puzzleView.m_bestTimeBadge.SafeSetActive(false);

                m_puzzleView.m_puzzleCompleteCeremony.SetActive(false);

                PlayOutro();
            };

            m_puzzleView.OnResetRequested += () =>
            {
                m_gridController.Reset();
            };

            m_puzzleView.OnTriggerGridIntro += () =>
            {
                m_gridController.BeginIntro();
            };

            m_gridController.Initialise(m_progressData);

            m_puzzleView.OnHintRequested += OnHintSelected;

            m_puzzleView.OnZoomLevelChange += (float zoomLevel) =>
            {
                m_gridController.m_gridView.m_scrollRect.SetZoomLevel(zoomLevel);
                OnZoomChange(zoomLevel);
            };

            m_gridController.m_gridView.m_scrollRect.OnPinchZoom += (zoomScale) =>
            {
                m_puzzleView.m_zoomSlider.value = zoomScale;
                OnZoomChange(zoomScale);
            };

            m_gridController.OnRequestCellSolution += (CellController cellController) =>
            {
                // A hint is consumed only if the powerup succeeds; the remaining count text is
                // refreshed only then.
                m_powerupHint.TryUsePowerup((success) =>
                {
                    if (success)
                    {
                        m_metricsService.LogEvent("Use Hint");
                        m_gridController.OnHintRequested(cellController);
                        m_puzzleView.m_hintText.text = m_powerupHint.GetAmount().ToString();
                    }
                    else
                    {
                        m_metricsService.LogEvent("Use Hint Fail");
                    }
                });
            };

            // The timer, the ad timer and the Idling state all start only once the intro animation
            // has finished.
            m_puzzleView.PlayIntro(() =>
            {
                m_puzzleView.Initialise();

                m_puzzleView.m_puzzleTimer.Start();

                m_adTimerRunning = true;

                m_fsm.ExecuteAction(ControllerFSM.Action.Idle);

                if (m_gameProgressService.TutorialDone == false)
                {
                    m_puzzleView.m_tutorialHolder.SafeSetActive(true);
                    m_puzzleView.m_tutorialButton.SafeSetActive(false);
                    m_puzzleView.m_tutorialAnimator.PlayAnimation("Tutorial_Drag", () =>
                    {
                        m_puzzleView.m_tutorialButton.SafeSetActive(true);
                    });

                    // Each press hides the button until the next animation finishes, then advances
                    // a page: 1 plays Colour, 2 Undo, 3 Scroll, and 4 closes the tutorial and
                    // marks it completed.
                    m_puzzleView.OnNextTutorialRequested += () =>
                    {
                        m_puzzleView.m_tutorialButton.SafeSetActive(false);
                        m_tutorialPage++;

                        string nextAnim = "Tutorial_Colour";

                        //Lame, but have to hardcode this since the animations aren't consistent
                        if (m_tutorialPage == 2)
                        {
                            nextAnim = "Tutorial_Undo";
                        }
                        else if (m_tutorialPage == 3)
                        {
                            nextAnim = "Tutorial_Scroll";
                        }
                        else if (m_tutorialPage == 4)
                        {
                            m_puzzleView.m_tutorialHolder.SafeSetActive(false);
                            m_gameProgressService.SetTutorialCompleted();
                            return;
                        }

                        m_puzzleView.m_tutorialAnimator.PlayAnimation(nextAnim, () =>
                        {
                            m_puzzleView.m_tutorialButton.SafeSetActive(true);
                        });
                    };
                }
            });

            // Builds a metrics id from the theme name and puzzle index, e.g. theme "Animals" with
            // index 3 gives "Animals - 3"; it is reused for the complete event.
            m_levelID = string.Format("{0} - {1}", PuzzleLocalDirector.s_themeData.m_themeName, PuzzleLocalDirector.s_selectedPuzzleIndex);
            m_metricsService.LogEvent("Puzzle", m_levelID, "start");
        }

        private void StartIdlingState()
        {
       
        }

        private void UpdateIdlingState()
        {

            //Disable cell touch during zooming

            if (Input.touchCount > 1)
            {
                // With two or more touches the player is pinching or panning, so cell touch is
                // turned off to keep gestures from drawing links.
                m_gridController.DisableCellTouch();
            }
            else
            {
                m_gridController.EnableCellTouch();
            }

            //Ad timer

            if (m_adTimerRunning == true)
            {
                if (m_adCountdownTimer > 0)
                {
                    // The on-screen text truncates the remaining time, so 4.6 seconds left shows
                    // as 4.
                    m_adCountdownTimer -= Time.deltaTime;

                    m_puzzleView.m_adShowingText.text = 
                        string.Format(m_localisationService.GetGameText("AdShowing"), (int)m_adCountdownTimer);

                    if (m_adCountdownTimer <= 0)
                    {
                        if (m_canShowAd)
                        {
                            m_adTimerRunning = false;
                            // The timer stays stopped during the ad; it restarts only when the
                            // player declines the ad-free offer or exits the credits menu.
                            ShowAd();
                        }
                        else
                        {
                            // Retries about every 0.9 seconds until the grid allows an ad.
                            m_adCountdownTimer = 0.9f;
                        }
                    }
                }
                else
                {
                    m_adTimer += Time.deltaTime;

                    if (m_adTimer > k_adShowTime)
                    {
                        if (GlobalDirector.Service<AdService>().AreInterstitialAdsReady())
                        {
                            // Starts a five-second visible countdown; from the next frame the
                            // countdown branch runs instead of this one.
                            m_adCountdownTimer = 5;

                            m_puzzleView.ShowAdTimer(true);
                        }
                        else
                        {
                            // Dropping from just over 300 to just over 299 means readiness is
                            // checked again after about one more second of play.
                            m_adTimer -= 1; // Just have this keep counting until the ad is ready
                        }
                    }
                }
            }
        }

        private void ShowAd()
        {
            GlobalDirector.Service<AdService>().ShowInterstitial(() =>
            {
                // Both timers reset so the next ad needs another full k_adShowTime of play.
                m_adTimer = 0;
                m_adCountdownTimer = 0;

                m_puzzleView.ShowAdTimer(false);

                var popupview = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true) as PopupYesNoView;

                popupview.SetHeaderText(m_localisationService.GetGameText("AdFreeHeader"));
                popupview.SetBodyText(m_localisationService.GetGameText("AdFreeBody"));

                popupview.SetLocalisedConfirmButtonText("YES");
                popupview.SetLocalisedCancelButtonText("NO");

                popupview.OnPopupDecided += (bool answer) =>
                {
                    if (answer)
                    {
                        m_puzzleView.m_creditsMenuView.gameObject.SafeSetActive(true);

                        m_puzzleView.m_creditsMenuView.UpdateIAPText();

                        m_puzzleView.m_creditsMenuView.UpdateBankText(m_bankService.GetBalance("credits"));

                        // Both handlers are removed in OnIAPExitRequested, so each accepted offer
                        // adds one pair and removes it on exit.
                        m_puzzleView.m_creditsMenuView.OnIAPPurchaseRequested += OnIAPPurchaseRequested;

                        m_puzzleView.m_creditsMenuView.OnExitRequested += OnIAPExitRequested;
                    }
                    else
                    {
                        m_adTimerRunning = true;
                    }
                };
            });

        }

        private void OnIAPExitRequested()
        {
            m_puzzleView.m_creditsMenuView.gameObject.SafeSetActive(false);

            m_adTimerRunning = true;

            m_puzzleView.m_creditsMenuView.OnIAPPurchaseRequested -= OnIAPPurchaseRequested;

            m_puzzleView.m_creditsMenuView.OnExitRequested -= OnIAPExitRequested;
        }

        private void OnIAPPurchaseRequested(string productId)
        {
            m_iapService.BuyProductID(productId, (status) =>
            {
                // One popup serves every status; an invalid receipt and any other failure share
                // the header but use different body text.
                PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupGameQuestion, true);

                if (status == PurchaseStatus.Successful)
                {
                    popupView.SetLocalisedHeaderText("IAPSuccessHeader");
                    popupView.SetLocalisedBodyText("IAPSuccessBody");
                }
                else if (status == PurchaseStatus.InvalidReceipt)
                {
                    popupView.SetLocalisedHeaderText("IAPFailedHeader");
                    popupView.SetLocalisedBodyText("IAPFailedBody");
                }
                else
                {
                    popupView.SetLocalisedHeaderText("IAPFailedHeader");
                    popupView.SetLocalisedBodyText("IAPFailedNoCharge");
                }

                // The bank balance is refreshed whatever the purchase result.
                m_puzzleView.m_creditsMenuView.UpdateBankText(m_bankService.GetBalance("credits"));
            });
        }

        private void StartCompletingState()
        {
            m_progressData.SaveComplete();

            // The sticker is marked complete only the first time this puzzle is solved in its
            // theme.
            if (m_gameProgressService.IsStickerComplete(PuzzleLocalDirector.s_themeData.m_themeName, PuzzleLocalDirector.s_selectedPuzzleIndex) == false)
            {
                m_gameProgressService.SetStickerComplete(PuzzleLocalDirector.s_themeData.m_themeName, PuzzleLocalDirector.s_selectedPuzzleIndex);
            }

            m_puzzleView.m_puzzleTimer.Stop();

            m_puzzleView.m_puzzleCompleteTime.text = m_puzzleView.m_puzzleTimer.GetTimeString();

            // Elapsed time is cast to whole seconds, so 95.7 seconds is compared and stored as 95.
            m_hasBestTime = m_gameProgressService.HasNewBestTime(PuzzleLocalDirector.s_themeData.m_themeName, PuzzleLocalDirector.s_selectedPuzzleIndex,
                        (int)m_puzzleView.m_puzzleTimer.GetTime());

            if (m_hasBestTime)
            {
                m_gameProgressService.SetPuzzleCompleteTime(PuzzleLocalDirector.s_themeData.m_themeName, PuzzleLocalDirector.s_selectedPuzzleIndex, 
                    (int)m_puzzleView.m_puzzleTimer.GetTime());
            }

            // Stops the ad timer so no ad countdown runs during the ceremony.
            m_adTimerRunning = false;

            m_gridController.PlayPuzzleCompleteCeremony();

            // Timeline: the complete panel and sound come after 1.0 s, the shrink starts at 1.4 s
            // and runs 0.7 s, and the next button appears at 3.1 s.
            Sequence puzzleShrinkSequence = DOTween.Sequence();

            puzzleShrinkSequence.AppendInterval(k_puzzleCompleteStartDelay);

            puzzleShrinkSequence.AppendCallback(() =>
            {
                m_puzzleView.m_puzzleCompletePanel.SetActive(true);
                m_audioService.PlaySFX(AudioIdentifiers.k_completePuzzle);
            });

            puzzleShrinkSequence.AppendInterval(k_puzzleShrinkDelay);

            puzzleShrinkSequence.AppendCallback(() =>
            {
                // Unrestricted movement keeps the scroll rect from pulling the content back while
                // it is tweened to (0, 160, 0) at half scale.
                m_puzzleView.m_puzzleScrollRect.movementType = ScrollRect.MovementType.Unrestricted;
                DOTween.To(() => m_puzzleView.m_puzzleGridTransform.localPosition, x => m_puzzleView.m_puzzleGridTransform.localPosition = x,
                new Vector3(0, 160, 0), k_puzzleShrinkSpeed);

                DOTween.To(() => m_puzzleView.m_puzzleScrollRect.content.transform.localScale,
                x => m_puzzleView.m_puzzleScrollRect.content.transform.localScale = x,
                new Vector3(0.5f, 0.5f, 0.5f), k_puzzleShrinkSpeed);

                if (m_hasBestTime)
                {
                    m_puzzleView.m_bestTimeBadge.SafeSetActive(true);
                }
            });

            puzzleShrinkSequence.AppendInterval(k_stickerCeremonyDelay);

            puzzleShrinkSequence.AppendCallback(() =>
            {
                m_puzzleView.m_nextButton.gameObject.SafeSetActive(true);

                // The rating prompt flag is set once more than one puzzle in this theme is
                // complete.
                if (m_gameProgressService.CountPuzzlesCompleteWithTheme(PuzzleLocalDirector.s_themeData.m_themeName) > 1)
                {
                    ThemeLocalDirector.s_showRatingPrompt = true;
                }

                m_puzzleView.m_nextButton.OnAnimationEnd += () =>
                {
                    m_puzzleView.m_nextButton.gameObject.SafeSetActive(false);

                    // With theme "Animals" and index 3, this loads
                    // Images/Stickers/Sticker_Animals_3.
                    string stickerName = "Sticker_" + PuzzleLocalDirector.s_themeData.m_themeName +
                                        "_" + m_puzzleData.m_index;
                   
                    string path = string.Format(k_imagePathFormat, stickerName);
                    m_puzzleView.m_stickerImage.sprite = Resources.Load<Sprite>(path);
                    m_puzzleView.m_stickerImage.SetNativeSize();

                    m_puzzleView.m_stickerUnlockedPanel.gameObject.SafeSetActive(true);

                    m_puzzleView.OnStickerDismiss += () =>
                    {
                        m_puzzleView.m_stickerUnlockedAnimator.PlayAnimation("Outro", () =>
                        {
                            m_puzzleView.m_stickerUnlockedPanel.gameObject.SafeSetActive(false);

                            m_puzzleView.m_quitButton.gameObject.SetActive(true);
                        });
                    };
                };
            });

            // The ceremony object turns on at once, while the shrink sequence above runs its
            // callbacks later.
            m_puzzleView.m_puzzleCompleteCeremony.SetActive(true);

        }

        private void OnHintSelected()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            // The hint button toggles, so the animation, grid hint mode and overlay all follow the
            // new value together.
            m_hintEnabled = !m_hintEnabled;

            if (m_hintEnabled)
            {
                m_puzzleView.m_hintButtonAnimator.PlayAnimation("Idle_On");
                m_gridController.EnableHint(true);
                m_puzzleView.m_hintOverlay.SafeSetActive(true);
            }
            else
            {
                m_puzzleView.m_hintButtonAnimator.PlayAnimation("Idle_Off");
                m_gridController.EnableHint(false);
                m_puzzleView.m_hintOverlay.SafeSetActive(false);
            }
        }

        /// <summary>
        /// Counts tutorial Next presses; page 1 follows the first press.
        /// </summary>
        private int m_tutorialPage = 0;
      
        /// <summary>
        /// Teardown waits for the view outro and then the interstitial, so cells are destroyed and
        /// the scene switched only after the ad callback.
        /// </summary>
        private void PlayOutro()
        {
            m_gridController.BeginOutro();

            m_puzzleView.PlayOutro(() =>
            {
                GlobalDirector.Service<AdService>().ShowInterstitial(() =>
                {
                    m_gridController.DestroyCells();

                    GlobalDirector.Service<AdService>().HideBanner();

                    OnPuzzleExit.SafeInvoke();

                    m_sceneService.SwitchToScene(SceneIdentifiers.k_theme);
                });
            });
        }

        /// <summary>
        /// Cell visibility is rechecked after every scroll so it matches the new viewport.
        /// </summary>
        private void OnGridScroll(Vector2 newPos)
        {
            m_gridController.m_gridView.OnGridScroll(newPos);
            m_gridController.CellVisibilityTest();
        }

        private void OnZoomChange(float zoomLevel)
        {
            // Zoom input is ignored outside Idling, which keeps the completion shrink tween from
            // being overwritten.
            if (m_fsm.GetCurrentState() != (int)ControllerFSM.State.Idling)
            {
                return;
            }

            if (zoomLevel == 0)
            {
                m_puzzleView.m_puzzleScrollRect.content.transform.localPosition = Vector2.zero;
                m_puzzleView.m_puzzleScrollRect.content.transform.localScale = new Vector3(1, 1, 1);

                // At full zoom-out, unused cells are highlighted once more than 90% of cells are
                // complete; for a 20×20 grid, 361 of 400 gives 0.9025 and turns highlighting on.
                int numCompletedCells = m_progressData.CountCompletedCells();

                int numCells = m_puzzleData.m_width * m_puzzleData.m_height;

                float percentComplete = (float)numCompletedCells / numCells;

                if (percentComplete > 0.9f)
                {
                    m_gridController.HighlightUnusedCells(true);
                }
            }
            else
            {
                m_gridController.HighlightUnusedCells(false);

                float min = 1f;
                // Scale is 1 at zoom 0 and grows linearly; for a cell width of 25.6, max is 4, so
                // a zoom of 0.5 gives 1 + 2 = 3.
                float max = 102.4f / m_gridController.m_gridView.m_cellSize.x;
                float zoomAmount = min + (max * zoomLevel);

                Vector2 zoomVector = new Vector2(zoomAmount, zoomAmount);

                // Dividing by the current scale recovers the unscaled offset, and multiplying by
                // the new scale keeps the same grid point in view; (60, 30) at scale 2 becomes
                // (30, 15), then (90, 45) at scale 3.
                var currentScreenPos = m_puzzleView.m_puzzleScrollRect.content.transform.localPosition / m_puzzleView.m_puzzleScrollRect.content.transform.localScale.x; //@Assumption uniform zoom

                m_puzzleView.m_puzzleScrollRect.content.transform.localPosition = Vector2.zero;
                m_puzzleView.m_puzzleScrollRect.content.transform.localScale = zoomVector;
                m_puzzleView.m_puzzleScrollRect.content.transform.localPosition = (Vector2)currentScreenPos * zoomVector;
            }

            m_gridController.CellVisibilityTest();
        }
    }
}
