/*
 * Shows matchmaking progress as a "count/total" label, for example 3/10; it initialises itself in
 * LateAwake with no parent, which resets the label to 0/0, and Show and Hide also switch its
 * canvas on and off.
 */
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	public class MatchmakingStatusView : BaseUIView
	{
		[SerializeField] private TMP_Text labelText;
		[SerializeField] private TMP_Text countText;

		protected override void LateAwake()
		{
			base.LateAwake();
			Init(this.gameObject.name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			UpdateStatus(0, 0);
		}
		
		public void UpdateStatus(uint mercenaryCount, uint totalMercenaryCount)
		{
			countText.text = $"{mercenaryCount}/{totalMercenaryCount}";
		}
		
		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);
			EnableCanvas();
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);
			DisableCanvas();
		}
	}
}
