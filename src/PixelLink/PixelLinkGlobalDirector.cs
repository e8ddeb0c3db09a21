/*
 * Registers the game's services in order when the global director starts, then switches to the
 * main menu scene. Each loader is registered on the metadata service before that service itself is
 * registered. The in-app purchase service gets its three credit products here.
 */
using System.Collections.Generic;
using CoreFramework;

namespace PixelLink
{
    /// <summary>
    /// The program's start: registers every service the game fetches, then opens the main menu.
    /// </summary>
    public sealed class PixelLinkGlobalDirector : GlobalDirector
    {
        private const string k_defaultLanguage = "English";

        protected override void OnRegisteringServices()
        {
            RegisterService(new LocalisationService(k_defaultLanguage));
            RegisterService(new AudioService());
            RegisterService(new SceneService());
            RegisterService(new PopupService());

            var metadataService = new MetadataService();
            // Later code finds these loaders by item type; ThemeController asks for PuzzleData and
            // casts the result to PuzzleDataLoader.
            metadataService.RegisterLoader(new ThemeDataLoader());
            metadataService.RegisterLoader(new PuzzleDataLoader());
            RegisterService(metadataService);

            RegisterService(new BankService());
            // In the order of the menu's 100, 500 and 2000 credit labels.
            RegisterService(new IAPService(new List<IAPProduct>
            {
                new IAPProduct { m_productId = "credits_100", m_localisedPriceString = "$0.99", m_currency = "credits", m_amount = 100 },
                new IAPProduct { m_productId = "credits_500", m_localisedPriceString = "$3.99", m_currency = "credits", m_amount = 500 },
                new IAPProduct { m_productId = "credits_2000", m_localisedPriceString = "$9.99", m_currency = "credits", m_amount = 2000 },
            }));
            RegisterService(new AdService());
            RegisterService(new LoginService());
            RegisterService(new MetricsService());
            RegisterService(new UserMessageService());
            RegisterService(new ConnectionService());
            RegisterService(new TransactionService());
            RegisterService(new GameProgressService());
            RegisterService(new PoolService());

            // Runs only after every registration above, because the menu scene's controllers fetch
            // these services.
            Service<SceneService>().SwitchToScene(SceneIdentifiers.k_mainMenu);
        }
    }
}
