// Stand-in for com.just.joystick's Joystick: an on-screen stick component with its state and events; with no touch input here it is never dragged.
using System;
using UnityEngine;

namespace com.just.joystick
{
    public class Joystick : MonoBehaviour
    {
#pragma warning disable CS0067 // never raised: nothing drags the stick here
        /// <summary>
        /// Raised while dragged, with the stick's angle and value.
        /// </summary>
        public event Action<Joystick, float, float> OnUpdate;

        public event Action<Joystick> OnStartDrag;
        public event Action<Joystick> OnStopDrag;
#pragma warning restore CS0067

        public bool Dragging { get; private set; }

        /// <summary>
        /// The pointer (finger) dragging the stick; -1 when none is.
        /// </summary>
        public int DraggingPointerId { get; private set; } = -1;

        /// <summary>
        /// Direction of the stick in degrees.
        /// </summary>
        public float Angle { get; private set; }

        /// <summary>
        /// How far the stick is pushed, 0 to 1.
        /// </summary>
        public float Value { get; private set; }

        /// <summary>
        /// A pointer used elsewhere, which may not start a drag; nothing drags here, so nothing to keep.
        /// </summary>
        public void AddBusyPointerId(int pointerId)
        {
        }

        public void RemoveBusyPointerId(int pointerId)
        {
        }

        public void Enable()
        {
        }

        public void Disable()
        {
        }

        public void Show(bool immediate)
        {
        }

        public void Hide(bool immediate)
        {
        }
    }
}
