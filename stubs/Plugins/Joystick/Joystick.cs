// Stand-in for com.just.joystick's Joystick: an on-screen stick component with its state and events, dragged by the
// pointer events the event system hands it (down, drag, up).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.just.joystick
{
    public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        /// <summary>
        /// Distance in screen pixels from the stick's centre at which it is fully pushed.
        /// </summary>
        [SerializeField] private float radius = 100f;

        private readonly HashSet<int> busyPointerIds = new HashSet<int>();
        private bool disabled;

        /// <summary>
        /// Raised while dragged, with the stick's angle and value.
        /// </summary>
        public event Action<Joystick, float, float> OnUpdate;

        public event Action<Joystick> OnStartDrag;
        public event Action<Joystick> OnStopDrag;

        public bool Dragging { get; private set; }

        /// <summary>
        /// The pointer (finger) dragging the stick; -1 when none is.
        /// </summary>
        public int DraggingPointerId { get; private set; } = -1;

        /// <summary>
        /// Direction of the stick in degrees: 0 up the screen, 90 to the right.
        /// </summary>
        public float Angle { get; private set; }

        /// <summary>
        /// How far the stick is pushed, 0 to 1.
        /// </summary>
        public float Value { get; private set; }

        /// <summary>
        /// A pointer used elsewhere, which may not start a drag.
        /// </summary>
        public void AddBusyPointerId(int pointerId)
        {
            busyPointerIds.Add(pointerId);
        }

        public void RemoveBusyPointerId(int pointerId)
        {
            busyPointerIds.Remove(pointerId);
        }

        public void Enable()
        {
            disabled = false;
        }

        public void Disable()
        {
            disabled = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Dragging || disabled || busyPointerIds.Contains(eventData.pointerId))
                return;

            Dragging = true;
            DraggingPointerId = eventData.pointerId;
            Move(eventData.position);
            OnStartDrag?.Invoke(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!Dragging || eventData.pointerId != DraggingPointerId)
                return;

            Move(eventData.position);
            OnUpdate?.Invoke(this, Angle, Value);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!Dragging || eventData.pointerId != DraggingPointerId)
                return;

            Move(eventData.position);
            Dragging = false;
            DraggingPointerId = -1;
            OnStopDrag?.Invoke(this);
        }

        private void Move(Vector2 position)
        {
            Vector2 offset = position - (Vector2)transform.position;
            Angle = (Mathf.Atan2(offset.x, offset.y) * Mathf.Rad2Deg + 360f) % 360f;
            Value = Mathf.Min(1f, offset.magnitude / radius);
        }

        public void Show(bool immediate)
        {
        }

        public void Hide(bool immediate)
        {
        }
    }
}
