// Stand-in for the Unity engine's Transform and RectTransform: written from the callers in this repository, not the
// engine itself. Parents and children, sibling order, local and world position/rotation/scale are real (world
// values are composed from the parents' position, rotation and scale); RectTransform keeps its layout values
// and derives its rect from them, without a layout pass.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> ChildList = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => _localPosition; set { _localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => _localRotation; set { _localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => _localScale; set { _localScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 position) => this.position + rotation * Vector3.Scale(lossyScale, position);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 position) => Vector3.Scale(Quaternion.Inverse(rotation) * (position - this.position), Inverse(lossyScale));
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformVector(Vector3 vector) => Vector3.Scale(Quaternion.Inverse(rotation) * vector, Inverse(lossyScale));

        private static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get => _parent;
            // Unity logs a warning when a RectTransform's parent is set through this property and
            // points to SetParent. This stub says nothing and always keeps the world position.
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount => ChildList.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= ChildList.Count) throw new UnityException("Transform child out of bounds");
            return ChildList[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (var p = parent; p != null; p = p._parent)
                if (p == this) { Debug.LogError("Can't set a transform's parent to itself or one of its children."); return; }
            var was = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var sceneData = root.gameObject.SceneData;
            DetachFromParent();
            SetParentRaw(parent);
            if (parent == null) gameObject.SceneData = sceneData;
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = Vector3.Scale(scale, Inverse(ps));
            }
            gameObject.HierarchyActiveChanged(was);
            // Only OnTransformParentChanged is sent, down the moved subtree. Unity also sends
            // OnTransformChildrenChanged to the old and new parent, and this stub does not.
            foreach (var go in gameObject.Tree().ToArray())
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb && mb.Awoken && !mb.Dead) EngineLoop.SendMessage(mb, "OnTransformParentChanged");
        }

        internal void SetParentRaw(Transform parent)
        {
            _parent = parent;
            parent?.ChildList.Add(this);
            hasChanged = true;
        }

        internal void DetachFromParent()
        {
            if (_parent == null) return;
            _parent.ChildList.Remove(this);
            _parent = null;
        }

        internal virtual void CopyFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        // Takes the place of another transform on the same game object (AddComponent<RectTransform>).
        internal void TakeOver(Transform old)
        {
            CopyFrom(old);
            _parent = old._parent;
            if (_parent != null) _parent.ChildList[_parent.ChildList.IndexOf(old)] = this;
            foreach (var c in old.ChildList) { c._parent = this; ChildList.Add(c); }
            old.ChildList.Clear();
            old._parent = null;
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            if (n.Length == 0) return this;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "..") { t = t._parent; }
                else t = t.ChildList.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string n) => Find(n);

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.ChildList.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform does nothing here, and GetSiblingIndex gives 0 for it. In Unity,
            // root transforms have an order within their scene that these calls read and change.
            if (_parent == null) return;
            var list = _parent.ChildList;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// The loop walks a copy of the children taken when enumeration starts, so reparenting
        /// children inside a foreach skips none of them. Unity's enumerator reads the live child
        /// list by index, so the same loop can skip children there.
        /// </summary>
        public IEnumerator GetEnumerator() => ChildList.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => _anchorMin; set { if (value != _anchorMin) { _anchorMin = value; DimensionsChanged(); } } }
        public Vector2 anchorMax { get => _anchorMax; set { if (value != _anchorMax) { _anchorMax = value; DimensionsChanged(); } } }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set { if (value != _sizeDelta) { _sizeDelta = value; DimensionsChanged(); } } }

        // The engine tells the behaviours on this object (and the children, whose rects follow it) that the size changed.
        private void DimensionsChanged()
        {
            foreach (var go in gameObject.Tree().ToArray())
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb && mb.Awoken && mb.Enabled && !mb.Dead) EngineLoop.SendMessage(mb, "OnRectTransformDimensionsChange");
        }

        public Vector2 anchoredPosition
        {
            // anchoredPosition is just the x and y of localPosition here, whatever the anchors
            // are. In Unity it is the pivot's offset from the anchors' reference point in the
            // parent rect. The two agree only when that point is the parent's pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                var size = _sizeDelta + Vector2.Scale(_anchorMax - _anchorMin, ParentSize);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var i = (int)axis;
            var s = _sizeDelta;
            s[i] = size - (_anchorMax[i] - _anchorMin[i]) * ParentSize[i];
            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (var i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                _anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _pivot = r._pivot; _sizeDelta = r._sizeDelta;
            }
        }
    }
}
