/*
 * A nested scroll rect that, when a drag ends, settles on one of a fixed set of evenly spaced
 * items, either by tweening the normalized position or by setting it at once. OnBeginDrag records
 * the start position and stops any running snap tween. OnEndDrag compares the end position with
 * that start and chooses a target index, which SetItemIndex turns into a position. SnapStart fires
 * when a move to a different index begins, and SnapEnd fires once itemIndex takes its new value.
 * While an animated snap runs, interactable is false, so drags are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Parzival.UI.Scroll
{
    [Serializable]
    public class SnapScrollRect
            : NestedScrollRect
    {
        // Configurable

        [SerializeField]
        private bool animate = true;

        [SerializeField]
        private float snapAnimationTime = 0.5f;

        [SerializeField]
        private GoEaseType snapAnimationEaseType = GoEaseType.QuadOut;

        /// <summary>
        /// This is the fraction of one item step a drag must exceed to move a whole item. At 0 the
        /// rect always snaps to the nearest item instead.
        /// </summary>
        [SerializeField]
        [Range(0f, 0.5f)]
        private float snapThreshold;

        // State

        private int axis;

        private int itemCount;

        private float normalizedStep;

        /// <summary>
        /// This holds the horizontal normalized position at the start of the current drag, and
        /// OnEndDrag compares against it.
        /// </summary>
        private float dragHorizontalNormalizedPosition;

        /// <summary>
        /// This is the item last settled on, starting at 1. It changes only when a snap completes,
        /// not when it starts.
        /// </summary>
        private int itemIndex = 1;

        public event SnapEventStartHandler SnapStart;

        public event SnapEventEndHandler SnapEnd;

        //
        // Public Interface
        //

        public int ItemIndex
        {
            get => itemIndex;
            // Assigning a value snaps to that item through SetItemIndex. With animation on, the
            // getter returns the old index until the tween finishes.
            set => SetItemIndex(value);
        }

        //
        // Unity
        //

        protected override void Awake()
        {
            base.Awake();

            // Without content, Awake returns before the snap fields are set, so they keep their
            // default values.
            if (content == null)
            {
                return;
            }

            axis = horizontal ? 0 : 1;
            // With three items, normalizedStep is 1 / (3 - 1) = 0.5, so the items sit at positions
            // 0, 0.5 and 1.
            itemCount = 3;
            normalizedStep = 1f / (itemCount - 1);
        }

        public override void OnInitializePotentialDrag
        (
            PointerEventData eventData
        )
        {
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            // The start position is taken before the drag begins. Killing any snap tween still
            // running stops it from changing the position during the drag.
            dragHorizontalNormalizedPosition = horizontalNormalizedPosition;

            Go.killAllTweensWithTarget(this);
            base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            // Ends the drag, here or in the parents, before an animated snap below turns
            // interactable off.
            base.OnEndDrag(eventData);

            if (snapThreshold > 0)
            {
                var dragDelta = Mathf.Abs(horizontalNormalizedPosition
                        - dragHorizontalNormalizedPosition);

                // With snapThreshold 0.2 the limit is 0.5 * 0.2 = 0.1. A drag from 0.5 to 0.62
                // (delta 0.12) moves one item from ItemIndex in the drag's direction, kept within
                // 0 to itemCount - 1. A drag to 0.58 (delta 0.08) falls through to rounding and
                // lands on item 1.
                if (dragDelta > (normalizedStep * snapThreshold))
                {
                    if (horizontalNormalizedPosition
                            > dragHorizontalNormalizedPosition)
                    {
                        if (ItemIndex < (itemCount - 1))
                        {
                            SetItemIndex(ItemIndex + 1);
                        }
                        else
                        {
                            SetItemIndex(itemCount - 1);
                        }
                    }
                    else
                    {
                        if (ItemIndex > 0)
                        {
                            SetItemIndex(ItemIndex - 1);
                        }
                        else
                        {
                            SetItemIndex(0);
                        }
                    }
                }
                else
                {
                    var snapItemIndex = Mathf.RoundToInt(
                            horizontalNormalizedPosition / normalizedStep);
                    SetItemIndex(snapItemIndex);
                }
            }
            else
            {
                // This picks the nearest item by rounding: 0.7 / 0.5 = 1.4 rounds to item 1.
                var snapItemIndex = Mathf.RoundToInt(
                        horizontalNormalizedPosition / normalizedStep);
                SetItemIndex(snapItemIndex);
            }
        }

        //
        // Public Interface
        //

        public void SetItemIndex(int itemIndex)
        {
            // SnapStart receives the old and the requested index while itemIndex still holds the
            // old one.
            if (itemIndex != this.itemIndex)
            {
                DispatchSnapStartEvent(itemIndex);
            }

            var normalizedPosition = itemIndex * normalizedStep;

            if (animate)
            {
                // Input stays off until OnSnapAnimationComplete, and any earlier snap tween is
                // killed so that only this one drives the position.
                interactable = false;
                Go.killAllTweensWithTarget(this);
                GoTween tween = Go.to(this, snapAnimationTime,
                        new GoTweenConfig()
                                .floatProp("horizontalNormalizedPosition",
                                           normalizedPosition,
                                           false)
                                .setEaseType(snapAnimationEaseType));
                tween.setOnCompleteHandler(OnSnapAnimationComplete);
            }
            else
            {
                // Without animation the position is set at once on this rect's axis. itemIndex
                // changes, and SnapEnd fires, only when the index differs.
                SetNormalizedPosition(normalizedPosition, axis);
                if (itemIndex == this.itemIndex)
                {
                    return;
                }

                this.itemIndex = itemIndex;
                DispatchSnapEndEvent();
            }
        }

        private void OnSnapAnimationComplete
        (
            AbstractGoTween abstractGoTween
        )
        {
            interactable = true;
            abstractGoTween.destroy();

            // The settled index is read back from the final position rather than taken from the
            // requested one.
            var newItemIndex = Mathf.RoundToInt(
                    horizontalNormalizedPosition / normalizedStep);
            if (newItemIndex == itemIndex)
            {
                return;
            }

            itemIndex = newItemIndex;
            DispatchSnapEndEvent();
        }

        private void DispatchSnapStartEvent(int newItemIndex)
        {
            SnapStart?.Invoke(itemIndex, newItemIndex);
        }

        private void DispatchSnapEndEvent()
        {
            SnapEnd?.Invoke(itemIndex);
        }

        public delegate void SnapEventStartHandler(int oldItemIndex,
                                                   int newItemIndex);

        public delegate void SnapEventEndHandler(int itemIndex);
    }
}
