/*
 * Compass variant that also carries a radius: Init passes the position to the base Init and keeps
 * the radius in minDistance, and Change later updates both.
 */
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class ShrinkCompassView : CompassView
	{
		public void Init(string gameObjectName, BaseUIView parent, int duration, Vector2 vector2, float radius)
		{
			Init(gameObjectName, parent, duration, vector2);
			minDistance = radius;
		}

		public void Change(Vector2 position, float radius)
		{
			targetPosition = position;
			minDistance = radius;
		}
	}
}
