/*
 * Moves a cookie light along one of its own axes at scrollSpeed units per second, so the projected
 * cookie appears to scroll. The light is wrapped back once it has moved more than one cookieSize
 * from where it started. The direction and start point are fixed in Start. Nothing moves while the
 * light has no cookie.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    [RequireComponent(typeof(Light))]
    public class ScrollingLightCookie : MonoBehaviour
    {
        public enum ScrollDirection
        {
            Left,
            Right,
            Forward,
            Backward
        }

        [SerializeField]
        private ScrollDirection scrollDirection;
        [SerializeField]
        private float scrollSpeed;

        private Light targetLight;
        private Vector3 startPosition;
        private Vector3 scrollVector;
        private Vector3 transformDirection;

        private float sqrCookieSize;

        /// <summary>
        /// Maps the enum to local axes: Left is +X, Right is −X, Forward is +Y and Backward is −Y.
        /// Any other value gives a zero vector, and the light does not move.
        /// </summary>
        private Vector3 GetScrollVector
        {
            get
            {
                var scrollVector = Vector3.zero;
                switch (scrollDirection)
                {
                    case ScrollDirection.Left:
                        scrollVector = new Vector3(1f, 0f, 0f);
                        break;
                    case ScrollDirection.Right:
                        scrollVector = new Vector3(-1f, 0f, 0f);
                        break;
                    case ScrollDirection.Forward:
                        scrollVector = new Vector3(0f, 1f, 0f);
                        break;
                    case ScrollDirection.Backward:
                        scrollVector = new Vector3(0f, -1f, 0f);
                        break;
                }
                return scrollVector;
            }
        }

        private void Awake()
        {
            targetLight = GetComponent<Light>();
        }

        private void Start()
        {
            startPosition = targetLight.transform.position;
            // This converts the local axis to world space once, so rotating the light later does
            // not change the scroll direction.
            transformDirection = targetLight.transform.TransformDirection(GetScrollVector);
            scrollVector = transformDirection;

            // The limit is kept squared so it can be compared with sqrMagnitude without a square
            // root.
            sqrCookieSize = targetLight.cookieSize * targetLight.cookieSize;
        }
        
        private Vector3 project;

        private void Update()
        {
            if (targetLight.cookie == null)
            {
                return;
            }
            
            targetLight.transform.Translate(scrollVector * scrollSpeed * Time.deltaTime, Space.World);

            var offset = targetLight.transform.position - startPosition;
            var sqrOffset = offset.sqrMagnitude;
            // Past the limit, the light goes back to the start plus the overshoot. For example,
            // with cookieSize 10 and an offset of 10.3 it lands 0.3 along the scroll direction.
            if (sqrOffset > sqrCookieSize)
            {
                var error = offset.magnitude - targetLight.cookieSize;
                targetLight.transform.position = startPosition + scrollVector * error;
            }
        }
    }
}
