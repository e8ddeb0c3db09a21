/*
 * Drives the main menu through the host's commands in fresh games, each with its own temporary
 * save folder, and checks the screen text, view fields, service state and the saved
 * GameProgress.json. The tests cover theme order and locking, the credits store reached from a
 * locked theme, the options submenus, the audio switch kept across a restart, credit and hint
 * purchases, rewarded ads, the support and legal links, and a language change. Several tests earn
 * credits with WatchForRewardView#0, which adds 25 per press, to afford costs of 15 or 50.
 */
using CoreFramework;
using PixelLink;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void MenuOpensWithThemesInOrderLocksAndBalances()
        {
            using var game = new Game();
            string screen = game.Run();
            // Comparing IndexOf positions checks that Animals is listed above Garden, and Garden
            // above Space.
            Assert.True(screen.IndexOf("theme_animals/m_themeName: Animals") < screen.IndexOf("theme_garden/m_themeName: Garden"));
            Assert.True(screen.IndexOf("theme_garden/m_themeName: Garden") < screen.IndexOf("theme_space/m_themeName: Space"));
            // Garden is open with none of its two puzzles done, Space is locked behind a 50-credit
            // cost, and the balance starts at 0.
            Assert.Contains("theme_garden/m_themeProgress: 0 of 2 done", screen);
            Assert.Contains("theme_space/m_lockedImage", screen);
            Assert.Contains("theme_space/m_unlockCost: Unlock: 50 credits", screen);
            Assert.DoesNotContain("theme_garden/m_lockedImage", screen);
            Assert.Contains("m_creditAmountText: Credits: 0", screen);
            // The saved progress holds the array Animals, Garden: the two themes that are open at
            // start.
            Assert.Contains("[\"Animals\",\"Garden\"]", game.Save("GameProgress.json"));
            var view = game.Find<MainMenuView>();
            // Store labels are indexed by pack, here credit pack 2 and hint pack 1.
            Assert.Equal("2000 credits for $9.99", view.m_creditPurchaseText[2].text);
            Assert.Equal("100 hints for 100 credits", view.m_hintPurchaseText[1].text);
        }

        [Fact]
        public void TappingAnUnlockedThemeLoadsTheThemeScreen()
        {
            using var game = new Game();
            game.Run("ThemeButtonView#1.OnPressed");
            var view = game.Find<MainMenuView>();
            // Tapping Garden (button 1) swaps the backdrop and starts the menu's Outro state at
            // once. The theme screen appears only after waiting 0.3 s.
            Assert.Equal("Images/Backgrounds/Garden", view.m_themeBackgroundImage.sprite.name);
            Assert.Equal("Outro", view.GetComponentInChildren<Animator>().currentState);
            Assert.Contains("Theme/m_themeView/m_themeName: Garden", game.Run("wait 0.3"));
        }

        [Fact]
        public void LockedThemeSendsToTheStoreThenUnlocksWhenAffordable()
        {
            using var game = new Game();
            Assert.Contains("You need 50 credits. Visit the credits store?", game.Run("ThemeButtonView#2.OnPressed"));
            Assert.Contains("m_creditsMenu/Label0", game.Run("PopupYesNoView.OnConfirmPressed"));

            // Two rewarded ads at 25 credits each reach exactly the 50 that Space costs, so the
            // popup becomes an unlock offer.
            game.Run("WatchForRewardView#0.OnWatchPressed", "WatchForRewardView#0.OnWatchPressed");
            Assert.Contains("Unlock Space for 50 credits? You have 50 credits.", game.Run("ThemeButtonView#2.OnPressed"));
            string screen = game.Run("PopupYesNoView.OnConfirmPressed");
            // Confirming spends all of it (50 - 50 = 0), and Space is saved as unlocked.
            Assert.Contains("m_creditAmountText: Credits: 0", screen);
            Assert.DoesNotContain("theme_space/m_lockedImage", screen);
            Assert.Contains("Space", game.Save("GameProgress.json"));
        }

        [Fact]
        public void OptionsSubmenusBackExitAndDebugPanel()
        {
            using var game = new Game();
            string screen = game.Run("MainMenuView.OnOptionsPressed");
            Assert.Contains("m_optionsMenu", screen);
            Assert.Contains("m_exitOptionsButton", screen);
            // Each submenu's command and field name come from one word, so Credits gives
            // OnCreditsPressed and m_creditsMenu. The Prev button must bring back the options list
            // every time.
            foreach (var submenu in new[] { "Credits", "Powerup", "Settings" })
            {
                screen = game.Run($"MainMenuView.On{submenu}Pressed");
                Assert.Contains($"m_{submenu.ToLower()}Menu", screen);
                Assert.Contains("m_prevOptionsButton", screen);
                Assert.DoesNotContain("m_optionsMenu", screen);
                screen = game.Run("MainMenuView.OnPrevOptionsPressed");
                Assert.DoesNotContain($"m_{submenu.ToLower()}Menu", screen);
                Assert.Contains("m_optionsMenu", screen);
            }
            // Exit closes the whole options tree, and the debug command toggles its panel on and
            // then off.
            Assert.DoesNotContain("m_rootOptionsMenu", game.Run("MainMenuView.OnExitOptionsPressed"));
            Assert.Contains("m_debugHolder", game.Run("MainMenuView.OnDebugPressed"));
            Assert.DoesNotContain("m_debugHolder", game.Run("MainMenuView.OnDebugPressed"));
        }

        [Fact]
        public void AudioSwitchFlipsLabelAndFlagsAndIsKeptForTheNextStart()
        {
            using var game = new Game();
            string screen = game.Run();
            Assert.Contains("m_audioOnText", screen);
            Assert.DoesNotContain("m_audioOffText", screen);
            screen = game.Run("MainMenuView.OnSettingsPressed", "MainMenuView.OnAudioChangePressed");
            Assert.Contains("m_audioOffText", screen);
            Assert.DoesNotContain("m_audioOnText", screen);
            // The one switch mutes both sound effects and music.
            Assert.True(GlobalDirector.Service<AudioService>().SFXMuted && GlobalDirector.Service<AudioService>().MusicMuted);

            // Restart starts the host again on the same save folder, so the muted state must be
            // read back from disk.
            game.Restart();
            screen = game.Run();
            Assert.Contains("m_audioOffText", screen);
            Assert.DoesNotContain("m_audioOnText", screen);
        }

        [Fact]
        public void BuyingCreditsShowsTheOutcomeAndRefreshesBalances()
        {
            using var game = new Game();
            string screen = game.Run("MainMenuView.OnOptionsPressed", "MainMenuView.OnCreditsPressed", "MainMenuView.OnIAPPurchasePressed credits_500");
            // IAPService's m_answer is only set to Successful below, and this first purchase
            // fails, leaving the balance at 0.
            Assert.Contains("The purchase did not go through. You have not been charged.", screen);
            Assert.Contains("m_creditAmountText: Credits: 0", screen);

            GlobalDirector.Service<IAPService>().m_answer = PurchaseStatus.Successful;
            // Confirm dismisses the failure popup before the same 500-credit pack is bought again.
            screen = game.Run("PopupYesNoView.OnConfirmPressed", "MainMenuView.OnIAPPurchasePressed credits_500");
            Assert.Contains("Your credits have been added.", screen);
            Assert.Contains("m_creditAmountText: Credits: 500", screen);
        }

        [Fact]
        public void BuyingHintsWithCredits()
        {
            using var game = new Game();
            game.Run("WatchForRewardView#0.OnWatchPressed");
            Assert.Contains("Buy 10 hints for 15 credits?", game.Run("MainMenuView.OnHintPurchasePressed 0"));
            string screen = game.Run("PopupYesNoView.OnConfirmPressed");
            // The ad's 25 credits minus the pack's 15 leave 10, and both the menu line and the
            // settings line show it.
            Assert.Contains("m_hintAmountText: Hints: 10  Credits: 10", screen);
            Assert.Contains("m_settingsBalanceText: Hints: 10  Credits: 10", screen);
            // Pack 1 costs 100 credits, more than the 10 left.
            Assert.Contains("You need 100 credits.", game.Run("MainMenuView.OnHintPurchasePressed 1"));
        }

        [Fact]
        public void RewardedAdsDepositCreditsAndHints()
        {
            using var game = new Game();
            // Ad 0 adds 25 credits and ad 1 adds 3 hints. The hint line also shows the credits.
            Assert.Contains("m_creditAmountText: Credits: 25", game.Run("WatchForRewardView#0.OnWatchPressed"));
            Assert.Contains("m_hintAmountText: Hints: 3  Credits: 25", game.Run("WatchForRewardView#1.OnWatchPressed"));
        }

        [Fact]
        public void SupportAndLegalOpenTheirUrls()
        {
            using var game = new Game();
            string id = GlobalDirector.Service<LoginService>().m_playFabID;
            // The support mail's subject is percent-encoded and carries the app version and the
            // player's id from LoginService.
            Assert.Contains($"URL: mailto:gamesupport@studio.example?subject=Pixel%20Link%20Support%20-%20Version%3A%20{Application.version}%20-%20UserID%3A%20{id}&body=",
                game.Run("MainMenuView.OnSupportPressed"));
            Assert.Contains("URL: https://www.studio.example/gamespublishingEULA", game.Run("MainMenuView.OnLegalPressed"));
        }

        [Fact]
        public void OverlayLanguageChangeReloadsTheMenu()
        {
            using var game = new Game();
            // The language change shows in the overlay at once. The menu's own texts change only
            // after the overlay closes and the menu reloads.
            Assert.Contains("Overlay/m_languageText: French", game.Run("MainMenuView.OnOverlayPressed", "OverlayLocalDirector.OnLanguagePressed French"));
            string screen = game.Run("OverlayLocalDirector.OnClosePressed", "wait 0.3");
            Assert.DoesNotContain("Overlay", screen);
            Assert.Contains("theme_animals/m_themeName: Animaux", screen);
            // The French credits label puts a space before the colon.
            Assert.Contains("m_creditAmountText: Crédits : 0", screen);
        }
    }
}
