/*
 * A ScrollRect that hands a drag to its nearest enclosing ScrollRects when the drag runs along an
 * axis it does not scroll itself, so a vertical-only list inside a horizontal pager can still move
 * the pager. Awake collects those ancestors once. OnBeginDrag chooses, for each gesture, whether
 * this rect or its parents handle it, and OnDrag and OnEndDrag follow that choice through the
 * propagate flag. Each drag handler override returns at once while interactable is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI.Scroll
{
    [Serializable]
    public class NestedScrollRect
            : ScrollRect
    {
        /// <summary>
        /// This value is read only in Awake. It sets how many ancestor ScrollRects receive
        /// propagated drags, and 0 means none.
        /// </summary>
        [SerializeField]
        public int maxPropagationLevel = 1;

        private List<ScrollRect> parentScrollRects;
        /// <summary>
        /// The flag is chosen in OnBeginDrag and held for the rest of the gesture, and OnEndDrag
        /// resets it.
        /// </summary>
        private bool propagate;

        /// <summary>
        /// SnapScrollRect clears this while its snap animation runs.
        /// </summary>
        protected bool interactable = true;

        protected override void Awake()
        {
            base.Awake();

            parentScrollRects = new List<ScrollRect>();
            var count = 0;
            // The walk starts at the direct parent. Ancestors without a ScrollRect are skipped and
            // not counted, so with maxPropagationLevel 1 the nearest ScrollRect ancestor is kept
            // however far up it is.
            for (Transform t = transform.parent;
                    t != null && count < maxPropagationLevel;
                    t = t.parent)
            {
                var parentScrollRect = t.GetComponent<ScrollRect>();
                if (parentScrollRect != null)
                {
                    parentScrollRects.Add(parentScrollRect);
                    count++;
                }
            }
        }

        private void PropagateInitializePotentialDrag
        (
            PointerEventData eventData
        )
        {
            for (var i = 0; i < parentScrollRects.Count; i++)
            {
                parentScrollRects[i].OnInitializePotentialDrag(eventData);
            }
        }

        private void PropagateOnBeginDrag(PointerEventData eventData)
        {
            for (var i = 0; i < parentScrollRects.Count; i++)
            {
                parentScrollRects[i].OnBeginDrag(eventData);
            }
        }

        private void PropagateOnDrag(PointerEventData eventData)
        {
            for (var i = 0; i < parentScrollRects.Count; i++)
            {
                parentScrollRects[i].OnDrag(eventData);
            }
        }

        private void PropagateOnEndDrag(PointerEventData eventData)
        {
            for (var i = 0; i < parentScrollRects.Count; i++)
            {
                parentScrollRects[i].OnEndDrag(eventData);
            }
        }

        public override void OnInitializePotentialDrag
        (
            PointerEventData eventData
        )
        {
            if (!interactable)
            {
                return;
            }

            // Parents are prepared for a possible drag before this rect is, since OnBeginDrag may
            // hand the gesture to them.
            PropagateInitializePotentialDrag(eventData);
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            // The drag goes to the parents when it runs mostly along an axis this rect does not
            // scroll. For a vertical-only rect, a delta of (8, 3) propagates, while (3, 8) or an
            // even split such as (5, 5) stays here.
            if ((!horizontal
                            && (System.Math.Abs(eventData.delta.x)
                                    > System.Math.Abs(eventData.delta.y)))
                    || (!vertical
                            && (System.Math.Abs(eventData.delta.x)
                                    < System.Math.Abs(eventData.delta.y))))
            {
                propagate = true;
            }
            else
            {
                propagate = false;
            }

            if (propagate)
            {
                PropagateOnBeginDrag(eventData);
            }
            else
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            // This follows the choice made in OnBeginDrag, so the rect that did not begin the
            // gesture gets none of its drag calls.
            if (propagate)
            {
                PropagateOnDrag(eventData);
            }
            else
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            if (propagate)
            {
                PropagateOnEndDrag(eventData);
            }
            else
            {
                base.OnEndDrag(eventData);
            }

            propagate = false;
        }
    }
}
