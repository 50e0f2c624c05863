/*
 * Base for camera effects that GameCamera's position update runs while they are Active.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	public abstract class CameraModifier : MonoBehaviour
	{
		public bool Active { get; protected set; }

		public abstract void Enable(UnityEngine.Camera unityCamera);

		public abstract void UpdateAll();
	}
}
