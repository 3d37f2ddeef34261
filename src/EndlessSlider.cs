/*
 * Runs a horizontally wrapping strip of UI children. Drags move the container directly; a slow
 * release snaps at once, and a fast one becomes a fling that Update decays before snapping. Update
 * also rotates children between the ends, eases the snap and, when it settles, selects the centred
 * child and sends the GetEventID event to the state machine on eventTargetObject. Requests made
 * before any child exists are kept by name until Update can apply them.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using UnityEngine.EventSystems;

 public class EndlessSlider : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform sliderRectTransform;
        public RectTransform slideContainerRectTransform;

        public GameObject prefabGameObject;
        public HorizontalLayoutGroup layoutGroup;
        public GameObject eventTargetObject;
        public bool fireInitialEvent;

        protected bool _dragging;
        /// <summary>
        /// Step of one child plus spacing; snapping, wrapping and index estimates all use it.
        /// </summary>
        protected float _objectSize = 250;
        /// <summary>
        /// Empty means no selection yet, the only state in which Update fires the initial event.
        /// </summary>
        public string currentlySelectedObject = string.Empty;
        /// <summary>
        /// At -1 Update's window, start + duration + 1 s, closes at time 0, so nothing animates
        /// before a snap.
        /// </summary>
        protected float _animationStartTime = -1;
        protected float _currentScrollSpeed;
        protected float _animationAnimTime;
        protected float _animationStartPosition;
        protected float _animationPositionDiff;
        /// <summary>
        /// Stops the end of SwitchToPosition's own animation from sending a second event; the next
        /// drag clears it.
        /// </summary>
        private bool _ignoreNextSnapEvent = false;
        private string _forceSelectedItem = string.Empty;
        private string _initialItem = string.Empty;

        public string CurrentlySelectedObject
        {
            get
            {
                return currentlySelectedObject == string.Empty ? _initialItem : currentlySelectedObject;
            }
        }

        protected virtual void SetInitialPosition(float totalSize)
        {
            // Width 1000, step 250 and spacing 10 give 500 - 625 + 5 = -120.
            slideContainerRectTransform.anchoredPosition = new Vector2(totalSize / 2 - _objectSize * 2.5f + layoutGroup.spacing / 2, 0);
        }

        /// <summary>
        /// Base hooks return null; EndlessImageSlider reads its IDs and sprites through them.
        /// </summary>
        protected virtual string[] GetDatabaseStrings()
        {
            return null;
        }

        protected virtual Sprite GetSpriteForID(string id)
        {
            return null;
        }

        protected virtual string GetStringForID(string id)
        {
            return null;
        }

        /// <summary>
        /// Every event send uses this result as the event name.
        /// </summary>
        protected virtual string GetEventID()
        {
            return null;
        }

        protected virtual float GetPureObjectWidth()
        {
            return 1;
        }

        protected virtual float GetSpacing()
        {
            return layoutGroup.spacing;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Setting start time 0 puts the snap window in the past once the game has run longer
            // than its duration plus a second.
            _currentScrollSpeed = 0;
            _animationStartTime = 0;
            _ignoreNextSnapEvent = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _currentScrollSpeed = 0;
            // On a 1024-wide screen a 10-pixel drag moves the container 20 units.
            slideContainerRectTransform.anchoredPosition += new Vector2(eventData.delta.x, 0) * (2048f / Screen.width);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // A 5-pixel delta on a 1024-wide screen over 0.02 s gives 500 units per second, so
            // Update flings; under 20 it snaps at once.
            _currentScrollSpeed = eventData.delta.x * (2048f / Screen.width) / Time.deltaTime;
            if (Mathf.Abs(_currentScrollSpeed) < 20)
            {
                StartSnapAnimation();
            }
        }

        protected void StartSnapAnimation()
        {
            _animationStartPosition = slideContainerRectTransform.anchoredPosition.x;
            // Rounds to the nearest whole step, shifted half a step for an even child count. At x
            // = 380 with step 250: an odd count gives 500, diff 120; an even count gives round(505
            // / 250) * 250 - 125 = 375, diff -5.
            _animationPositionDiff = (Mathf.RoundToInt((slideContainerRectTransform.anchoredPosition.x + (slideContainerRectTransform.childCount % 2 == 0 ? _objectSize / 2 : 0)) / _objectSize) * _objectSize) - _animationStartPosition;
            if (slideContainerRectTransform.childCount % 2 == 0)
            {
                _animationPositionDiff -= _objectSize / 2;
            }
            _animationStartTime = Time.time;
            // 0.15 s per step travelled: 120 units at step 250 take 0.072 s.
            _animationAnimTime = 0.15f * Mathf.Abs(_animationPositionDiff / _objectSize);
        }

        protected bool SetCurrentName()
        {
            string oldObjectName = currentlySelectedObject;
            int current
                = (int)slideContainerRectTransform.childCount / 2 - Mathf.RoundToInt(slideContainerRectTransform.anchoredPosition.x / _objectSize);
            float currentOffset = float.MaxValue;
            int closest = -1;
            for (int i = current - 2; i <= current + 2; i++)
            {
                if (i < 0 || i >= slideContainerRectTransform.childCount)
                {
                    continue;
                }
                RectTransform pos = (RectTransform)slideContainerRectTransform.GetChild(i);
                // Distance of the child's shifted position from the container's half width.
                float newOffset = Mathf.Abs(
                    (pos.anchoredPosition.x) +
                    (slideContainerRectTransform.anchoredPosition.x) -
                    (slideContainerRectTransform.sizeDelta.x / 2)
                );
                if (newOffset < currentOffset)
                {
                    currentOffset = newOffset;
                    closest = i;
                }
            }

            if (closest >= 0)
            {
                currentlySelectedObject = slideContainerRectTransform.GetChild(closest).name;
                // Re-centres the container exactly on the chosen child.
                slideContainerRectTransform.anchoredPosition = new Vector2(slideContainerRectTransform.sizeDelta.x / 2
                    - ((RectTransform)slideContainerRectTransform.GetChild(closest)).anchoredPosition.x, 0);
                Debug.Log("Slider set new value to " + currentlySelectedObject + " from SetCurrentName");
                // True only on a change, which gates the event sends that call this.
                return oldObjectName != currentlySelectedObject;
            }
            return false;
        }

        public void Update()
        {
            // A width of 1 or less means layout has not run yet.
            if (slideContainerRectTransform.sizeDelta.x <= 1)
            {
                return;
            }

            if (_initialItem.Length > 0)
            {
                RectTransform initialItem = (RectTransform)slideContainerRectTransform.FindChild(_initialItem);
                // Cleared first, as SetToPosition may run Update again.
                _initialItem = string.Empty;
                // With preventUpdate set and nothing selected, SetToPosition only moves the strip
                // and records the forced name for the step below.
                SetToPosition(initialItem, true);
            }

            /* Event loop */
            if (fireInitialEvent)
            {
                // A forced name from SetToPosition wins over measuring the centred child.
                if (slideContainerRectTransform.sizeDelta.x > 0 && currentlySelectedObject == string.Empty)
                {
                    if (_forceSelectedItem.Length > 0)
                    {
                        currentlySelectedObject = _forceSelectedItem;
                        eventTargetObject.GetComponent<PlayMakerFSM>().SendEvent(GetEventID());
                        Debug.Log("Slider " + gameObject.name + " send switch event to " + GetEventID() + "/" + currentlySelectedObject + " from initial event firing");
                        _forceSelectedItem = string.Empty;
                    }
                    else if (SetCurrentName())
                    {
                        eventTargetObject.GetComponent<PlayMakerFSM>().SendEvent(GetEventID());
                        Debug.Log("Slider " + gameObject.name + " send switch event to " + GetEventID() + "/" + currentlySelectedObject + " from initial event firing");
                    }
                }
            }

            /* Wrap around the content */
            while (slideContainerRectTransform.anchoredPosition.x > _objectSize)
            {
                slideContainerRectTransform.GetChild(slideContainerRectTransform.childCount - 1).SetAsFirstSibling();
                slideContainerRectTransform.anchoredPosition -= new Vector2(_objectSize, 0);
                _animationStartPosition -= _objectSize;
            }
            // Mirror case, past one step left.
            while (slideContainerRectTransform.anchoredPosition.x < -_objectSize)
            {
                slideContainerRectTransform.GetChild(0).SetAsLastSibling();
                slideContainerRectTransform.anchoredPosition += new Vector2(_objectSize, 0);
                _animationStartPosition += _objectSize;
            }

            // Speed keeps 90% per frame, so 500 drops to 10 after 38 frames; restarting the snap
            // each frame lets it take over where the fling ends.
            if (Mathf.Abs(_currentScrollSpeed) > 10)
            {
                slideContainerRectTransform.anchoredPosition += new Vector2(_currentScrollSpeed * Time.deltaTime, 0);
                _currentScrollSpeed *= 0.9f;
                StartSnapAnimation();
            }
            else if (_animationStartTime + _animationAnimTime + 1 > Time.time)
            {
                // Clamped to 1, so the extra second holds the target.
                float currentLerpVal = Mathf.Min((Time.time - _animationStartTime) / _animationAnimTime, 1);
                slideContainerRectTransform.anchoredPosition = new Vector2(_animationStartPosition + _animationPositionDiff * UIAnimation.EasingFactor(currentLerpVal, EaseType.QuadInOutEasing), 0);
                /* Event for current page view changed */
                if (currentLerpVal >= 0.99)
                {
                    _animationStartTime = 0;
                    // Sends only on a changed selection not already announced by SwitchToPosition.
                    if (!_ignoreNextSnapEvent && SetCurrentName())
                    {
                        Debug.Log("Slider " + gameObject.name + " send switch event to " + GetEventID() + "/" + currentlySelectedObject + " from animation end");
                        eventTargetObject.GetComponent<PlayMakerFSM>().SendEvent(GetEventID());
                        AudioSystem.Play("buttonTapPositive");
                    }
                }
            }
        }

        public void SwitchToPosition(RectTransform scrollTo)
        {
            if (scrollTo == null)
            {
                return;
            }

            // Stored by name; Update applies it once the strip has width.
            if (slideContainerRectTransform.childCount == 0)
            {
                _initialItem = scrollTo.gameObject.name;
                Debug.Log("Slider " + gameObject.name + " saving scroll-To name since it was sent before it was ready.");
                return;
            }

            if (slideContainerRectTransform.sizeDelta.x <= 0)
            {
                // Forces layout so sizeDelta is valid below.
                Canvas.ForceUpdateCanvases();
            }
            _currentScrollSpeed = 0;
            _animationStartPosition = slideContainerRectTransform.anchoredPosition.x;
            // Target is half the container width minus the child's position, as in SetCurrentName.
            _animationPositionDiff = slideContainerRectTransform.sizeDelta.x / 2 - scrollTo.anchoredPosition.x - slideContainerRectTransform.anchoredPosition.x;
            _animationStartTime = Time.time;
            _animationAnimTime = 0.15f * Mathf.Abs(_animationPositionDiff / _objectSize);

            // The event goes out now, at the animation's start.
            currentlySelectedObject = scrollTo.gameObject.name;
            Debug.Log("Slider " + gameObject.name + " send switch event to " + GetEventID() + "/" + currentlySelectedObject + " from animation switchtoposition");
            eventTargetObject.GetComponent<PlayMakerFSM>().SendEvent(GetEventID());
            _ignoreNextSnapEvent = true;
            AudioSystem.Play("buttonTapPositive");
        }

        public void SetToPosition(RectTransform scrollTo, bool preventUpdate)
        {
            if (scrollTo == null)
            {
                return;
            }

            if (slideContainerRectTransform.childCount == 0)
            {
                _initialItem = scrollTo.gameObject.name;
                Debug.Log("Slider " + gameObject.name + " saving scroll-To name since it was sent before it was ready.");
                return;
            }

            if (slideContainerRectTransform.sizeDelta.x <= 0)
            {
                Canvas.ForceUpdateCanvases();
            }
            Debug.Log("Slider " + gameObject.name + " setting " + scrollTo.gameObject.name + " from animation SetToPosition");
            slideContainerRectTransform.anchoredPosition = new Vector2(slideContainerRectTransform.sizeDelta.x / 2 - scrollTo.anchoredPosition.x, 0);
            // Otherwise the selection is set and Update runs at once to wrap the strip.
            if (!preventUpdate || currentlySelectedObject != string.Empty)
            {
                currentlySelectedObject = scrollTo.gameObject.name;
                Update();
            }
            // Update reads this only while the selection is empty.
            _forceSelectedItem = scrollTo.gameObject.name;
        }

        public void SetToPosition(RectTransform scrollTo)
        {
            SetToPosition(scrollTo, false);
        }
    }
