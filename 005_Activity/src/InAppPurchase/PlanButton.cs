/*
 * Drives one selectable plan card. On Awake it fills in the price for its period, and shows the
 * undiscounted price as well only when the user has discounted pricing. On click it highlights
 * itself and raises OnClick for the owning panel.
 */
using System;
using UI.General;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.ProceduralImage;
using LeTai.TrueShadow;
using I2.Loc;
using GlobalBehaviours;

namespace InAppPurchase
{
    public class PlanButton : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private SubscriptionPeriod _period;
        [SerializeField] private ProceduralImage _border;
        [SerializeField] private TrueShadow _shadow;
        [SerializeField] private Color _unselectedColor;
        [SerializeField] private Color _selectedColor;
        [SerializeField] private MouseOverCursor _mouseOverCursor;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private LocalizationParamsManager _priceParams;  
        [SerializeField] private Localize _originalPrice;
        [SerializeField] private LocalizationParamsManager _originalPriceParams;

        public event Action OnClick;

        /// <summary>
        /// Starts false, so clicks are ignored until SetInteractable(true) is called.
        /// </summary>
        private bool _interactable;

        private void Awake()
        {
            bool isDiscounted = Global.UserSettings.HasDiscountedPricing();
            string discountedPrice = Pricing.GetPrice(_period == SubscriptionPeriod.Annual, isDiscounted);
            _priceParams.SetParameterValue("PRICE", discountedPrice);
        
            // The undiscounted price label is visible only when a discount applies, but its
            // parameter is set below either way.
            _originalPrice.gameObject.SetActive(isDiscounted);
        
            string price = Pricing.GetPrice(_period == SubscriptionPeriod.Annual, false);
            _originalPriceParams.SetParameterValue("PRICE", price);
        }
        
        /// <summary>
        /// Runs in the editor when inspector values change, so the preview border shows the
        /// unselected color.
        /// </summary>
        private void OnValidate()
        {
            if (_border != null)
                _border.color = _unselectedColor;
        }

        public void SetInteractable(bool interactable)
        {
            _interactable = interactable;
            _mouseOverCursor.enabled = interactable;
            // Half alpha marks the card as unavailable, as the panel does while the user is
            // subscribed.
            _canvasGroup.alpha = interactable ? 1 : 0.5f;
        }

        public void SetCurrentSubscription()
        {
            Select();
        }

        public void Select()
        {
            _border.color = _selectedColor;
            // A selected card gets a border width of 4 and a shadow; Deselect restores a width of
            // 2 and no shadow.
            _border.BorderWidth = 4;
            _shadow.enabled = true;
        }

        public void Deselect()
        {
            _border.color = _unselectedColor;
            _border.BorderWidth = 2;
            _shadow.enabled = false;
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_interactable) return;

            // Select runs before OnClick, so a listener that clears both cards must select this
            // one again.
            Select(); 
            OnClick?.Invoke();
        }
    }
}
