// Stand-ins for the maker's framework services (CoreFramework). Localisation, audio flags, scenes,
// popups, metadata and the bank do their real work here; billing, ads, sign-in and metrics stand
// in for outside services: billing answers unpaid, ads count as shown, sign-in makes a local id.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using TMPro;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>Texts per language from Resources/Localisation/&lt;language&gt;, one "Key=Text" a line.</summary>
    public sealed class LocalisationService
    {
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        public string m_language { get; private set; }

        public event Action OnLanguageChanged;

        public LocalisationService(string language) => Load(language);

        public string GetGameText(string key) => m_texts.TryGetValue(key, out var text) ? text : key;

        public void SetLanguage(string language)
        {
            Load(language);
            OnLanguageChanged.SafeInvoke();
        }

        private void Load(string language)
        {
            var file = Resources.Load<TextAsset>("Localisation/" + language);
            if (file == null) return;
            m_language = language;
            m_texts.Clear();
            foreach (var line in file.text.Split('\n').Where(l => l.Contains('=')))
            {
                int split = line.IndexOf('=');
                m_texts[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r');
            }
        }
    }

    /// <summary>No sound here: requests are logged; the mute flags are kept in the save folder.</summary>
    public sealed class AudioService
    {
        private const string k_fileName = "Audio.json";

        public bool SFXMuted { get; private set; }
        public bool MusicMuted { get; private set; }

        public AudioService()
        {
            var data = JsonWrapper.ReadFile(k_fileName);
            SFXMuted = JsonWrapper.AsBool(JsonWrapper.GetValue(data, "sfxMuted"));
            MusicMuted = JsonWrapper.AsBool(JsonWrapper.GetValue(data, "musicMuted"));
        }

        public void PlayMusic(string id, bool loop) => Debug.Log("Music " + id + (MusicMuted ? " (muted)" : string.Empty));

        public void PlaySFX(string id) => Debug.Log("SFX " + id + (SFXMuted ? " (muted)" : string.Empty));

        public void SetSFXMuted(bool muted)
        {
            SFXMuted = muted;
            Save();
        }

        public void SetMusicMuted(bool muted)
        {
            MusicMuted = muted;
            Save();
        }

        private void Save() => JsonWrapper.WriteFile(k_fileName, new Dictionary<string, object> { ["sfxMuted"] = SFXMuted, ["musicMuted"] = MusicMuted });
    }

    public sealed class SceneService
    {
        public void SwitchToScene(string sceneName) => Engine.LoadScene(sceneName);
    }

    public class PopupView : MonoBehaviour
    {
        public TextMeshProUGUI m_headerText;
        public TextMeshProUGUI m_bodyText;

        internal event Action<PopupView> OnClosed;

        public void SetLocalisedHeaderText(string key) => m_headerText.text = GlobalDirector.Service<LocalisationService>().GetGameText(key);

        public void SetLocalisedBodyText(string key) => m_bodyText.text = GlobalDirector.Service<LocalisationService>().GetGameText(key);

        protected void Close()
        {
            Destroy(gameObject);
            OnClosed.SafeInvoke(this);
        }
    }

    public sealed class PopupYesNoView : PopupView
    {
        public TextMeshProUGUI m_confirmText;
        public TextMeshProUGUI m_cancelText;
        internal bool m_closeOnDecision;

        public event Action<bool> OnPopupDecided;

        public void SetHeaderText(string text) => m_headerText.text = text;

        public void SetBodyText(string text, params object[] args) => m_bodyText.text = args.Length == 0 ? text : string.Format(text, args);

        public void SetLocalisedConfirmButtonText(string key) => m_confirmText.text = GlobalDirector.Service<LocalisationService>().GetGameText(key);

        public void SetLocalisedCancelButtonText(string key) => m_cancelText.text = GlobalDirector.Service<LocalisationService>().GetGameText(key);

        public void OnConfirmPressed() => Decide(true);

        public void OnCancelPressed() => Decide(false);

        private void Decide(bool confirmed)
        {
            OnPopupDecided.SafeInvoke(confirmed);
            if (m_closeOnDecision) Close();
        }
    }

    /// <summary>Popups wait in a queue and show one at a time.</summary>
    public sealed class PopupService
    {
        private readonly List<PopupView> m_queue = new List<PopupView>();

        public PopupView QueuePopup(string popupId, bool closeOnDecision)
        {
            var gameObject = new GameObject(popupId);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            var popup = gameObject.AddComponent<PopupYesNoView>();
            popup.m_closeOnDecision = closeOnDecision;
            popup.SetLocalisedConfirmButtonText("YES");
            popup.SetLocalisedCancelButtonText("NO");
            popup.OnClosed += closed =>
            {
                m_queue.Remove(closed);
                if (m_queue.Count > 0) m_queue[0].gameObject.SetActive(true);
            };
            m_queue.Add(popup);
            gameObject.SetActive(m_queue.Count == 1);
            return popup;
        }
    }

    /// <summary>Reads a list of items from a data file under Resources.</summary>
    public class MetadataLoader<T> where T : ISerializable, new()
    {
        private readonly string m_path;
        private List<T> m_items;

        public MetadataLoader(string path) => m_path = path;

        public List<T> GetAllItems() => m_items ??= JsonWrapper.AsListOfSerializables<T>(JsonWrapper.ParseJsonFromTextAsset(Resources.Load<TextAsset>(m_path)));
    }

    public sealed class MetadataService
    {
        private readonly Dictionary<Type, object> m_loaders = new Dictionary<Type, object>();

        public void RegisterLoader<T>(MetadataLoader<T> loader) where T : ISerializable, new() => m_loaders[typeof(T)] = loader;

        public MetadataLoader<T> GetLoader<T>() where T : ISerializable, new() => m_loaders.TryGetValue(typeof(T), out var loader) ? (MetadataLoader<T>)loader : null;
    }

    /// <summary>Balances per currency, kept in the save folder.</summary>
    public sealed class BankService
    {
        private const string k_fileName = "Bank.json";
        private readonly Dictionary<string, object> m_balances = JsonWrapper.ReadFile(k_fileName);

        public int GetBalance(string currency) => JsonWrapper.AsInt(JsonWrapper.GetValue(m_balances, currency));

        public bool CanAfford(string currency, int amount) => GetBalance(currency) >= amount;

        public void Withdraw(string currency, int amount) => Deposit(currency, -amount);

        public void Deposit(string currency, int amount)
        {
            m_balances[currency] = GetBalance(currency) + amount;
            JsonWrapper.WriteFile(k_fileName, m_balances);
        }
    }

    public enum PurchaseStatus { Successful, InvalidReceipt, Unpaid }

    public sealed class IAPProduct
    {
        public string m_productId;
        public string m_localisedPriceString;
        public string m_currency;
        public int m_amount;
    }

    /// <summary>Billing stand-in: no store is reached, so every purchase answers m_answer, which only a test sets.</summary>
    public sealed class IAPService
    {
        private readonly List<IAPProduct> m_products;

        public PurchaseStatus m_answer = PurchaseStatus.Unpaid;

        public IAPService(List<IAPProduct> products) => m_products = products;

        public List<IAPProduct> GetProducts() => m_products;

        public void BuyProductID(string productId, Action<PurchaseStatus> callback)
        {
            var product = m_products.Find(p => p.m_productId == productId);
            if (product != null && m_answer == PurchaseStatus.Successful)
            {
                GlobalDirector.Service<BankService>().Deposit(product.m_currency, product.m_amount);
            }
            callback.SafeInvoke(m_answer);
        }
    }

    /// <summary>Ad stand-in: interstitials are always ready and close at once; rewarded ads count as watched.</summary>
    public sealed class AdService
    {
        public bool AreInterstitialAdsReady() => true;

        public void ShowInterstitial(Action onClosed)
        {
            Debug.Log("Interstitial ad");
            onClosed.SafeInvoke();
        }

        public void ShowRewardedAd(Action<bool> onFinished) => onFinished.SafeInvoke(true);

        public void HideBanner() { }
    }

    /// <summary>Sign-in stand-in: the id is made on this machine.</summary>
    public sealed class LoginService
    {
        public string m_playFabID = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
    }

    public sealed class MetricsService
    {
        public void LogEvent(params string[] values) => Debug.Log("Metric " + string.Join(" / ", values));

        public void LogSinkCreditsEvent(int amount, string type, string item) => Debug.Log("Metric sink " + amount + " " + type + " " + item);
    }

    /// <summary>Fetched by the menu, never called.</summary>
    public sealed class UserMessageService { }

    /// <summary>Fetched by the menu, never called.</summary>
    public sealed class ConnectionService { }

    /// <summary>Fetched by the menu, never called.</summary>
    public sealed class TransactionService { }
}
