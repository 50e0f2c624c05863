/*
 * Plays a repeating wipe across a bar: a glow image grows from zero to the container width while
 * fading out, then restarts for as long as ToggleWipe(true) holds. The Go tween animates the
 * public alphaTarget and widthTarget by name, and each update copies them onto the image;
 * ToggleWipe(false) stops it and hides the image.
 */
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyTotaliserBarView : MonoBehaviour
	{
		[SerializeField] private Image scrollImage;
		private GoTween wipeTween;
		private GoTweenConfig wipeTweenConf;

		[SerializeField] private float duration = 0.5f;
		[SerializeField] private GoEaseType easeType;
		private float containerWidth;
		private float containerHeight;
		private int glowOverflowWidth = 60;
		private int glowOverflowHeight = 52;

		private bool initialised;
		private bool wiping;

		public float alphaTarget { get; set; } = 1f;

		public float widthTarget { get; set; }

		/// <summary>
		/// Forces the parent and grandparent layouts to rebuild first so the mask rect has its
		/// final size; the glow then runs 60 by 52 pixels past it.
		/// </summary>
		private void Init()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.gameObject.GetComponent<RectTransform>());
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent.gameObject.GetComponent<RectTransform>());
			
			RectTransform maskRect = (RectTransform)scrollImage.transform.parent;
			containerWidth = maskRect.rect.width + glowOverflowWidth;
			containerHeight = maskRect.rect.height + glowOverflowHeight;
			initialised = true;
		}
		

		private void BeginWipe()
		{
			if (!initialised)
			{
				Init();
			}
			ResetValues();
			wipeTweenConf = new GoTweenConfig();
			wipeTweenConf.floatProp("alphaTarget", 0f);
			wipeTweenConf.floatProp("widthTarget", containerWidth);
			wipeTweenConf.easeType = easeType;
			wipeTweenConf.onUpdate(target => OnTweenUpdate(target));
			wipeTweenConf.onComplete(target => OnTweenComplete(target));
			wipeTween = Go.to(this, duration, wipeTweenConf);
			wiping = true;
		}
		
		private void ResetValues()
		{
			scrollImage.SetImageTransparency(0f);
			scrollImage.rectTransform.sizeDelta = new Vector2(0f, containerHeight);
			alphaTarget = 1f;
			widthTarget = 0f;
		}
		
		private void OnTweenUpdate(AbstractGoTween obj)
		{
			scrollImage.SetImageTransparency(alphaTarget);
			scrollImage.rectTransform.sizeDelta = new Vector2(widthTarget, containerHeight);
		}
		
		public void ToggleWipe(bool wipeEnabled)
		{
			if (wipeEnabled)
			{
				// Repeated enables while a wipe runs are ignored, so steady score updates do not
				// restart it.
				if (!wiping)
				{
					BeginWipe();
				}
			}
			else
			{
				StopWipe();
			}
		}

		/// <summary>
		/// Restarting from zero width and full alpha makes the wipe loop.
		/// </summary>
		private void OnTweenComplete(AbstractGoTween obj)
		{
			StopWipe();
			BeginWipe();
		}

		private void StopWipe()
		{
			wiping = false;
			ClearTweens();
			ResetValues();
		}

		private void ClearTweens()
		{
			if (wipeTween != null)
			{
				wipeTween.destroy();
			}

			wipeTween = null;
		}
		
		private void OnDestroy()
		{
			ClearTweens();
		}
	}
}
