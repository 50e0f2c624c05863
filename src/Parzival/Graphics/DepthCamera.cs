/*
 * Makes the attached Camera render a depth texture, in edit mode as well; assigning the mode
 * replaces any other depth texture flags set before.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics {
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class DepthCamera : MonoBehaviour {
        private void Awake() {
            var camera = GetComponent<Camera>();
            camera.depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
