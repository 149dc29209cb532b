// Stand-in for UnityEngine (Unity engine core): Transform hierarchy and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => _lp; set => _lp = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        /// <summary>
        /// This property is read-only here; Unity's parent also has a setter, which reparents like
        /// SetParent(value).
        /// </summary>
        public Transform parent { get => _parent; }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 position
        {
            get => _parent == null ? _lp : _parent.TransformPoint(_lp);
            set => _lp = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? _lr : _parent.rotation * _lr;
            set => _lr = _parent == null ? value : _parent.rotation.InverseInternal() * value;
        }
        public Vector3 lossyScale
        {
            // This only multiplies the local scales up the chain and ignores rotation. Unity's
            // lossyScale comes from the full world matrix, so a rotated parent with non-uniform
            // scale gives a different value there.
            get { var s = _ls; for (var p = _parent; p != null; p = p._parent) s = Vector3.Scale(s, p._ls); return s; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var v = _lp + _lr.RotateInternal(Vector3.Scale(_ls, position));
            return _parent == null ? v : _parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = _parent == null ? position : _parent.InverseTransformPoint(position);
            var v = _lr.InverseInternal().RotateInternal(p - _lp);
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }
        internal static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur._children) if (!c._destroyed && c._gameObject._name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (var a = parent; a != null; a = a._parent)
                if (a == this) { Debug.LogError("SetParent: cannot parent a transform to itself or its child."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool wasActive = _gameObject.activeInHierarchy;
            var oldScene = _gameObject.scene;
            _parent?._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this); else _gameObject._scene = oldScene;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                _ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.ActiveChanged(_gameObject, wasActive);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f), _sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        Vector2 ParentSize => _parent is RectTransform p ? p.Size : Vector2.zero;
        Vector2 ParentMin => _parent is RectTransform p ? new Vector2(-p._pivot.x * p.Size.x, -p._pivot.y * p.Size.y) : Vector2.zero;
        internal Vector2 Size
        {
            get { var ps = ParentSize; return new Vector2(ps.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, ps.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y); }
        }
        Vector2 AnchorRef
        {
            get
            {
                Vector2 ps = ParentSize, pm = ParentMin;
                return new Vector2(pm.x + ps.x * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                                   pm.y + ps.y * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
            }
        }

        // Changing the rect keeps anchoredPosition of this and of its direct RectTransform children.
        void Change(System.Action apply)
        {
            var ap = anchoredPosition;
            var kids = new List<(RectTransform, Vector2)>();
            foreach (var c in _children) if (c is RectTransform r) kids.Add((r, r.anchoredPosition));
            apply();
            anchoredPosition = ap;
            foreach (var (r, a) in kids) r.anchoredPosition = a;
        }

        public Vector2 anchoredPosition
        {
            get { var r = AnchorRef; return new Vector2(_lp.x - r.x, _lp.y - r.y); }
            set { var r = AnchorRef; _lp = new Vector3(r.x + value.x, r.y + value.y, _lp.z); }
        }
        public Vector2 sizeDelta { get => _sizeDelta; set => Change(() => _sizeDelta = value); }
        public Vector2 anchorMin { get => _anchorMin; set => Change(() => _anchorMin = value); }
        public Vector2 anchorMax { get => _anchorMax; set => Change(() => _anchorMax = value); }
        public Vector2 pivot { get => _pivot; set => Change(() => _pivot = value); }
        public Vector2 offsetMin
        {
            get { var a = anchoredPosition; return new Vector2(a.x - _sizeDelta.x * _pivot.x, a.y - _sizeDelta.y * _pivot.y); }
            set
            {
                var max = offsetMax;
                var sd = new Vector2(max.x - value.x, max.y - value.y);
                Change(() => _sizeDelta = sd);
                anchoredPosition = new Vector2(value.x + sd.x * _pivot.x, value.y + sd.y * _pivot.y);
            }
        }
        public Vector2 offsetMax
        {
            get { var a = anchoredPosition; return new Vector2(a.x + _sizeDelta.x * (1f - _pivot.x), a.y + _sizeDelta.y * (1f - _pivot.y)); }
            set
            {
                var min = offsetMin;
                var sd = new Vector2(value.x - min.x, value.y - min.y);
                Change(() => _sizeDelta = sd);
                anchoredPosition = new Vector2(min.x + sd.x * _pivot.x, min.y + sd.y * _pivot.y);
            }
        }
        public Rect rect { get { var s = Size; return new Rect(-_pivot.x * s.x, -_pivot.y * s.y, s.x, s.y); } }
    }
}
