/*
 * Forwards clicks on its button as OnPlayAllRequested, which starts with a no-op handler so it can
 * be raised without a null check.
 */
using System;
using General;
using General.Extensions;
using GlobalBehaviours;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.ActivitySelection
{
    public class PlayAllButton : ValvotixMonoBehaviour
    {
        public event Action OnPlayAllRequested = () => { };

        [SerializeField] private Button _button;

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            OnPlayAllRequested();
        }
    }
}
