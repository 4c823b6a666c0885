/*
 * Collects any Collectable found on the object entering this trigger or on one of its ancestors,
 * raises its own CollectedEvent and pops a "+amount" label. The label scales from zero up to its
 * authored scale over 0.4 s, then back to zero over 0.3 s.
 */
using DG.Tweening;
using General;
using TMPro;
using UnityEngine;

namespace Activity.General
{
    public class CollectableCollector : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _collectedAmountText;

        private Vector3 startTextScale = Vector3.zero;
        public System.Action<Collectable> CollectedEvent = (c) => { };

        private void Start()
        {
            // Caches the authored label scale as the pop target, then hides the label until the
            // first pickup.
            startTextScale = _collectedAmountText.transform.localScale;
            _collectedAmountText.transform.localScale = Vector3.zero;
        }

        private void OnTriggerEnter(Collider c)
        {
            var collectable = c.GetComponentInParent<Collectable>();
            Collect(collectable);
        }

        public void Collect(Collectable cc)
        {
            if (cc != null)
            {
                // Raised before cc.Collect, so listeners see the collectable while it is still
                // active.
                CollectedEvent?.Invoke(cc);
                cc.Collect();
                _collectedAmountText.text = "+" + cc.Amount.ToString();
                _collectedAmountText.DOComplete();
                _collectedAmountText.transform.DOScale(startTextScale, 0.4f).From(Vector3.zero).SetEase(Ease.OutBack)
                    .OnComplete(() =>
                    {
                        _collectedAmountText.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
                    });
            }
        }
    }
}
