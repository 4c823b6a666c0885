/*
 * Turns left and right mouse presses into events each frame, and reports which registered canvas
 * element is visually frontmost. Faders register and unregister themselves. The frontmost one is
 * the visible entry with the highest sibling index, and that index goes with the "global input"
 * events so listeners can tell whether a click belongs to them. A left click raises its global
 * event only when the pointer is not over a button. A right click always raises both of its
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using UI;
using UI.General;
using UnityEngine;
using UnityEngine.Assertions;

public class MouseInputHelper : ValvotixMonoBehaviour
{
    public event Action OnLeftClick = () => { };
    public event Action OnRightClick = () => { };
    public event Action<int> OnLeftClick_forGlobalInput = _ => { };
    public event Action<int> OnRightClick_forGlobalInput = _ => { };

    private readonly List<CanvasGroupFadeController> _canvasElements = new();

    private void Update()
    {
        if (HasLeftClicked())
        {
            OnLeftClick.Invoke();
            if (!GlobalBehaviours.GlobalButtonSet.IsMouseOverAButton())
            {
                int frontmostElementSiblingIndex = GetFrontmostCanvasElementSiblingIndex();
                OnLeftClick_forGlobalInput.Invoke(frontmostElementSiblingIndex);
            }
        }

        if (HasRightClicked())
        {
            OnRightClick.Invoke();
            int frontmostElementSiblingIndex = GetFrontmostCanvasElementSiblingIndex();
            OnRightClick_forGlobalInput.Invoke(frontmostElementSiblingIndex);
        }
    }

    /// <summary>
    /// Returns the largest sibling index among visible registered elements. With none visible it
    /// returns int.MinValue + 1, which is below any real sibling index, since those start at 0.
    /// </summary>
    private int GetFrontmostCanvasElementSiblingIndex()
    {
        CanvasGroupFadeController[] visibleCanvasElements = _canvasElements.Where(e => e.IsVisible).ToArray();
        return !visibleCanvasElements.Any()
            ? int.MinValue + 1
            : visibleCanvasElements.Max(e => e.transform.GetSiblingIndex());
    }

    /// <summary>
    /// Duplicates are ignored, and the canvas check runs only when an element is actually added.
    /// </summary>
    public void RegisterCanvasElement(CanvasGroupFadeController canvasElementFader)
    {
        if (!_canvasElements.Contains(canvasElementFader))
        {
            _canvasElements.Add(canvasElementFader);
            AssertValidCanvasElementsValidList();
        }
    }

    public void UnregisterCanvasElement(CanvasGroupFadeController canvasElementFader)
    {
        if (_canvasElements.Contains(canvasElementFader))
            _canvasElements.Remove(canvasElementFader);
    }

    public static bool HasLeftClicked()
    {
        return Input.GetMouseButtonDown(0);
    }

    public static bool HasRightClicked()
    {
        return Input.GetMouseButtonDown(1);
    }

    /// <summary>
    /// Only the two newest entries are compared, so the check assumes every earlier registration
    /// already passed it when it was added.
    /// </summary>
    private void AssertValidCanvasElementsValidList()
    {
        int numberOfElements = _canvasElements.Count();
        if (numberOfElements == 0) return;
        Canvas lastCanvas = _canvasElements.Last().transform.GetComponentInParent<Canvas>();
        Assert.IsTrue(lastCanvas != null); // the canvas element must be a child of a canvas
        if (numberOfElements == 1 || lastCanvas == null) return;
        Canvas secondToLastCanvas = _canvasElements.ElementAt(numberOfElements - 2).transform.GetComponentInParent<Canvas>();

        // the last canvas element in the list must also me the last canvas in the canvas hierarchy
        Assert.IsTrue(lastCanvas == secondToLastCanvas);
    }
}
