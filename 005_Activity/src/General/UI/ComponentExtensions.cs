/*
 * Extension helpers that show or hide a component by switching its whole GameObject on or off, and
 * that find a descendant by object name.
 */
using UnityEngine;

namespace General.UI
{
    public static class ComponentExtensions
    {
        public static void Show(this Component component)
        {
            SetShown(component, true);
        }

        public static void Hide(this Component component)
        {
            SetShown(component, false);
        }

        public static void SetShown(this Component component, bool shown)
        {
            // A null or destroyed component is ignored, since Unity's overloaded null check also
            // catches destroyed objects.
            if (component == null) { return; }
            component.gameObject.SetActive(shown);
        }

        public static T FindChild<T>(this Component component, string named) where T : Component
        {
            if (component == null) { return default(T); }

            // Passing true includes inactive objects, and the search also covers the component's
            // own GameObject. When names repeat, the first match in hierarchy order wins.
            foreach (T child in component.GetComponentsInChildren<T>(true))
            {
                if (child.name == named)
                {
                    return child;
                }
            }

            return default(T);
        }

        public static GameObject FindChild(this Component component, string named)
        {
            return component.FindChild<Transform>(named)?.gameObject;
        }
    }
}
