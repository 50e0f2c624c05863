/*
 * Helpers for UI hit testing and for turning a texture into an Image's sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI
{
    public static class UIUtils
    {
        public static bool IsPointerOverUIObject(Vector2 screenPosition)
        {
            var eventDataCurrentPosition
                    = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = screenPosition;
            var results = new List<RaycastResult>();
            // The cast goes through every raycaster registered with the current EventSystem, which
            // must exist, and any hit at all counts, whatever object it is.
            EventSystem.current.RaycastAll(eventDataCurrentPosition,
                    results);
            return results.Count > 0;
        }

        public static void SetSpriteImage(
                Image image,
                Texture2D texture,
                bool preserveAspect = true
        )
        {
            // Each call makes a new sprite that covers the whole texture, with its pivot at the
            // bottom-left corner.
            image.sprite = Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            image.preserveAspect = preserveAspect;
        }
    }
}
