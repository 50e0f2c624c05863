/*
 * Re-raises the render callbacks of the Camera on the same GameObject as C# events, so other code
 * can hook into one camera's rendering without being a component on it.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics {
    public class CameraEventDispatcher : MonoBehaviour {
        public delegate void RenderedEventHandler(Camera source);
        public event RenderedEventHandler PreRendered, Rendered, PostRendered;
        public Camera Camera { get; private set; }

        private void Awake() {
            Camera = GetComponent<Camera>();
        }

        private void OnPreRender() {
            PreRendered?.Invoke(Camera);
        }

        private void OnRenderObject() {
            // OnRenderObject runs for every camera that renders, so only the pass of this
            // component's own camera raises Rendered.
            if(Camera.current == Camera) {
                Rendered?.Invoke(Camera);
            }
        }

        private void OnPostRender() {
            PostRendered?.Invoke(Camera);
        }

        private void OnDestroy() {
            if(PreRendered != null) {
                // GetInvocationList returns a copy, so handlers can be removed inside the loop;
                // clearing all three events drops the references to subscribers when the camera
                // goes away.
                foreach(var d in PreRendered.GetInvocationList()) {
                    PreRendered -= (RenderedEventHandler)d;
                }
            }
            if(Rendered != null) {
                foreach(var d in Rendered.GetInvocationList()) {
                    Rendered -= (RenderedEventHandler)d;
                }
            }
            if(PostRendered != null) {
                foreach(var d in PostRendered.GetInvocationList()) {
                    PostRendered -= (RenderedEventHandler)d;
                }
            }
        }
    }
}
