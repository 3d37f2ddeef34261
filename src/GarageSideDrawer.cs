/*
 * Slides a side drawer horizontally between a closed position at x = -468 and an open one at x =
 * 0. It is moved by drags on two areas, by taps through AreaClick, and by the Hide and Show calls.
 * While the finger is down the drag handlers move the panel directly, then EndDrag snaps it to one
 * end with an eased animation. Update checks the resulting position every frame and turns the
 * indicator arrow when the drawer crosses the closed edge, so every way of moving the drawer
 * updates the arrow the same way.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Google2u;

public class GarageSideDrawer : MonoBehaviour {
    public RectTransform indicatorTransform;
    public GameObject dragArea, innerDragArea;

    private RectTransform rectTransform;

    /// <summary>
    /// True once the drawer sits right of -467; Update uses it so the arrow animation only restarts
    /// when this state changes.
    /// </summary>
    private bool isExtended = false;

    /// <summary>
    /// Drawer x at the start of the current drag, the base that Drag adds the finger offset to;
    /// EndDrag also reads it.
    /// </summary>
    private float offsetX = 0;
    /// <summary>
    /// True when the last snap headed to the closed end; AreaClick reverses it when tapped while
    /// the drawer is still moving.
    /// </summary>
    private bool lastDirection = false;

    private bool isHidden;

    public void Hide() {
        isHidden = true;
        // Moves 82 units further left than the closed resting spot at -468.
        UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-550, 0), EaseType.AppleEasing);
    }

    public void Show() {
        UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-468, 0), EaseType.AppleEasing);
        isHidden = false;
    }

    void Start() {
        rectTransform = (RectTransform)transform;

        rectTransform.anchoredPosition = new Vector2(-468, 0);

        var dragAreaTrigger = dragArea.AddComponent<EventTrigger>();
        var innerDragAreaTrigger = innerDragArea.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drag;
        // The same Entry object is added to both triggers, so both drag areas feed the same three
        // handlers.
        entry.callback.AddListener((data) => Drag((PointerEventData)data));
        dragAreaTrigger.triggers.Add(entry);
        innerDragAreaTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((data) => BeginDrag((PointerEventData)data));
        dragAreaTrigger.triggers.Add(entry);
        innerDragAreaTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.EndDrag;
        entry.callback.AddListener((data) => EndDrag((PointerEventData)data));
        dragAreaTrigger.triggers.Add(entry);
        innerDragAreaTrigger.triggers.Add(entry);
    }

    void Update() {
        // The one-unit margin over -468 means a drawer dragged even slightly open counts as
        // extended. Existing rotations are destroyed first so two rotation animations never run on
        // the indicator at once.
        if (rectTransform.anchoredPosition.x > -467 && !isExtended) {
            foreach (UIAnimation a in indicatorTransform.GetComponents<UIAnimation>())
                Destroy(a);
            UIAnimation.AddRotation(indicatorTransform, 0.3f, new Vector3(0, 0, 0), EaseType.AppleEasing);
            isExtended = true;
        }else if (rectTransform.anchoredPosition.x <= -467 && isExtended) {
            foreach (UIAnimation a in indicatorTransform.GetComponents<UIAnimation>())
                Destroy(a);
            UIAnimation.AddRotation(indicatorTransform, 0.3f, new Vector3(0, 0, 180), EaseType.AppleEasing);
            isExtended = false;
        }
    }

    public void BeginDrag(PointerEventData data) {
        offsetX = rectTransform.anchoredPosition.x;
    }

    public void Drag(PointerEventData data) {
        // Only horizontal finger travel counts, and the result is clamped to the two ends: from
        // offsetX -468, a 100-unit drag right gives -368, and a 600-unit drag gives 0.
        rectTransform.anchoredPosition = new Vector2(Mathf.Clamp(offsetX + (data.position.x - data.pressPosition.x), -468, 0), 0);
    }

    public void EndDrag(PointerEventData data) {
        foreach (UIAnimation a in rectTransform.GetComponents<UIAnimation>())
            Destroy(a);

        // A swipe of more than 50 units decides the direction. Otherwise the start position
        // decides against the midpoint -234: starting at -468 and moving 30 right snaps back
        // closed. Running animations are removed first so the new one does not fight them.
        if ((data.position.x - data.pressPosition.x) < -50) {
            UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-468, 0), EaseType.AppleEasing);
            lastDirection = true;
        } else if ((data.position.x - data.pressPosition.x) > 50) {
            UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(0, 0), EaseType.AppleEasing);
            lastDirection = false;
        } else if(offsetX < -234) {
            UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-468, 0), EaseType.AppleEasing);
            lastDirection = true;
        } else {
            UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(0, 0), EaseType.AppleEasing);
            lastDirection = false;
        }        
    }

    public void AreaClick() {
        // A UIAnimation component on the drawer is taken as a move in progress. When idle, the
        // current side is judged against the midpoint -234. When moving, the animation is cut and
        // the drawer is sent the opposite way from lastDirection.
        if (rectTransform.GetComponent<UIAnimation>() == null) {
            if (rectTransform.anchoredPosition.x > -234) {
                UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-468, 0), EaseType.AppleEasing);
                lastDirection = true;
            } else {
                UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(0, 0), EaseType.AppleEasing);
                lastDirection = false;
            }
        } else {
            foreach (UIAnimation a in rectTransform.GetComponents<UIAnimation>())
                Destroy(a);

            if (!lastDirection) {
                UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(-468, 0), EaseType.AppleEasing);
                lastDirection = true;
            } else {
                UIAnimation.AddPosition(rectTransform, 0.3f, new Vector2(0, 0), EaseType.AppleEasing);
                lastDirection = false;
            }
        }
    }
}
