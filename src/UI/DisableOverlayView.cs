using Pellabex.Parzival.Event;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.UI
{
    /// <summary>
    /// Sits on the dimming overlay that UIManager puts under modal views and reports each press on
    /// it as "DisableOverlayView.MouseDown", which the views use to close themselves.
    /// </summary>
    public class DisableOverlayView : MonoBehaviour, IPointerDownHandler
    {
        public const string EventMouseDown = "DisableOverlayView.MouseDown";

        public void OnPointerDown(PointerEventData eventData)
        {
            EventManager.Dispatch(this, EventMouseDown);
        }
    }
}
