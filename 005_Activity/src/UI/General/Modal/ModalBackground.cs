/*
 * Raises OnClick whenever a pointer click lands on this object; Modal subscribes to it to close
 * when background-click closing is enabled.
 */
using UnityEngine.EventSystems;
using General;

namespace UI.General.Modal
{
    public class ModalBackground : ValvotixMonoBehaviour, IPointerClickHandler
    {
        public event System.Action OnClick;
        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }
    }
}
