/*
 * Turns touch drags into static left and right swipe events. A coroutine runs without end on the
 * MonoBehaviour passed to the constructor, and Start must be called to begin it.
 */
using UnityEngine;

namespace Swiping
{
    public class SwipeDetection
    {
        /// <summary>
        /// The events are static, so subscribers hear swipes from every instance.
        /// </summary>
        public static event OnSwipeHandler SwipeLeft;

        public static event OnSwipeHandler SwipeRight;

        public delegate void OnSwipeHandler();

        private MonoBehaviour parent;
        private Touch initialTouch = new Touch();

        private float distance;
        private bool hasSwiped;

        public SwipeDetection(MonoBehaviour parent)
        {
            this.parent = parent;
        }

        public void Start()
        {
            this.parent.StartCoroutine(SwipeHandler());
        }

        private System.Collections.IEnumerator SwipeHandler()
        {
            while (true)
            {
                foreach (var touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Began)
                    {
                        // A single start touch and a single flag are shared by all fingers.
                        initialTouch = touch;
                    }

                    else if (touch.phase == TouchPhase.Moved && !this.hasSwiped)
                    {
                        // Deltas are start minus current. For example, start x 300 and now x 260
                        // with the same y give deltaX 40 and distance 40, which is above 25 and
                        // horizontal, so SwipeLeft fires.
                        float deltaX = initialTouch.position.x - touch.position.x;
                        float deltaY = initialTouch.position.y - touch.position.y;
                        this.distance = Mathf.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
                        bool swipeIsHorizontal = Mathf.Abs(deltaX) > Mathf.Abs(deltaY);

                        if (this.distance > 25f)
                        {
                            // Vertical drags longer than 25 fire nothing but still set hasSwiped.
                            if (swipeIsHorizontal && deltaX > 0)
                            {
                                if (SwipeLeft != null)
                                {
                                    SwipeLeft();
                                }
                            }
                            else if (swipeIsHorizontal && deltaX <= 0)
                            {
                                if (SwipeRight != null)
                                {
                                    SwipeRight();
                                }
                            }
                            // At most one swipe is reported until the touch ends.
                            this.hasSwiped = true;
                        }
                    }

                    else if (touch.phase == TouchPhase.Ended)
                    {
                        // Resetting on Ended lets the next touch swipe again.
                        this.initialTouch = new Touch();
                        this.hasSwiped = false;
                    }
                }
                // Touches are checked once per frame.
                yield return null;
            }
        }
    }
}
