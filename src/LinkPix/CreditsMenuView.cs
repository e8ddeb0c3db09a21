/*
 * Backs the credits screen: it relays exit taps and purchase taps, each purchase carrying the
 * product id, as events. It also fills its text labels from the localisation and IAP services.
 * UpdateIAPText depends on the product list and the label list lining up by position.
 */
using CoreFramework;
using FrameworkOverlay;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LinkPix
{
    public sealed class CreditsMenuView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_creditsInfoText;
        [SerializeField]
        public List<TextMeshProUGUI> m_creditPurchaseText;

        public event Action OnExitRequested;
        public event Action<string> OnIAPPurchaseRequested;

        public void OnExitTapped()
        {
            OnExitRequested.SafeInvoke();
        }

        public void OnIAPPurchaseTapped(string productId)
        {
            OnIAPPurchaseRequested.SafeInvoke(productId);
        }


        /// <summary>
        /// Expects at least three products and three labels in matching order: product 0 is shown
        /// as 100 credits, 1 as 500 and 2 as 2000. Shorter lists throw an index error.
        /// </summary>
        public void UpdateIAPText()
        {
            var localisationService = GlobalDirector.Service<LocalisationService>();
            var iapService = GlobalDirector.Service<IAPService>();

            var products = iapService.GetProducts();

            m_creditPurchaseText[0].text = string.Format(localisationService.GetGameText("BuyCreditsButton"),"100", products[0].m_localisedPriceString);
            m_creditPurchaseText[1].text = string.Format(localisationService.GetGameText("BuyCreditsButton"),"500", products[1].m_localisedPriceString);
            m_creditPurchaseText[2].text = string.Format(localisationService.GetGameText("BuyCreditsButton"),"2000", products[2].m_localisedPriceString);

        }

        public void UpdateBankText(int currencyBalance)
        {
            var localisationService = GlobalDirector.Service<LocalisationService>();
            // The balance is passed as the first argument to the localised format text.
            m_creditsInfoText.text = string.Format(localisationService.GetGameText("NumCreditsDisplay"), currencyBalance);
        }
    }
}
