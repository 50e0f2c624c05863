/*
 * Shows a loading message and blocks the UI. Init sets the text, falling back to the localised
 * "loading" string when content is null or empty, and shows a foreground disable overlay that
 * OnDestroy hides again.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
	public class LoadingPanelView : BaseUIView
	{
		[SerializeField]
		private TMP_Text text;

		public void Init(string id, BaseUIView parent, string content = null)
		{
			base.Init(id, parent);
			text.text = string.IsNullOrEmpty(content) ? LocalisationManager.GetLocale("loading") : content;
			UIManager.ShowDisableOverlay(UILayer.Foreground);
		}

		public void SetContent(string content)
		{
			text.text = string.IsNullOrEmpty(content) ? LocalisationManager.GetLocale("loading") : content;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UIManager.HideDisableOverlay();
		}
	}
}
