/*
 * Tweens one property of a UI element (anchors, offsets, anchored position, pivot, scale, local
 * rotation, an image or text colour, or a CanvasGroup alpha) by attaching a UIAnimation component
 * that interpolates in Update and destroys itself when done. Static factory helpers record the
 * current value as the start and the difference to the target as the change, so each frame writes
 * start plus eased factor times change. A start time later than now is deferred: a coroutine
 * waits, re-reads the current value while keeping the same target, then releases the frame loop.
 * While a layout-affecting tween runs, layout components on the element and its children are
 * disabled so they do not override the animated values, and they are re-enabled when the component
 * is disabled. Animations built with a group register in it and remove themselves on finishing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// One instance drives one tween; each factory call adds a new component, so several tweens can sit
/// on the same GameObject with independent timing.
/// </summary>
public class UIAnimation : MonoBehaviour {
    /// <summary>
    /// Only the target that matches animationType is assigned by the factory methods, and Update
    /// dereferences just that one.
    /// </summary>
    protected RectTransform rectTransform;
    protected Image image;
    protected RawImage rawImage;
    protected Text text;
    protected CanvasGroup canvasGroup;

    /// <summary>
    /// Seconds on the Time.time clock, or on Time.realtimeSinceStartup once isRealtime is set.
    /// While a delayed start is pending it sits 100 seconds later than requested, so Update stays
    /// idle until SetStartPositions or SetStartColors pulls it back.
    /// </summary>
    protected float startTime;
    /// <summary>
    /// Length in seconds; zero makes the first active frame jump straight to the end value, because
    /// the finish test fires before any division.
    /// </summary>
    protected float duration;
    protected AnimationType animationType;
    /// <summary>
    /// The end value is always start plus change, and Update writes start + factor * change. The
    /// second pair is read only by Anchor (anchorMax) and Offset (offsetMax).
    /// </summary>
    protected Vector2 startPosition1;
    protected Vector2 startPosition2;
    protected Color startColor;
    protected Vector2 change1;
    protected Vector2 change2;
    /// <summary>
    /// For CanvasGroupAlpha both colours hold the alpha in every channel, and only the .a channel
    /// is read.
    /// </summary>
    protected Color changeColor;
    /// <summary>
    /// Local Euler angles in degrees, used only by the Rotation type.
    /// </summary>
    protected Vector3 startRotation;
    protected Vector3 changeRotation;
    protected EaseType easeType;

    /// <summary>
    /// Optional; the animation removes itself from it on the frame it reaches the end.
    /// </summary>
    protected UIAnimationGroup group;

    protected bool isRealtime;

    /// <summary>
    /// Layout components this animation turned off. Null means DisableFitters has not built the
    /// list yet, which Update uses to call it only once; for colour, alpha, scale and pivot types
    /// the list is never built, so the early return in DisableFitters repeats each frame.
    /// </summary>
    LinkedList<Behaviour> fitters;

    /// <summary>
    /// Walks tr and every descendant, disabling each enabled AspectRatioFitter, ContentSizeFitter,
    /// horizontal or vertical layout group and ScrollRect, and recording it for OnDisable.
    /// Components that were already disabled are not recorded, so they stay off afterwards.
    /// </summary>
    protected void DisableFitters(Transform tr) {
        if (animationType == AnimationType.ImageColor 
            || animationType == AnimationType.TextColor 
            || animationType == AnimationType.Scale
            || animationType == AnimationType.Pivot
            || animationType == AnimationType.CanvasGroupAlpha 
            || animationType == AnimationType.RawImageColor)
            return;

        if (fitters == null)
            fitters = new LinkedList<Behaviour>();

        // Each component type is checked on its own because one object can carry several of them.
        if (tr.GetComponent<AspectRatioFitter>()) {
            UIBehaviour fitter = null;
            fitter = tr.GetComponent<AspectRatioFitter>();
            if (fitter != null && fitter.enabled) {
                fitter.enabled = false;
                fitters.AddLast(fitter);
            }
        }
        if (tr.GetComponent<ContentSizeFitter>()) {
            UIBehaviour fitter = null;
            fitter = tr.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled) {
                fitter.enabled = false;
                fitters.AddLast(fitter);
            }
        }
        if (tr.GetComponent<HorizontalOrVerticalLayoutGroup>()) {
            UIBehaviour fitter = null;
            fitter = tr.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (fitter != null && fitter.enabled) {
                fitter.enabled = false;
                fitters.AddLast(fitter);
            }
        }
        if (tr.GetComponent<ScrollRect>()) {
            UIBehaviour fitter = null;
            fitter = tr.GetComponent<ScrollRect>();
            if (fitter != null && fitter.enabled) {
                fitter.enabled = false;
                fitters.AddLast(fitter);
            }
        }

        // Recursion extends the same treatment to the whole subtree.
        foreach (Transform child in tr) {
            DisableFitters(child);
        }
    }

    /// <summary>
    /// Re-enables every recorded component. Unity calls OnDisable before destroying an enabled
    /// component, so the Destroy at the end of Update restores layout too. The list is not cleared,
    /// so a later disable re-enables the same components again.
    /// </summary>
    protected void OnDisable() {
        if (fitters != null) {
            foreach (Behaviour fitter in fitters) {
                fitter.enabled = true;
            }
        }
    }

    /// <summary>
    /// Waits waitTime seconds, counted frame by frame on the clock matching isRealtime, then takes
    /// the current anchors or anchored position as the new start. Change grows by old start minus
    /// current value so the target is kept: start 10, change 5 (target 15), current 12 gives change
    /// 3 and start 12, still ending at 15. Offset, Pivot and Scale keep the values captured when
    /// the animation was added. Finally it removes the 100-second hold so Update begins.
    /// </summary>
    IEnumerator SetStartPositions(float waitTime) {
        float count = 0f;
        while (count < waitTime) {
            count += isRealtime ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }
        switch (animationType) {
            case AnimationType.Anchor:
                change1 += startPosition1 - rectTransform.anchorMin;
                change2 += startPosition2 - rectTransform.anchorMax;
                startPosition1 = rectTransform.anchorMin;
                startPosition2 = rectTransform.anchorMax;
                break;
            case AnimationType.Position:
                change1 += startPosition1 - rectTransform.anchoredPosition;
                change2 = Vector2.zero;
                startPosition1 = rectTransform.anchoredPosition;
                startPosition2 = Vector2.zero;
                break;
        }
        startTime -= 100f;
    }

    /// <summary>
    /// Shared factory for the Vector2-based types. Returns null without adding anything when the
    /// element is inactive in the hierarchy. It records the current value as start and target minus
    /// current as change; pos2 is read only by Anchor and Offset. Types not handled by the switch,
    /// such as Rotation or the colour types, keep zero start and change.
    /// </summary>
    public static UIAnimation Add(RectTransform rectTransform, float startTime, float duration, AnimationType animationType, Vector2 pos1, Vector2 pos2, UIAnimationGroup group, EaseType easeType) {
        if (!rectTransform.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = rectTransform.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = animationType;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.rectTransform = rectTransform;

        switch (animationType) {
            case AnimationType.Anchor:
                uiAnimation.startPosition1 = rectTransform.anchorMin;
                uiAnimation.startPosition2 = rectTransform.anchorMax;
                uiAnimation.change1 = pos1 - rectTransform.anchorMin;
                uiAnimation.change2 = pos2 - rectTransform.anchorMax;
                break;
            case AnimationType.Position:
                uiAnimation.startPosition1 = rectTransform.anchoredPosition;
                uiAnimation.startPosition2 = Vector2.zero;
                uiAnimation.change1 = pos1 - rectTransform.anchoredPosition;
                uiAnimation.change2 = Vector2.zero;
                break;
            case AnimationType.Pivot:
                uiAnimation.startPosition1 = rectTransform.pivot;
                uiAnimation.startPosition2 = Vector2.zero;
                uiAnimation.change1 = pos1 - rectTransform.pivot;
                uiAnimation.change2 = Vector2.zero;
                break;
            // localScale is a Vector3; only x and y are animated, and Update writes z back as 1.
            case AnimationType.Scale:
                uiAnimation.startPosition1 = rectTransform.localScale;
                uiAnimation.startPosition2 = Vector2.zero;
                uiAnimation.change1 = pos1 - new Vector2(rectTransform.localScale.x, rectTransform.localScale.y);
                uiAnimation.change2 = Vector2.zero;
                break;
            case AnimationType.Offset:
                uiAnimation.startPosition1 = rectTransform.offsetMin;
                uiAnimation.startPosition2 = rectTransform.offsetMax;
                uiAnimation.change1 = pos1 - rectTransform.offsetMin;
                uiAnimation.change2 = pos2 - rectTransform.offsetMax;
                break;
        }

        uiAnimation.easeType = easeType;
        uiAnimation.group = group;
        // A null list makes Update run DisableFitters on its first active frame.
        uiAnimation.fitters = null;
        uiAnimation.isRealtime = false;
        
        // Delayed start: the coroutine refreshes the start values once the wait is over, and
        // startTime is pushed 100 seconds out so Update does nothing in between. The wait is the
        // gap from now, e.g. startTime 12 at Time.time 10 waits 2 seconds.
        if (startTime > Time.time) {
            uiAnimation.StartCoroutine(uiAnimation.SetStartPositions(startTime - Time.time));
            uiAnimation.startTime = startTime + 100f;
        }
        
        if (group != null)
            group.Add(uiAnimation);

        return uiAnimation;
    }

    /// <summary>
    /// Moves startTime between the scaled and real-time clocks while keeping its offset from the
    /// current moment. With Time.time 20, realtimeSinceStartup 25 and startTime 22, switching to
    /// real time gives 27. A pending 100-second hold carries over unchanged. Calling with the
    /// current mode returns at once, so the offset is never applied twice.
    /// </summary>
    public void SetRealtime(bool realtime) {
        if (isRealtime == realtime)
            return;
        if (realtime) {
            isRealtime = true;
            startTime = Time.realtimeSinceStartup + (startTime - Time.time);
        } else {
            isRealtime = false;
            startTime = Time.time + (startTime - Time.realtimeSinceStartup);
        }
    }

    public void MakeRealtime() {
        SetRealtime(true);
    }

    /// <summary>
    /// Overloads without startTime begin at Time.time, and those without a group pass null.
    /// </summary>
    public static UIAnimation AddAnchor(RectTransform rectTransform, float startTime, float duration, Vector2 min, Vector2 max, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Anchor, min, max, group, easeType);
    }
    public static UIAnimation AddAnchor(RectTransform rectTransform, float duration, Vector2 min, Vector2 max, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Anchor, min, max, group, easeType);
    }
    public static UIAnimation AddAnchor(RectTransform rectTransform, float startTime, float duration, Vector2 min, Vector2 max, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Anchor, min, max, null, easeType);
    }
    public static UIAnimation AddAnchor(RectTransform rectTransform, float duration, Vector2 min, Vector2 max, EaseType easeType = EaseType.LinearEasing) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Anchor, min, max, null, easeType);
    }

    public static UIAnimation AddOffset(RectTransform rectTransform, float startTime, float duration, Vector2 min, Vector2 max, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Offset, min, max, group, easeType);
    }
    public static UIAnimation AddOffset(RectTransform rectTransform, float duration, Vector2 min, Vector2 max, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Offset, min, max, group, easeType);
    }
    public static UIAnimation AddOffset(RectTransform rectTransform, float startTime, float duration, Vector2 min, Vector2 max, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Offset, min, max, null, easeType);
    }
    public static UIAnimation AddOffset(RectTransform rectTransform, float duration, Vector2 min, Vector2 max, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Offset, min, max, null, easeType);
    }

    public static UIAnimation AddPosition(RectTransform rectTransform, float startTime, float duration, Vector2 pos, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Position, pos, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddPosition(RectTransform rectTransform, float duration, Vector2 pos, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Position, pos, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddPosition(RectTransform rectTransform, float startTime, float duration, Vector2 pos, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Position, pos, Vector2.zero, null, easeType);
    }
    public static UIAnimation AddPosition(RectTransform rectTransform, float duration, Vector2 pos, EaseType easeType = EaseType.LinearEasing) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Position, pos, Vector2.zero, null, easeType);
    }

    public static UIAnimation AddPivot(RectTransform rectTransform, float startTime, float duration, Vector2 pivot, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Pivot, pivot, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddPivot(RectTransform rectTransform, float duration, Vector2 pivot, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Pivot, pivot, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddPivot(RectTransform rectTransform, float startTime, float duration, Vector2 pivot, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Pivot, pivot, Vector2.zero, null, easeType);
    }
    public static UIAnimation AddPivot(RectTransform rectTransform, float duration, Vector2 pivot, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Pivot, pivot, Vector2.zero, null, easeType);
    }

    public static UIAnimation AddScale(RectTransform rectTransform, float startTime, float duration, Vector2 scale, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Scale, scale, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddScale(RectTransform rectTransform, float duration, Vector2 scale, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Scale, scale, Vector2.zero, group, easeType);
    }
    public static UIAnimation AddScale(RectTransform rectTransform, float startTime, float duration, Vector2 scale, EaseType easeType) {
        return UIAnimation.Add(rectTransform, startTime, duration, AnimationType.Scale, scale, Vector2.zero, null, easeType);
    }
    public static UIAnimation AddScale(RectTransform rectTransform, float duration, Vector2 scale, EaseType easeType) {
        return UIAnimation.Add(rectTransform, Time.time, duration, AnimationType.Scale, scale, Vector2.zero, null, easeType);
    }
    

    /// <summary>
    /// The target is the current anchoredPosition shifted by a full screen dimension: Bottom moves
    /// up by Screen.height, Top down, Left right by Screen.width, Right left. With anchoredPosition
    /// (0, 0) and a screen 1080 pixels high, Bottom targets (0, 1080). The target is fixed at call
    /// time, so a delayed start still ends there.
    /// </summary>
    public static UIAnimation MoveIn(RectTransform rectTransform, AnimationDirection direction, float startTime, float duration, UIAnimationGroup group, EaseType easeType) {
        switch (direction) {
            case AnimationDirection.Bottom:
                return UIAnimation.AddPosition(rectTransform, startTime, duration, rectTransform.anchoredPosition - new Vector2(0f, -Screen.height), group, easeType);
            case AnimationDirection.Top:
                return UIAnimation.AddPosition(rectTransform, startTime, duration, rectTransform.anchoredPosition - new Vector2(0f, Screen.height), group, easeType);
            case AnimationDirection.Left:
                return UIAnimation.AddPosition(rectTransform, startTime, duration, rectTransform.anchoredPosition - new Vector2(-Screen.width, 0f), group, easeType);
            case AnimationDirection.Right:
                return UIAnimation.AddPosition(rectTransform, startTime, duration, rectTransform.anchoredPosition - new Vector2(Screen.width, 0f), group, easeType);
            // An unknown direction returns null without adding a component.
            default:
                return null;
        }
    }
    /// <summary>
    /// Reuses MoveIn with the opposite direction, so MoveOut with Bottom shifts down by
    /// Screen.height.
    /// </summary>
    public static UIAnimation MoveOut(RectTransform rectTransform, AnimationDirection direction, float startTime, float duration, UIAnimationGroup group, EaseType easeType) {
        switch (direction) {
            case AnimationDirection.Bottom:
                return MoveIn(rectTransform, AnimationDirection.Top, startTime, duration, group, easeType);
            case AnimationDirection.Top:
                return MoveIn(rectTransform, AnimationDirection.Bottom, startTime, duration, group, easeType);
            case AnimationDirection.Left:
                return MoveIn(rectTransform, AnimationDirection.Right, startTime, duration, group, easeType);
            case AnimationDirection.Right:
                return MoveIn(rectTransform, AnimationDirection.Left, startTime, duration, group, easeType);
            default:
                return null;
        }
    }
    public static UIAnimation MoveIn(RectTransform rectTransform, AnimationDirection direction, float duration, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.MoveIn(rectTransform, direction, Time.time, duration, group, easeType);
    }
    public static UIAnimation MoveIn(RectTransform rectTransform, AnimationDirection direction, float duration, EaseType easeType) {
        return UIAnimation.MoveIn(rectTransform, direction, Time.time, duration, null, easeType);
    }
    public static UIAnimation MoveOut(RectTransform rectTransform, AnimationDirection direction, float duration, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.MoveOut(rectTransform, direction, Time.time, duration, group, easeType);
    }
    public static UIAnimation MoveOut(RectTransform rectTransform, AnimationDirection direction, float duration, EaseType easeType) {
        return UIAnimation.MoveOut(rectTransform, direction, Time.time, duration, null, easeType);
    }

    /// <summary>
    /// Unlike Add, no coroutine or 100-second hold is used: the start rotation is read now and
    /// Update simply waits for startTime. The delta is taken per Euler component, so going from 350
    /// to 10 degrees is a change of -340. Rotation is not among the early-return types in
    /// DisableFitters, so layout components are disabled for it.
    /// </summary>
    public static UIAnimation AddRotation(RectTransform rectTransform, float startTime, float duration, Vector3 rot, UIAnimationGroup group, EaseType easeType) {
        if (!rectTransform.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = rectTransform.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = AnimationType.Rotation;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.rectTransform = rectTransform;
        uiAnimation.startRotation = rectTransform.localEulerAngles;
        uiAnimation.changeRotation = rot - rectTransform.localEulerAngles;
        uiAnimation.easeType = easeType;
        uiAnimation.group = group;
        uiAnimation.isRealtime = false;

        if (group != null)
            group.Add(uiAnimation);

        return uiAnimation;
    }
    public static UIAnimation AddRotation(RectTransform rectTransform, float duration, Vector3 rot, UIAnimationGroup group, EaseType easeType) {
        return UIAnimation.AddRotation(rectTransform, Time.time, duration, rot, group, easeType);
    }
    public static UIAnimation AddRotation(RectTransform rectTransform, float duration, Vector3 rot, EaseType easeType) {
        return UIAnimation.AddRotation(rectTransform, Time.time, duration, rot, null, easeType);
    }
    public static UIAnimation AddRotation(RectTransform rectTransform, float startTime, float duration, Vector3 rot, EaseType easeType) {
        return UIAnimation.AddRotation(rectTransform, startTime, duration, rot, null, easeType);
    }

    /// <summary>
    /// Same deferred refresh as SetStartPositions for the colour and alpha types: after the wait it
    /// re-reads the current colour, adjusts changeColor so the target colour is kept, and removes
    /// the 100-second hold.
    /// </summary>
    IEnumerator SetStartColors(float waitTime) {
        float count = 0f;
        while (count < waitTime) {
            count += isRealtime ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }
        switch (animationType) {
            case AnimationType.RawImageColor:
                changeColor += startColor - rawImage.color;
                startColor = rawImage.color;
                break;
            case AnimationType.ImageColor:
                changeColor += startColor - image.color;
                startColor = image.color;
                break;
            case AnimationType.TextColor:
                changeColor += startColor - text.color;
                startColor = text.color;
                break;
            case AnimationType.CanvasGroupAlpha:
                // Multiplying by Color.white spreads the alpha into every channel, matching how
                // AddAlphaAnimation stores it.
                changeColor += startColor - canvasGroup.alpha * Color.white;
                startColor = canvasGroup.alpha * Color.white;
                break;
        }
        startTime -= 100f;
    }

    /// <summary>
    /// Colour factories never join a group and leave isRealtime false; fitters stays null, and
    /// colour types return from DisableFitters before touching layout.
    /// </summary>
    public static UIAnimation AddColorAnimation(RawImage image, float startTime, float duration, Color color, EaseType easeType) {
        if (!image.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = image.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = AnimationType.RawImageColor;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.rawImage = image;
        uiAnimation.startColor = image.color;
        uiAnimation.changeColor = color - image.color;
        uiAnimation.easeType = easeType;
        uiAnimation.group = null;

        if (startTime > Time.time) {
            uiAnimation.StartCoroutine(uiAnimation.SetStartColors(startTime - Time.time));
            uiAnimation.startTime = startTime + 100f;
        }

        return uiAnimation;
    }
    public static UIAnimation AddColorAnimation(Image image, float startTime, float duration, Color color, EaseType easeType) {
        if (!image.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = image.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = AnimationType.ImageColor;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.image = image;
        uiAnimation.startColor = image.color;
        uiAnimation.changeColor = color - image.color;
        uiAnimation.easeType = easeType;
        uiAnimation.group = null;

        if (startTime > Time.time) {
            uiAnimation.StartCoroutine(uiAnimation.SetStartColors(startTime - Time.time));
            uiAnimation.startTime = startTime + 100f;
        }

        return uiAnimation;
    }
    public static UIAnimation AddColorAnimation(Text text, float startTime, float duration, Color color, EaseType easeType = EaseType.LinearEasing) {
        if (!text.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = text.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = AnimationType.TextColor;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.text = text;
        uiAnimation.startColor = text.color;
        uiAnimation.changeColor = color - text.color;
        uiAnimation.easeType = easeType;
        uiAnimation.group = null;

        if (startTime > Time.time) {
            uiAnimation.StartCoroutine(uiAnimation.SetStartColors(startTime - Time.time));
            uiAnimation.startTime = startTime + 100f;
        }

        return uiAnimation;
    }
    /// <summary>
    /// endAlpha is stored as a grey colour whose alpha carries the value; going from alpha 0.2 to 1
    /// gives startColor.a 0.2 and changeColor.a 0.8.
    /// </summary>
    public static UIAnimation AddAlphaAnimation(CanvasGroup canvasGroup, float startTime, float duration, float endAlpha, EaseType easeType = EaseType.LinearEasing) {
        if (!canvasGroup.gameObject.activeInHierarchy)
            return null;

        UIAnimation uiAnimation = canvasGroup.gameObject.AddComponent<UIAnimation>();
        uiAnimation.animationType = AnimationType.CanvasGroupAlpha;
        uiAnimation.startTime = startTime;
        uiAnimation.duration = duration;
        uiAnimation.canvasGroup = canvasGroup;
        uiAnimation.startColor = canvasGroup.alpha * Color.white;
        uiAnimation.changeColor = (endAlpha - canvasGroup.alpha) * Color.white;
        uiAnimation.easeType = easeType;
        uiAnimation.group = null;

        if (startTime > Time.time) {
            uiAnimation.StartCoroutine(uiAnimation.SetStartColors(startTime - Time.time));
            uiAnimation.startTime = startTime + 100f;
        }

        return uiAnimation;
    }
    
    /// <summary>
    /// Maps progress t, clamped to 0..1, to an eased factor. Every curve gives 0 at t = 0; all but
    /// ElasticOut give exactly 1 at t = 1, while ElasticOut gives about 1.0005, which Update never
    /// uses because its finish branch sets the factor to 1 directly. Unknown types fall back to
    /// linear.
    /// </summary>
    public static float EasingFactor(float t, EaseType easeType) {
        t = Mathf.Clamp(t, 0, 1);
        switch (easeType) {
            case EaseType.LinearEasing:
                return t;
            case EaseType.QuintInEasing:
                return t * t * t * t * t;
            // Shifting t to t - 1 makes (t - 1)^5 + 1 decelerate; t = 0.5 gives 0.96875.
            case EaseType.QuintOutEasing:
                t -= 1.0f;
                return (t * t * t * t * t + 1);
            // The range is doubled: the first half is a scaled quint-in and the second half
            // mirrors it; t = 0.25 gives 0.5 * 0.5^5 = 0.015625.
            case EaseType.QuintInOutEasing:
                t *= 2.0f;
                if (t < 1) {
                    return 0.5f * t * t * t * t * t;
                } else {
                    t -= 2;
                    return 0.5f * (t * t * t * t * t + 2);
                }
            // Smoothstep 3t² - 2t³, with zero slope at both ends; t = 0.5 gives 0.5.
            case EaseType.AppleEasing:
                return 3 * t * t - 2 * t * t * t;
            // An exponentially decaying sine with period 0.3. The s / 4 phase makes it 0 at t = 0,
            // and it overshoots above 1 early, for example about 1.35 at t = 0.15.
            case EaseType.ElasticOutEasing:
                float s = 0.3f;
                return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s / 4) * (2 * Mathf.PI) / s) + 1;
            case EaseType.CubicOutEasing:
                t -= 1.0f;
                return (t * t * t + 1);
            // t = 0.75 becomes 1.5, then 0.5 after the decrement, giving -0.5 * (0.5 * -1.5 - 1) =
            // 0.875.
            case EaseType.QuadInOutEasing:
                t *= 2.0f;
                if (t < 1) {
                    return 0.5f * t * t;
                } else {
                    t--;
                    return -0.5f * (t * (t - 2) - 1);
                }
            default:
                return t;
        }
    }

    private float EasingFactor(float t) {
        return UIAnimation.EasingFactor(t, easeType);
    }

    /// <summary>
    /// Returns before startTime on the chosen clock. Otherwise it disables layout components once,
    /// turns elapsed time over duration into an eased factor, and writes start + factor * change to
    /// the target property. On reaching startTime + duration it writes the exact end value, leaves
    /// its group and destroys itself. For example, startTime 10, duration 2 and Time.time 11 with
    /// linear easing give a factor of 0.5.
    /// </summary>
    protected void Update() {
        if ((Time.time < startTime && !isRealtime) || (Time.realtimeSinceStartup < startTime && isRealtime))
            return; // Not supposed to start yet
        if (fitters == null) {
            DisableFitters(transform);
        }
        float factor;
        // The finish test comes first so the end value is exact and a zero duration never reaches
        // the division.
        if ((Time.time >= (startTime + duration) && !isRealtime) || (Time.realtimeSinceStartup >= (startTime + duration) && isRealtime)) {
            factor = 1f;
            if (group != null)
                group.Remove(this);
        } else if (isRealtime) {
            factor = EasingFactor((Time.realtimeSinceStartup - startTime) / duration);
        } else {
            factor = EasingFactor((Time.time - startTime) / duration);
        }
        switch (animationType) {
            case AnimationType.Anchor:
                rectTransform.anchorMin = startPosition1 + (factor * change1);
                rectTransform.anchorMax = startPosition2 + (factor * change2);
                break;
            case AnimationType.Offset:
                rectTransform.offsetMin = startPosition1 + (factor * change1);
                rectTransform.offsetMax = startPosition2 + (factor * change2);
                break;
            case AnimationType.Position:
                rectTransform.anchoredPosition = startPosition1 + (factor * change1);
                break;
            case AnimationType.Pivot:
                rectTransform.pivot = startPosition1 + (factor * change1);
                break;
            case AnimationType.Scale:
                // z is forced to 1, replacing any other z scale.
                rectTransform.localScale = new Vector3(startPosition1.x + (factor * change1.x), startPosition1.y + (factor * change1.y), 1f);
                break;
            case AnimationType.RawImageColor:
                rawImage.color = startColor + (factor * changeColor);
                break;
            case AnimationType.ImageColor:
                image.color = startColor + (factor * changeColor);
                break;
            case AnimationType.TextColor:
                text.color = startColor + (factor * changeColor);
                break;
            case AnimationType.CanvasGroupAlpha:
                // Only the alpha channel carries the value for CanvasGroupAlpha.
                canvasGroup.alpha = startColor.a + (factor * changeColor.a);
                break;
            case AnimationType.Rotation:
                rectTransform.localEulerAngles = startRotation + (factor * changeRotation);
                break;
        }
        // Destroys the script when it's finished
        if ((Time.time >= (startTime + duration) && !isRealtime) || (Time.realtimeSinceStartup >= (startTime + duration) && isRealtime))
            Destroy(this);
    }

}
