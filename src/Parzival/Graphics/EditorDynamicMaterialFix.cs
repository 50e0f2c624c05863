/*
 * The component destroys itself as soon as it wakes. Calls to the static ApplyFix overloads, their
 * arguments included, are removed from any code built without UNITY_EDITOR defined.
 */
using System.Diagnostics;
using UnityEngine;

namespace Pellabex.Parzival.Graphics {
	public class EditorDynamicMaterialFix : MonoBehaviour {
		private void Awake() {
			Destroy(this);
		}

		private void Start() {
		}

		[Conditional("UNITY_EDITOR")]
		public static void ApplyFix(Renderer renderer) {
		}

		[Conditional("UNITY_EDITOR")]
		public static void ApplyFix(Renderer[] renderers) {
		}

		[Conditional("UNITY_EDITOR")]
		public static void ApplyFix(Material material) {
		}
	}
}
