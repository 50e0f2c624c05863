/*
 * Moves three layers of cloud transforms sideways every frame by the layer's speed times a shared
 * modifier and the frame time. A cloud jumps back to the layer's start once it goes beyond the
 * layer's min value in its direction of travel. Every cloud is also turned to face the way the
 * target camera faces.
 */
using System;
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
	public class CloudLayerAnimator : MonoBehaviour
	{
		[SerializeField] private CloudLayer layer0;
		[SerializeField] private CloudLayer layer1;
		[SerializeField] private CloudLayer layer2;
		[SerializeField] private Camera targetCamera;
		[SerializeField, Range(0, 1)] private float globalSpeedModifier = 1f;

		private void Update()
		{
			UpdateLayer(this.layer0);
			UpdateLayer(this.layer1);
			UpdateLayer(this.layer2);
		}

		private void UpdateLayer(CloudLayer layer)
		{
			for (var i = 0; i < layer.clouds.Length; i++)
			{
				var cloud = layer.clouds[i];
				var position = cloud.localPosition;
				
				// Movement is per second: a speed of 2 with a modifier of 0.5 moves a cloud one
				// local unit per second at any frame rate.
				position.x += layer.speed * this.globalSpeedModifier * Time.deltaTime;

				if (layer.speed < 0 && position.x  < layer.min)
					position.x = layer.start;

				if (layer.speed > 0 && position.x > layer.min)
					position.x = layer.start;

				cloud.localPosition = position;
				
				LookAtCamera(cloud);
			}
		}

		private void LookAtCamera(Transform source)
		{
			var rotation = this.targetCamera.transform.rotation;
			source.LookAt(source.position + rotation * new Vector3(0.0f, 0.0f, 1f), rotation * new Vector3(0.0f, 1f, 0.0f));
		}
	}

	[Serializable]
	public class CloudLayer
	{
		public Transform[] clouds;
		public float speed;
		public float distance;
		public float min;
		public float start;
	}
}
