/*
 * Lays out the children of a rect side by side in equal slices of a reference rect's width,
 * recomputed every late frame and also in the editor.
 */
using General.Extensions;
using UnityEngine;

[ExecuteAlways]
public class CustomHorizontalLayoutGroup : MonoBehaviour
{
    [Header("Set manually so it is not calling GetComponent constantly & functions in editor")]
    [SerializeField] RectTransform _thisRect;
    [SerializeField] RectTransform _referenceRect;


    private void LateUpdate()
    {
        if (_referenceRect != null)
        {
            // Width is split over all children, active or not: with 300 wide and 3 children, each
            // gets 100, placed at x 0, 100 and 200.
            float widthOfInputElements = _referenceRect.rect.width / _thisRect.childCount;
            int index = 0;
            foreach (Transform trans in _thisRect.transform)
            {
                RectTransform rectInput = trans as RectTransform;
                rectInput.pivot = new Vector2(0.0f, 1.0f);
                rectInput.SetWidth(widthOfInputElements);
                rectInput.SetHeight(_referenceRect.rect.height);
                rectInput.anchoredPosition = new Vector2(index * widthOfInputElements, 0);
                index++;
            }
        }
    }
}
