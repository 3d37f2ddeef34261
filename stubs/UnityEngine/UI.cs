// Stand-in for the Unity engine's uGUI (Canvas, CanvasGroup, UnityEngine.UI graphics and controls): colours, sprites,
// texts and control values are kept as set, a text's preferred size grows with its length, clicks and values raise
// UnityEvents, and a ScrollRect drag moves its content, with inertia applied in LateUpdate. A root Canvas lays out its
// tree in Start (as a scene is saved laid out) and in each LateUpdate.
using System;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        internal bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }

        public static void ForceUpdateCanvases()
        {
            foreach (GameObject go in EngineLoop.AllObjects())
                if (go.transform.parent == null && go.activeInHierarchy)
                    UI.LayoutPass.Visit(go.transform);
        }

        void Start()
        {
            LateUpdate();
        }

        void LateUpdate()
        {
            if (isRootCanvas)
                UI.LayoutPass.Visit(transform);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;

        internal static bool Allows(Transform t, bool raycast)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !(raycast ? g.blocksRaycasts : g.interactable))
                        return false;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material m_Material;
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public virtual Material material
        {
            get { return m_Material ?? (defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default")))); }
            set { m_Material = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize = 14;
        public HorizontalWrapMode horizontalOverflow;

        string[] Lines { get { return tags.Replace(m_Text, "").Split('\n'); } }

        /// <summary>
        /// Width is estimated as half a font size per character of the longest line, so 10
        /// characters at size 14 give 70. Unity measures the glyphs of the font instead.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int n = 0;
                foreach (string l in Lines)
                    n = Math.Max(n, l.Length);
                return n * fontSize * 0.5f;
            }
        }

        public float preferredHeight { get { return Lines.Length * fontSize * 1.15f; } }
        public float minWidth { get { return 0; } }
        public float minHeight { get { return 0; } }
        public float flexibleWidth { get { return -1; } }
        public float flexibleHeight { get { return -1; } }
        public int layoutPriority { get { return 0; } }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public Sprite sprite { get; set; }

        public float preferredWidth { get { return sprite == null ? 0 : sprite.rect.width * 100f / sprite.pixelsPerUnit; } }
        public float preferredHeight { get { return sprite == null ? 0 : sprite.rect.height * 100f / sprite.pixelsPerUnit; } }
        public float minWidth { get { return 0; } }
        public float minHeight { get { return 0; } }
        public float flexibleWidth { get { return -1; } }
        public float flexibleHeight { get { return -1; } }
        public int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable()
        {
            return interactable && CanvasGroup.Allows(transform, false);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button triggers the click here, unlike Unity's Button, which ignores clicks
        /// that are not made with the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_Value;
        public float minValue = 0, maxValue = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string m_Text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                if ((value ?? "") == m_Text)
                    return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
                isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true, inertia = true;
        public float decelerationRate = 0.135f;
        public Vector2 velocity { get; set; }
        Vector2 pointerStart, contentStart;
        bool dragging;

        /// <summary>
        /// The screen delta is divided by the x lossy scale only. Unity converts pointer positions
        /// into the content's local space through the canvas camera.
        /// </summary>
        Vector2 Local(Vector2 screenDelta)
        {
            float s = transform.lossyScale.x;
            Vector2 v = screenDelta / (s == 0 ? 1 : s);
            return new Vector2(horizontal ? v.x : 0, vertical ? v.y : 0);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null)
                return;
            velocity = Vector2.zero;
            pointerStart = eventData.position;
            contentStart = content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive())
                return;
            Vector2 p = contentStart + Local(eventData.position - pointerStart);
            content.anchoredPosition = new Vector2(horizontal ? p.x : content.anchoredPosition.x, vertical ? p.y : content.anchoredPosition.y);
            if (inertia && Time.unscaledDeltaTime > 0)
                velocity = Local(eventData.delta) / Time.unscaledDeltaTime;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        /// <summary>
        /// There is no movement type or elasticity, so content can coast or be dragged past the
        /// viewport's edges. Unity's default Elastic ScrollRect would pull it back.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (content == null || dragging || velocity == Vector2.zero)
                return;
            if (!inertia)
            {
                velocity = Vector2.zero;
                return;
            }
            float dt = Time.unscaledDeltaTime;
            Vector2 v = velocity * Mathf.Pow(decelerationRate, dt);
            velocity = new Vector2(Mathf.Abs(v.x) < 1 ? 0 : v.x, Mathf.Abs(v.y) < 1 ? 0 : v.y);
            content.anchoredPosition += velocity * dt;
        }
    }
}
