/*
 * Per-axis setters and copy helpers for Transform and RectTransform. Position, scale and Euler
 * angles are struct-valued properties, so each setter reads a copy, changes one axis and writes
 * the copy back. The RectTransform helpers work on anchoredPosition and sizeDelta, the values UI
 * layout uses, rather than localPosition.
 */
using UnityEngine;

namespace General.Extensions
{
    public static class UnityTransformExtensions
    {
        // ################## RectTransform Extensions ##################
        
        // https://forum.unity.com/threads/modify-the-localposition-x-y-z-individually.921518/#post-5981020
        public static void SetLocalPositionX(this RectTransform t, float x)
        {
            // anchoredPosition is the pivot's offset from the anchors, so the same x lands in
            // different places under different anchors.
            t.anchoredPosition = new Vector2(x, t.anchoredPosition.y);
        }
        
        public static void SetLocalPositionY(this RectTransform t, float y)
        {
            t.anchoredPosition = new Vector2(t.anchoredPosition.x, y);
        }
        
        public static void TranslateLocalPosition(this RectTransform t, Vector2 v)
        {
            t.anchoredPosition += v;
        }

        /// <summary>
        /// sizeDelta equals the width only when both horizontal anchors coincide; with stretched
        /// anchors, it is the amount added to the anchor span.
        /// </summary>
        public static float GetWidth(this RectTransform t)
        {
            return t.sizeDelta.x;
        }

        public static float GetHeight(this RectTransform t)
        {
            return t.sizeDelta.y;
        }

        public static void SetWidth(this RectTransform t, float width)
        {
            // Under stretched anchors, this sets the extra size beyond the anchor span, not the
            // absolute width.
            t.sizeDelta = new Vector2(width, t.sizeDelta.y);
        }

        public static void SetHeight(this RectTransform t, float height)
        {
            t.sizeDelta = new Vector2(t.sizeDelta.x, height);
        }
        
        // ################## Transform Extensions ##################
        
        // https://forum.unity.com/threads/modify-the-localposition-x-y-z-individually.921518/#post-5981020
        public static void SetPositionX(this Transform t, float x)
        {
            // Writing t.position.x directly would not compile because position returns a Vector3
            // copy, so the whole vector must be reassigned.
            Vector3 position = t.position;
            position.x = x;
            t.position = position;
        }
        
        public static void SetPositionY(this Transform t, float y)
        {
            Vector3 position = t.position;
            position.y = y;
            t.position = position;
        }
        
        public static void SetPositionZ(this Transform t, float z)
        {
            Vector3 position = t.position;
            position.z = z;
            t.position = position;
        }
        
        public static void SetLocalPositionX(this Transform t, float x)
        {
            // Local setters work relative to the parent, so the resulting world position depends
            // on the parent's transform.
            Vector3 localPosition = t.localPosition;
            localPosition.x = x;
            t.localPosition = localPosition;
        }
        
        public static void SetLocalPositionY(this Transform t, float y)
        {
            Vector3 localPosition = t.localPosition;
            localPosition.y = y;
            t.localPosition = localPosition;
        }
        
        public static void SetLocalPositionZ(this Transform t, float z)
        {
            Vector3 localPosition = t.localPosition;
            localPosition.z = z;
            t.localPosition = localPosition;
        }
        
        public static void SetLocalScaleX(this Transform t, float x)
        {
            Vector3 localScale = t.localScale; 
            localScale.x = x;
            t.localScale = localScale;
        }
        
        public static void SetLocalScaleY(this Transform t, float y)
        {
            Vector3 localScale = t.localScale; 
            localScale.y = y;
            t.localScale = localScale;
        }
        
        public static void SetLocalScaleZ(this Transform t, float z)
        {
            Vector3 localScale = t.localScale; 
            localScale.z = z;
            t.localScale = localScale;
        }

        public static void SetLocalEulerAnglesX(this Transform t, float x)
        {
            // Unity reads local Euler angles back from the rotation, so untouched axes may return
            // equivalent values such as 350 instead of -10.
            Vector3 localEulerAngles = t.localEulerAngles;
            localEulerAngles.x = x;
            t.localEulerAngles = localEulerAngles;
        }
        
        public static void SetLocalEulerAnglesY(this Transform t, float y)
        {
            Vector3 localEulerAngles = t.localEulerAngles;
            localEulerAngles.y = y;
            t.localEulerAngles = localEulerAngles;
        }
        
        public static void SetLocalEulerAnglesZ(this Transform t, float z)
        {
            Vector3 localEulerAngles = t.localEulerAngles;
            localEulerAngles.z = z;
            t.localEulerAngles = localEulerAngles;
        }

        public static void ResetLocal(this Transform t)
        {
            // Places the object at its parent's origin with no rotation and unit scale, so it
            // matches the parent's frame.
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        public static void CopyTransform(this Transform t, Transform other, bool CopyParent = true, bool CopyPos = true, bool CopyRot = true, bool CopyScale = true)
        {
            // The parent is set first, and assigning parent keeps the world pose, so the world
            // position and rotation below are copied exactly either way.
            if (CopyParent) { t.parent = other.parent; }

            if (CopyPos) { t.transform.position = other.position; }
            if (CopyRot) { t.transform.rotation = other.rotation; }
            // Scale is copied as local scale, so it matches other's world scale only when both
            // objects share a parent, as CopyParent ensures.
            if (CopyScale) { t.transform.localScale = other.localScale; }
        }
        
        // https://stackoverflow.com/questions/27624488/unity-find-all-children-with-tag
        public static Transform FindChildrenRecursive(this Transform t, string name)
        {
            // The search is depth-first, so a match deep under an earlier child wins over a
            // shallower one under a later child. t itself is never tested, and null means no
            // match.
            foreach (Transform child in t)
            {
                if (child.name == name)
                    return child;
                Transform found = child.FindChildrenRecursive(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
