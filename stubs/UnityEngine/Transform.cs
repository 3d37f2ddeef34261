// Stand-in for the Unity engine: Transform hierarchy (sibling order, paths, local/world TRS) and RectTransform
// layout (anchors, pivot, anchoredPosition, sizeDelta, offsets, rect; a root RectTransform spans the Screen).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lpos;
        internal Quaternion lrot = Quaternion.identity;
        internal Vector3 lscale = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (Transform t = p; t != null; t = t.parentT)
                if (t == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                lscale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            if (go.activeInHierarchy != was) go.SyncTree();
        }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        /// <summary>
        /// A root transform always reports index 0 here, unlike Unity, which gives its position
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentT != null ? parentT.children.IndexOf(this) : 0; }
        public void SetSiblingIndex(int index)
        {
            // Roots cannot be reordered in this stub, whereas Unity would move a root among the
            // scene's root objects.
            if (parentT == null) return;
            List<Transform> l = parentT.children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string n) { return Find(this, n.Split('/'), 0); }
        public Transform FindChild(string n) { return Find(n); }
        static Transform Find(Transform t, string[] path, int i)
        {
            if (i == path.Length) return t;
            foreach (Transform c in t.children)
                if (c.name == path[i]) { Transform r = Find(c, path, i + 1); if (r != null) return r; }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public virtual Vector3 localPosition { get { return lpos; } set { lpos = value; } }
        public Quaternion localRotation { get { return lrot; } set { lrot = value; } }
        public Vector3 localScale { get { return lscale; } set { lscale = value; } }
        public Vector3 localEulerAngles { get { return lrot.eulerAngles; } set { lrot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentT != null ? parentT.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentT != null ? parentT.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { return parentT != null ? parentT.rotation * lrot : lrot; }
            set { lrot = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT != null ? Vector3.Scale(parentT.lossyScale, lscale) : lscale; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + lrot * Vector3.Scale(lscale, p);
            return parentT != null ? parentT.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(lrot) * (p - localPosition);
            return new Vector3(Div(v.x, lscale.x), Div(v.y, lscale.y), Div(v.z, lscale.z));
        }

        internal virtual void CopyFrom(Transform t) { lpos = t.lpos; lrot = t.lrot; lscale = t.lscale; }

        internal void ReplaceWith(Transform t)
        {
            Vector3 lp = localPosition;
            t.lrot = lrot;
            t.lscale = lscale;
            t.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            foreach (Transform c in children) { c.parentT = t; t.children.Add(c); }
            children.Clear();
            go.SetTransform(t);
            t.localPosition = lp;
            if (t is RectTransform r && !(parentT is RectTransform)) r.anchoredPosition = lp;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100f, 100f), apos;
        float z;

        public Vector2 anchorMin { get { return aMin; } set { aMin = value; } }
        public Vector2 anchorMax { get { return aMax; } set { aMax = value; } }
        public Vector2 pivot { get { return piv; } set { piv = value; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchoredPosition { get { return apos; } set { apos = value; } }

        public Vector2 offsetMin
        {
            get { return apos - Vector2.Scale(size, piv); }
            set { Vector2 d = value - offsetMin; size -= d; apos += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get { return apos + Vector2.Scale(size, Vector2.one - piv); }
            set { Vector2 d = value - offsetMax; size += d; apos += Vector2.Scale(d, piv); }
        }

        void Anchors(out Vector2 lo, out Vector2 hi, out Vector2 full)
        {
            if (parentT is RectTransform p)
            {
                Rect pr = p.rect;
                lo = pr.min + Vector2.Scale(aMin, pr.size);
                hi = pr.min + Vector2.Scale(aMax, pr.size);
                full = hi - lo + size;
            }
            else
            {
                // A RectTransform without a RectTransform parent always spans the whole Screen
                // here, whatever its sizeDelta. In Unity only a root Canvas is sized to the
                // screen, and other root rects take their size from sizeDelta.
                full = new Vector2(Screen.width, Screen.height);
                lo = hi = Vector2.Scale(piv, full);
            }
        }

        public Rect rect
        {
            get
            {
                Anchors(out Vector2 lo, out Vector2 hi, out Vector2 s);
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        Vector2 RefPoint()
        {
            Anchors(out Vector2 lo, out Vector2 hi, out Vector2 s);
            return lo + Vector2.Scale(hi - lo, piv);
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            var r = (RectTransform)t;
            aMin = r.aMin; aMax = r.aMax; piv = r.piv; size = r.size; apos = r.apos; z = r.z;
        }

        public override Vector3 localPosition
        {
            get { Vector2 r = RefPoint() + apos; return new Vector3(r.x, r.y, z); }
            set { apos = (Vector2)value - RefPoint(); z = value.z; }
        }
    }
}
