/*
 * Reports clicks on a UI element through the PointerDown event, passing the click data and where
 * the press happened in the element's own local space.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Outpost.Game.View.UI
{
    public class UIPointerClickHandler
            : MonoBehaviour,
              IPointerClickHandler
    {
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        public void OnPointerClick(PointerEventData pointerEventData)
        {
            // The press position, not the release position, goes through the inverse transform,
            // and the Vector3 result loses its z when passed as the Vector2 argument.
            var localPoint = rectTransform.InverseTransformPoint(
                    pointerEventData.pressPosition);

            PointerDown?.Invoke(pointerEventData, localPoint);
        }

        public event PointerClickEventHandler PointerDown;

        public delegate void PointerClickEventHandler
        (
            PointerEventData pointerEventData,
            Vector2 localAnchoredPosition
        );
    }
}
