/*
 * Turns this object every frame, in edit mode too, so it faces the way the target camera faces,
 * using the camera's forward and up axes; without a camera it only logs a warning.
 */
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
	[ExecuteInEditMode]
	public class CutsceneBillboard : MonoBehaviour
	{
		[SerializeField] private Camera targetCamera;

		private void OnEnable()
		{
			LookAtCamera();
		}

		private void Update()
		{
			LookAtCamera();
		}

		private void LookAtCamera()
		{
			if (this.targetCamera == null)
			{
				Debug.LogWarningFormat("CutsceneBillboard object: {0} has no camera set", this.name);
				return;
			}
			
			var rotation = this.targetCamera.transform.rotation;
			transform.LookAt(transform.position + rotation * new Vector3(0.0f, 0.0f, 1f),
				rotation * new Vector3(0.0f, 1f, 0.0f));
		}
	}
}
