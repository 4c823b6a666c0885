/*
 * Shows the attached Text only while the pointer is over the object watched by the serialized
 * EventTrigger. Awake adds PointerEnter and PointerExit entries that enable and disable the Text,
 * and OnDestroy removes them again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace General.UnityUtilities
{
    [RequireComponent(typeof(Text))]
    public class HoverTextController : ValvotixMonoBehaviour
    {
        [SerializeField] private EventTrigger _eventTrigger;

        private EventTrigger.Entry _hover;
        private EventTrigger.Entry _release;

        protected override void Awake()
        {
            base.Awake();
            _hover = new()
            {
                eventID = EventTriggerType.PointerEnter
            };
            _hover.callback.AddListener(EnableText);
            _eventTrigger.triggers.Add(_hover);

            _release = new()
            {
                eventID = EventTriggerType.PointerExit
            };
            _release.callback.AddListener(DisableText);
            _eventTrigger.triggers.Add(_release);
        }

        /// <summary>
        /// The trigger may sit on another object that outlives this one, so the entries are taken
        /// out to leave it holding no callbacks into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            _hover.callback.RemoveListener(EnableText);
            _eventTrigger.triggers.Remove(_hover);

            _release.callback.RemoveListener(DisableText);
            _eventTrigger.triggers.Remove(_release);
        }

        public void SetText(string text)
        {
            // Changing the text leaves visibility alone.
            GetComponent<Text>().text = text;
        }

        private void EnableText(BaseEventData data)
        {
            GetComponent<Text>().enabled = true;
        }

        private void DisableText(BaseEventData data)
        {
            GetComponent<Text>().enabled = false;
        }
    }

}
