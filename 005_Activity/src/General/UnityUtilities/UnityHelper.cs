/*
 * Stateless helpers for Unity objects: bounds geometry, fading a hierarchy, random enum choice,
 * single-object lookup, keeping a point inside the camera view, and culling-mask bit arithmetic.
 * The only shared state is the System.Random used for enum picks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace General.UnityUtilities
{
    public class UnityHelper
    {
        private static readonly System.Random RandomHelper = new System.Random();

        public static Bounds CreateBounds(Vector3 min, Vector3 max)
        {
            // Bounds takes a center and a full size, so corners (0,0,0) and (2,4,6) give center
            // (1,2,3) and size (2,4,6).
            return new Bounds((min + max) / 2, max - min);
        }

        public static void SetAlpha(GameObject targetObject, float alpha)
        {
            CanvasGroup canvasGroup = targetObject.GetComponent<CanvasGroup>();

            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }

            // Recurses depth-first, so every descendant receives the same alpha.
            foreach (Transform child in targetObject.transform)
            {
                SetAlpha(child.gameObject, alpha);
            }

            if (targetObject.GetComponent<Renderer>())
            {
                Color c = targetObject.GetComponent<Renderer>().material.color;
                targetObject.GetComponent<Renderer>().material.color = new Color(c.r, c.g, c.b, alpha);
            }
            else if (targetObject.GetComponent<Light>())
            {
                Color c = targetObject.GetComponent<Light>().color;
                targetObject.GetComponent<Light>().color = new Color(c.r, c.g, c.b, alpha);
            }
        }

        public static T RandomEnum<T>()
        {
            // Orders all declared values by random keys and takes the first. An enum with no
            // values yields default(T).
            return Enum.GetValues(typeof(T)).Cast<T>().OrderBy(x => RandomHelper.Next()).FirstOrDefault();
        }

        public static T FindExactlyOneObjectOfType<T>() where T : UnityEngine.Object
        {
            T[] objects = UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

            // Both zero matches and several matches log an error and return null, so callers must
            // check the result.
            if (objects.Length != 1)
            {
                Debug.LogError(
                    $"Failed to FindExactlyOneObjectOfType - found {objects.Length} objects of {typeof(T).Name}");

                return default;
            }

            return objects.First();
        }

        public static Vector3 GetPositionWithinViewport(Vector3 position, float xScreenBorder, float yScreenBorder)
        {
            Assert.IsTrue(xScreenBorder is >= 0 and <= 0.5f);
            Assert.IsTrue(yScreenBorder is >= 0 and <= 0.5f);

            // The point is measured from the main camera's parent, which must exist. The viewport
            // z depth carries through unchanged to ViewportToWorldPoint.
            Vector3 localPosition = position - Camera.main.transform.parent.position;
            var screenPosition = Camera.main.WorldToViewportPoint(localPosition);

            // With a border of 0.1, a viewport x of 0.95 becomes 0.9 and 0.02 becomes 0.1.
            if (screenPosition.x < xScreenBorder)
            {
                screenPosition.x = xScreenBorder;
            }
            else if (screenPosition.x > 1f - xScreenBorder)
            {
                screenPosition.x = 1f - xScreenBorder;
            }

            if (screenPosition.y < yScreenBorder)
            {
                screenPosition.y = yScreenBorder;
            }
            else if (screenPosition.y > 1f - yScreenBorder)
            {
                screenPosition.y = 1f - yScreenBorder;
            }

            return Camera.main.ViewportToWorldPoint(screenPosition);
        }

        public static int TurnOnLayer(int cullingMask, int layerIndex)
        {
            // Shift binds tighter than |, so layer 3 on mask 0b0001 gives 0b1001.
            return cullingMask | 1 << layerIndex;
        }

        public static int TurnOffLayer(int cullingMask, int layerIndex)
        {
            return cullingMask & ~(1 << layerIndex);
        }

        public static int ToggleLayer(int cullingMask, int layerIndex)
        {
            return cullingMask ^ 1 << layerIndex;
        }

        public static bool HasExactlyOneLayer(int objectCulllingMask, int layerIndex)
        {
            // True only when this is the sole set bit, so layer 3 matches 8 but not 9.
            return objectCulllingMask == 1 << layerIndex;
        }
    }
}
