// Stand-in for the Unity engine's uGUI auto layout (UnityEngine.UI layout groups, LayoutElement, fitters): each root
// Canvas sizes itself to the screen and lays out its tree in Start, LateUpdate and Canvas.ForceUpdateCanvases, redoing
// a group or fitter only when its inputs changed, as Unity's dirty marking does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        /// <summary>
        /// Minimum and flexible sizes are fixed at -1 and the priority at 1, whereas in Unity's
        /// LayoutElement all of these can be set. This component can therefore only override
        /// preferred sizes.
        /// </summary>
        public float minWidth { get { return -1; } }
        public float minHeight { get { return -1; } }
        public float flexibleWidth { get { return -1; } }
        public float flexibleHeight { get { return -1; } }
        public int layoutPriority { get { return 1; } }
    }

    static class LayoutPass
    {
        internal static float Min(RectTransform rect, int axis) { return Get(rect, axis, 0); }
        internal static float Preferred(RectTransform rect, int axis) { return Mathf.Max(Get(rect, axis, 0), Get(rect, axis, 1)); }
        internal static float Flexible(RectTransform rect, int axis) { return Get(rect, axis, 2); }

        static float Get(RectTransform rect, int axis, int kind)
        {
            float best = 0;
            int prio = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutElement e = c as ILayoutElement;
                if (e == null || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled))
                    continue;
                float v = kind == 0 ? (axis == 0 ? e.minWidth : e.minHeight) : kind == 1 ? (axis == 0 ? e.preferredWidth : e.preferredHeight) : (axis == 0 ? e.flexibleWidth : e.flexibleHeight);
                if (v < 0)
                    continue;
                if (e.layoutPriority > prio)
                {
                    prio = e.layoutPriority;
                    best = v;
                }
                else if (e.layoutPriority == prio && v > best)
                    best = v;
            }
            return best;
        }

        internal static float Axis(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }
        internal static Vector2 Axis(Vector2 v, int axis, float f) { if (axis == 0) v.x = f; else v.y = f; return v; }

        internal static Vector2 ParentSize(RectTransform rt)
        {
            RectTransform p = rt.parent as RectTransform;
            return p == null ? Vector2.zero : new Vector2(p.rect.width, p.rect.height);
        }

        internal static void SetSize(RectTransform rt, int axis, float size)
        {
            rt.sizeDelta = Axis(rt.sizeDelta, axis, size - Axis(ParentSize(rt), axis) * (Axis(rt.anchorMax, axis) - Axis(rt.anchorMin, axis)));
        }

        /// <summary>
        /// Layout runs in one top-down pass, with each object's controllers running before its
        /// children's, whereas Unity computes sizes bottom-up before setting them top-down. A group
        /// can therefore read a child's sizes before that child's own fitters have run in this
        /// pass.
        /// </summary>
        internal static void Visit(Transform t)
        {
            RectTransform rt = t as RectTransform;
            if (rt != null)
            {
                Canvas canvas = rt.GetComponent<Canvas>();
                if (canvas != null && canvas.enabled && canvas.isRootCanvas)
                    rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                LayoutController[] all = rt.GetComponents<LayoutController>();
                foreach (LayoutController c in all.Where(c => !(c is LayoutGroup)).Concat(all.OfType<LayoutGroup>()))
                    c.Run();
            }
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf)
                    Visit(t.GetChild(i));
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutController : UIBehaviour
    {
        int applied;

        internal void Run()
        {
            if (!isActiveAndEnabled)
            {
                applied = 0;
                return;
            }
            int s = Inputs();
            if (s == applied)
                return;
            Apply();
            applied = Inputs();
        }

        protected RectTransform rectTransform { get { return (RectTransform)transform; } }
        internal abstract int Inputs();
        internal abstract void Apply();
    }

    public class ContentSizeFitter : LayoutController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;

        float Target(int axis)
        {
            FitMode m = axis == 0 ? horizontalFit : verticalFit;
            return m == FitMode.Unconstrained ? -1 : m == FitMode.MinSize ? LayoutPass.Min(rectTransform, axis) : LayoutPass.Preferred(rectTransform, axis);
        }

        internal override int Inputs() { return HashCode.Combine(Target(0), Target(1), 1); }

        internal override void Apply()
        {
            for (int axis = 0; axis < 2; axis++)
                if (Target(axis) >= 0)
                    LayoutPass.SetSize(rectTransform, axis, Target(axis));
        }
    }

    public class AspectRatioFitter : LayoutController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;

        internal override int Inputs()
        {
            Rect r = rectTransform.rect;
            return HashCode.Combine(aspectMode, aspectRatio, r.width, r.height, LayoutPass.ParentSize(rectTransform), 1);
        }

        internal override void Apply()
        {
            RectTransform rt = rectTransform;
            if (aspectMode == AspectMode.WidthControlsHeight)
                LayoutPass.SetSize(rt, 1, rt.rect.width / aspectRatio);
            else if (aspectMode == AspectMode.HeightControlsWidth)
                LayoutPass.SetSize(rt, 0, rt.rect.height * aspectRatio);
            else if (aspectMode != AspectMode.None)
            {
                Vector2 p = LayoutPass.ParentSize(rt);
                float w = aspectMode == AspectMode.FitInParent ? Mathf.Min(p.x, p.y * aspectRatio) : Mathf.Max(p.x, p.y * aspectRatio);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = new Vector2(w, w / aspectRatio) - p;
            }
        }
    }

    public abstract class LayoutGroup : LayoutController, ILayoutElement
    {
        public RectOffset padding = new RectOffset();

        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> l = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    RectTransform c = transform.GetChild(i) as RectTransform;
                    if (c != null && c.gameObject.activeInHierarchy)
                        l.Add(c);
                }
                return l;
            }
        }

        protected abstract void Calc(int axis, out float min, out float pref, out float flex);

        public float minWidth { get { float a, b, c; Calc(0, out a, out b, out c); return a; } }
        public float preferredWidth { get { float a, b, c; Calc(0, out a, out b, out c); return b; } }
        public float flexibleWidth { get { float a, b, c; Calc(0, out a, out b, out c); return c; } }
        public float minHeight { get { float a, b, c; Calc(1, out a, out b, out c); return a; } }
        public float preferredHeight { get { float a, b, c; Calc(1, out a, out b, out c); return b; } }
        public float flexibleHeight { get { float a, b, c; Calc(1, out a, out b, out c); return c; } }
        public int layoutPriority { get { return 0; } }

        protected static void Place(RectTransform c, int axis, float pos, float size)
        {
            c.anchorMin = LayoutPass.Axis(c.anchorMin, axis, 1 - axis);
            c.anchorMax = LayoutPass.Axis(c.anchorMax, axis, 1 - axis);
            c.sizeDelta = LayoutPass.Axis(c.sizeDelta, axis, size);
            float pivot = LayoutPass.Axis(c.pivot, axis);
            c.anchoredPosition = LayoutPass.Axis(c.anchoredPosition, axis, axis == 0 ? pos + size * pivot : -pos - size * (1 - pivot));
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true;

        void Sizes(RectTransform c, int axis, out float min, out float pref, out float flex)
        {
            min = LayoutPass.Min(c, axis);
            pref = LayoutPass.Preferred(c, axis);
            flex = LayoutPass.Flexible(c, axis);
            if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                flex = Mathf.Max(flex, 1);
        }

        protected override void Calc(int axis, out float min, out float pref, out float flex)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool across = axis == 1;
            List<RectTransform> kids = rectChildren;
            min = pref = pad;
            flex = 0;
            foreach (RectTransform c in kids)
            {
                float cm, cp, cf;
                Sizes(c, axis, out cm, out cp, out cf);
                if (across)
                {
                    min = Mathf.Max(min, cm + pad);
                    pref = Mathf.Max(pref, cp + pad);
                    flex = Mathf.Max(flex, cf);
                }
                else
                {
                    min += cm + spacing;
                    pref += cp + spacing;
                    flex += cf;
                }
            }
            if (!across && kids.Count > 0)
            {
                min -= spacing;
                pref -= spacing;
            }
            pref = Mathf.Max(min, pref);
        }

        internal override int Inputs()
        {
            HashCode h = new HashCode();
            h.Add(rectTransform.rect.size);
            h.Add(HashCode.Combine(padding.left, padding.right, padding.top, padding.bottom, spacing, childForceExpandWidth, childForceExpandHeight));
            foreach (RectTransform c in rectChildren)
            {
                h.Add(c);
                h.Add(c.pivot);
                for (int axis = 0; axis < 2; axis++)
                {
                    float a, b, f;
                    Sizes(c, axis, out a, out b, out f);
                    h.Add(HashCode.Combine(a, b, f));
                }
            }
            return h.ToHashCode() | 1;
        }

        /// <summary>
        /// Children's sizes are always driven, as with Unity's childControlWidth and
        /// childControlHeight turned on. Children are stacked from the top-left corner, because
        /// childAlignment and child scaling are absent.
        /// </summary>
        internal override void Apply()
        {
            for (int axis = 0; axis < 2; axis++)
            {
                float size = LayoutPass.Axis(rectTransform.rect.size, axis), start = axis == 0 ? padding.left : padding.top, pad = axis == 0 ? padding.horizontal : padding.vertical;
                float totalMin, totalPref, totalFlex, pos = start, perFlex = 0, lerp = 0;
                Calc(axis, out totalMin, out totalPref, out totalFlex);
                bool across = axis == 1;
                if (!across && size > totalPref && totalFlex > 0)
                    perFlex = (size - totalPref) / totalFlex;
                if (!across && totalMin != totalPref)
                    lerp = Mathf.Clamp01((size - totalMin) / (totalPref - totalMin));
                foreach (RectTransform c in rectChildren)
                {
                    float min, pref, flex;
                    Sizes(c, axis, out min, out pref, out flex);
                    float childSize = across ? Mathf.Clamp(size - pad, min, flex > 0 ? size : pref) : Mathf.Lerp(min, pref, lerp) + flex * perFlex;
                    Place(c, axis, across ? start : pos, childSize);
                    pos += childSize + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
