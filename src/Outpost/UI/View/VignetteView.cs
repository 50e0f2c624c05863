/*
 * Tints a vignette image and can remove it after a set time. Init applies the colour. A positive
 * duration starts an external coroutine that deactivates the game object after that many seconds.
 * With fade, a Go tween drives the Color property's alpha to zero over the same duration.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class VignetteView : BaseUIView
	{
		[SerializeField]
		private Image vignetteSurround;

		private Color color = Color.white;

		private Coroutine destroyCoroutine;

		public Color Color
		{
			get
			{
				return color;
			}

			set
			{
				// The Go tween sets this property by name, so each tween step passes through here
				// to update the image.
				if (value != color)
				{
					color = value;
					vignetteSurround.color = color;
				}
			}
		}

		public void Init (string id, BaseUIView parent, Color color, float duration, bool fade)
		{
			base.Init (id, parent);

			Color = color;

			// A zero or negative duration keeps the vignette with no timer and no fade.
			if (duration <= 0)
			{
				return;
			}

			// Calling Init again replaces any earlier timer, so an older one cannot hide the view
			// early.
			if (destroyCoroutine != null)
			{
				CoroutineManager.Instance?.StopExternalCoroutine (destroyCoroutine);
			}

			destroyCoroutine = CoroutineManager.Instance.StartExternalCoroutine (DelayedDestroy (duration));

			if (!fade)
			{
				return;
			}

			var fadeColor = Color;
			fadeColor.a = 0;
			var config = new GoTweenConfig ();
			config.colorProp ("Color", fadeColor, false);
			config.easeType = GoEaseType.CircIn;

			// Ends any earlier fade so that only one tween drives Color.
			Go.killAllTweensWithTarget (this);
			Go.to (this, duration, config);
		}

		private IEnumerator DelayedDestroy (float duration)
		{
			yield return new WaitForSeconds (duration);
			// Deactivates rather than destroys the game object.
			if (gameObject != null && !gameObject.Equals (null))
			{
				gameObject.SetActive (false);
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			if (destroyCoroutine != null)
			{
				CoroutineManager.Instance?.StopExternalCoroutine (destroyCoroutine);
			}
		}
	}
}
