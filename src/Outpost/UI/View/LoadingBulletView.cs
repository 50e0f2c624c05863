/*
 * Fades one spinner bullet in and out: ShowBullet tweens alphaTarget to 1 and scaleTarget from
 * initialScale to 1 with CircOut, and each update writes both to the image and the transform.
 * HideBullet stops the tween, restores unit scale and makes the image fully transparent.
 */
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Utils;

namespace Pellabex.Outpost.UI.View
{
	public class LoadingBulletView : BaseUIView
	{
		[SerializeField] private Image bulletImage;
		[SerializeField] private float duration;
		[SerializeField] private float initialScale;
		
		private GoTween alphaTween;
		/// <summary>
		/// Public so floatProp can tween them by name.
		/// </summary>
		public float alphaTarget { get; set; }
		public float scaleTarget { get; set; }

		private bool bulletActive;

		private void Start ()
		{
			ColorUtils.SetImageTransparency(bulletImage, 0f);
		}

		public void ShowBullet ()
		{
			bulletActive = true;

			scaleTarget = initialScale;
			GoTweenConfig config = new GoTweenConfig();
			config.floatProp("alphaTarget", 1);
			config.floatProp("scaleTarget", 1);
			config.easeType = GoEaseType.CircOut;
			config.onUpdate(OnTweenUpdate);
			alphaTween = Go.to(this, duration, config);
		}

		public bool GetActive()
		{
			return bulletActive;
		}
		
		public void HideBullet ()
		{
			ClearTween();

			alphaTarget = 0;
			bulletActive = false;
			
			ColorUtils.SetImageTransparency(bulletImage, 0f);
		}

		private void OnTweenUpdate (AbstractGoTween obj)
		{
			ColorUtils.SetImageTransparency(bulletImage, alphaTarget);
			transform.localScale = new Vector3(scaleTarget,scaleTarget,scaleTarget);
		}

		private void ClearTween()
		{
			// The scale is reset even when no tween is running, so a bullet cut off mid-fade
			// returns to unit scale.
			transform.localScale = Vector3.one;
			if(alphaTween == null) return;
			alphaTween.destroy();
			alphaTween = null;
		}
		
		protected override void OnDestroy ()
		{
			ClearTween();
			base.OnDestroy ();
		}
	}
}
