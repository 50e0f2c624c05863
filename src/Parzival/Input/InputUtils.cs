/*
 * Turns a screen position into a point on the world's y = 0 plane by casting a camera ray at it.
 * Init must run first to cache Camera.main, which is used whenever no camera is passed.
 */
using UnityEngine;

namespace Pellabex.Parzival.Input
{
	public static class InputUtils
	{
		private static Camera mainCamera = null;

		public static void Init()
		{
			mainCamera = Camera.main;
		}

		public static bool GetXZPlaneInputWorldPosition(Vector3 screenPosition, out Vector3 worldPosition, Camera camera = null)
		{
			if(camera == null)
			{
				camera = mainCamera;
			}

			Ray inputRay = camera.ScreenPointToRay(screenPosition);
            float distance;

			// Plane.Raycast fails when the ray is parallel to the plane or points away from it;
			// the output is then zero and the result false.
			if(!XZPlane.Raycast(inputRay, out distance))
			{
				worldPosition = Vector3.zero;
				return false;
			}

			Vector3 inputAtPlane = inputRay.GetPoint(distance);
			// Forces an exact 0, removing float error left by GetPoint.
			inputAtPlane.y = 0;

            worldPosition = inputAtPlane;
			return true;
        }

		public static Plane XZPlane = new Plane(Vector3.up, Vector3.zero);
	}
}
