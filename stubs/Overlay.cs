// Stand-in for the maker's overlay package (FrameworkOverlay): the overlay with a language choice
// and a close button, and the button that watches a rewarded ad for a reward.
using System;
using CoreFramework;
using TMPro;
using UnityEngine;

namespace FrameworkOverlay
{
    public sealed class OverlayLocalDirector : MonoBehaviour
    {
        public TextMeshProUGUI m_languageText;
        private Action m_onClosed;

        public static void ShowOverlay(Action onClosed)
        {
            var overlay = new GameObject("Overlay").AddComponent<OverlayLocalDirector>();
            overlay.m_onClosed = onClosed;
            overlay.m_languageText.text = GlobalDirector.Service<LocalisationService>().m_language;
        }

        public void OnLanguagePressed(string language)
        {
            GlobalDirector.Service<LocalisationService>().SetLanguage(language);
            m_languageText.text = GlobalDirector.Service<LocalisationService>().m_language;
        }

        public void OnClosePressed()
        {
            Destroy(gameObject);
            m_onClosed.SafeInvoke();
        }
    }

    /// <summary>Shows a rewarded ad and deposits m_amount of m_currency when it was watched.</summary>
    public sealed class WatchForRewardView : MonoBehaviour
    {
        public string m_currency;
        public int m_amount;

        public event Action<bool> OnAdWatched;

        public void OnWatchPressed()
        {
            GlobalDirector.Service<AdService>().ShowRewardedAd(watched =>
            {
                if (watched) GlobalDirector.Service<BankService>().Deposit(m_currency, m_amount);
                OnAdWatched.SafeInvoke(watched);
            });
        }
    }
}
