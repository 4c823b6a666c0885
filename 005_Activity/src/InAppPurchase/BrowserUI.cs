/*
 * Hosts an embedded browser page in a full-screen RawImage for an in-app subscription flow. It
 * shows a loading overlay while pages load, and an error modal on failed loads, certificate or
 * fetch errors and browser crashes. LoadURL activates the object and starts a load. The browser's
 * load and error callbacks then clear the loading state, register the page-callable functions,
 * reveal the view and raise OnPageLoaded. Close works in two steps: it navigates to about:blank
 * and hides the view, and the next load or error callback sees the delayed-close flag, stops the
 * browser and deactivates the object.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using General.JaltadorAnalytics;
using General.Globals;
using GlobalBehaviours;
using UI.General.Modal;
using UI.Loading;
using ZenFulcrum.EmbeddedBrowser;

namespace InAppPurchase
{
    public class BrowserUI : MonoBehaviour
    {
        /// <summary>
        /// Raised by every Close call made while the object is active, including when the blank
        /// page is still loading and the object has not yet been deactivated.
        /// </summary>
        public event Action OnClose;
        public event Action<JSONNode> OnPageLoaded;
        public event Action OnPurchaseComplete;
        public event Action OnSubscriptionFlowFinished;
        public Browser Browser => _browser;

        /// <summary>
        /// Showing the view also enables pointer input and the close button and hides the global
        /// button set; hiding reverses all four.
        /// </summary>
        private bool Visible
        {
            get => _browserImage.enabled;
            set
            {
                _browserImage.enabled = value;
                _pointer.enableInput = value;
                _closeButton.gameObject.SetActive(value);
                Singleton<GlobalButtonSet>.Instance?.SetActive(!value);
            }
        }

        /// <summary>
        /// The overlay is toggled only on a real change, so assigning the same value again does not
        /// show or hide it a second time.
        /// </summary>
        private bool Loading
        {
            get => _loading;
            set
            {
                if (value == _loading)
                {
                    return;
                }

                _loading = value;
                if (value)
                {
                    _loadingOverlayController.ShowLoading();
                }
                else
                {
                    _loadingOverlayController.HideLoading();
                }
            }
        }

        [SerializeField] private BrowserUICanvas _canvas;
        [SerializeField] private RawImage _browserImage;
        [SerializeField] private Browser _browser;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Modal _errorModal;
        [SerializeField] private PointerUIGUI _pointer;
        [SerializeField] private LoadingOverlayController _loadingOverlayController;

        private bool _loading;
        /// <summary>
        /// Set when Close had to navigate to about:blank first; the next load or error callback
        /// sees it and finishes the close.
        /// </summary>
        private bool _delayedCloseFlag;
        /// <summary>
        /// Caps on the shorter screen side used for the canvas reference resolution: height in
        /// landscape, width in portrait.
        /// </summary>
        private const int MaxBrowserResolutionX = 1920;
        private const int MaxBrowserResolutionY = 1080;

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
            _browser.onLoad += Browser_onLoad;
            _browser.onCertError += Browser_onError;
            _browser.onFetchError += Browser_onError;
            _browser.onSadTab += Browser_onSadTab;
            // Dismissing the error modal closes the browser too.
            _errorModal.OnClose += Close;
            _errorModal.gameObject.SetActive(false);

            // Hidden at start, so nothing shows until the first non-blank page loads.
            Visible = false;

            _canvas.OnResize += OnCanvasResize;
        }

        /// <summary>
        /// Cancel on the loading overlay closes the browser only while this object is enabled, and
        /// any delayed-close flag left from before is cleared.
        /// </summary>
        private void OnEnable()
        {
            _delayedCloseFlag = false;
            _loadingOverlayController.OnCancel += Close;
        }

        private void OnDisable()
        {
            _loadingOverlayController.OnCancel -= Close;
        }
        
        private void Start()
        {
            ResizeBrowser();
        }

        private void OnCanvasResize()
        {
            ResizeBrowser();
        }

        /// <summary>
        /// Keeps the screen's aspect but caps the shorter side, e.g. a 2560x1440 screen gives a
        /// 1920x1080 reference, while a 1080x2340 portrait screen stays 1080x2340.
        /// </summary>
        private void ResizeBrowser()
        {
            float aspectRatio = (float)Screen.width / Screen.height;
            float referenceResolutionX = Screen.width;
            float referenceResolutionY = Screen.height;
            
            // A square screen takes the portrait branch.
            if (referenceResolutionX > referenceResolutionY)
            {
                // Landscape
                referenceResolutionY = Mathf.Min(Screen.height, MaxBrowserResolutionY);
                referenceResolutionX = aspectRatio * referenceResolutionY;
            }
            else
            {
                // Portrait
                referenceResolutionX = Mathf.Min(Screen.width, MaxBrowserResolutionX);
                referenceResolutionY = referenceResolutionX / aspectRatio;
            }

            _canvas.Scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            _canvas.Scaler.referenceResolution = new Vector2(referenceResolutionX, referenceResolutionY);
        }

        public void Preload()
        {
        }

        /// <summary>
        /// The object is activated before loading so OnEnable has run and the overlay cancel hook
        /// is live; Loading stays true until a load, error or crash callback clears it.
        /// </summary>
        public void LoadURL(string url)
        {
            Debug.Log("LoadURL " + WithoutQuery(url));
            gameObject.SetActive(true);
            _browser.LoadURL(url, true);
            Loading = true;
        }

        public void Close()
        {
            if (!gameObject.activeInHierarchy)
                return;

            // A blank page means the close can finish at once; otherwise the blank load is awaited
            // through the delayed-close flag.
            if (_browser.Url == "about:blank")
            {
                FullyClose();
            }
            else
            {
                _browser.LoadURL("about:blank", true);
                Visible = false;
                _delayedCloseFlag = true;
            }

            OnClose?.Invoke();
        }

        /// <summary>
        /// Registered again on every non-blank load so the page can call the three subscription
        /// handlers; the load info argument is not read.
        /// </summary>
        private void RegisterJS([CanBeNull] JSONNode obj)
        {
            _browser.RegisterFunction("onSubscriptionPurchaseComplete", OnSubscriptionPurchaseComplete);
            _browser.RegisterFunction("onSubscriptionCancel", OnSubscriptionCancel);
            _browser.RegisterFunction("onSubscriptionFinished", OnSubscriptionFinished);
        }

        /// <summary>
        /// Strips the query for logging, e.g. "page?id=5" becomes "page?[withheld]"; null or empty
        /// input gives an empty string.
        /// </summary>
        private static string WithoutQuery(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }

            int queryIndex = url.IndexOf('?');
            if (queryIndex >= 0)
            {
                return url.Substring(0, queryIndex) + "?[withheld]";
            }

            return url;
        }

        private void Browser_onLoad([NotNull] JSONNode obj)
        {
            // Loads that finish after the object was deactivated are ignored.
            if (!gameObject.activeInHierarchy) return;
            Debug.Log($"OnLoad: {WithoutQuery((string)obj["url"])} (status {(int)obj["status"]})");

            // Runs before the blank check so that the about:blank load started by Close completes
            // the close.
            CheckForDelayedCloseFlag();

            if ((string)obj["url"] == "about:blank")
            {
                Loading = false;
                return;
            }

            RegisterJS(obj);

            Visible = true;

            // Statuses of 300 or more, such as 404, count as failures and open the error modal
            // instead of raising OnPageLoaded.
            if ((int)obj["status"] >= 300)
            {
                Debug.LogError(
                    $"Failed to load page: {WithoutQuery((string)obj["url"])} (status {(int)obj["status"]})");
                ShowErrorUI();
            }
            else
            {
                OnPageLoaded?.Invoke(obj);
            }

            Loading = false;
        }

        private void Browser_onError([NotNull] JSONNode obj)
        {
            CheckForDelayedCloseFlag();

            // ERR_ABORTED is not reported, so an interrupted request alone does not open the error
            // modal.
            if ((string)obj["error"] != "ERR_ABORTED")
            {
                Debug.LogError("Browser Page Error " + (string)obj["error"] + " at " +
                               WithoutQuery((string)obj["url"]));
                ShowErrorUI();
            }

            Loading = false;
        }
        
        private void Browser_onSadTab()
        {
            Debug.LogError("Browser Crashed");
            ShowErrorUI();
            Loading = false;
        }

        /// <summary>
        /// The browser view is hidden while the modal is open; dismissing the modal runs Close.
        /// </summary>
        private void ShowErrorUI()
        {
            _errorModal.Open();
            Visible = false;
        }

        /// <summary>
        /// Purchase completion only raises the event and stops the timer; it does not close the
        /// browser.
        /// </summary>
        private void OnSubscriptionPurchaseComplete(JSONNode args)
        {
            OnPurchaseComplete?.Invoke();
            Singleton<AnalyticsManager>.Instance.StopTimer("Windows Stripe Subscription Flow");
        }

        private void OnSubscriptionCancel(JSONNode args)
        {
            Debug.Log("BrowserUI OnSubscriptionCancel");
            Singleton<AnalyticsManager>.Instance.StopTimer("Windows Stripe Subscription Flow");
            Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Cancel Windows Stripe Subscription Flow");
            Close();
        }

        private void OnSubscriptionFinished(JSONNode args)
        {
            Debug.Log("BrowserUI OnSubscriptionFinished");
            OnSubscriptionFlowFinished?.Invoke();
            Close();
        }

        private void CheckForDelayedCloseFlag()
        {
            if (_delayedCloseFlag)
            {
                FullyClose();
            }
        }

        /// <summary>
        /// Final step of every close path: stops the analytics timer and the browser, then
        /// deactivates the object, which also unhooks the overlay cancel in OnDisable.
        /// </summary>
        private void FullyClose()
        {
            Singleton<AnalyticsManager>.Instance.StopTimer("Windows Stripe Subscription Flow");
            _delayedCloseFlag = false;
            _browser.Stop();
            gameObject.SetActive(false);
        }
    }
}
