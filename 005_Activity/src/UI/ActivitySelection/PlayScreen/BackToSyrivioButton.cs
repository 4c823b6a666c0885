/*
 * Shows the button only on iOS builds whose DebugUtils.Brand is BraleRix. When clicked, it opens
 * the address formed by appending "home" to DebugUtils.SyrivioUrl.
 */
using UnityEngine;
using UnityEngine.UI;

using General.Debugging;
using General.Utilities;

namespace UI.ActivitySelection.PlayScreen
{
    public class BackToSyrivioButton : MonoBehaviour
    {
        [SerializeField] private Button _button = default;

        private void Awake()
        {
            _button.onClick.AddListener(BackToSyrivio);
        }

        /// <summary>
        /// Visibility is applied only when a caller invokes this; nothing here runs it on its own.
        /// </summary>
        public void UpdateVisibility()
        {
            var isSyrivioBrand = DebugUtils.Brand == Branding.Brand.BraleRix;
            var isOnIOS = global::General.ApplicationValvotix.IsIOS;
            base.gameObject.SetActive(isSyrivioBrand && isOnIOS);
        }

        private void BackToSyrivio()
        {
            Application.OpenURL(UrlUtils.Combine(DebugUtils.SyrivioUrl, "home"));
        }
    }
}
