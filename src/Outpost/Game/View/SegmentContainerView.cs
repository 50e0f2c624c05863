/*
 * Shows a count as a row of segment images: all start hidden on Awake, and SetTotal lights the
 * first total segments, or the last ones when leftAligned is false (5 segments, total 2: segments
 * 4 and 3).
 */
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
	public class SegmentContainerView : BaseUIView
	{
		[SerializeField] private Image[] segments;

		protected override void Awake()
		{
			base.Awake();

			foreach (var segment in segments)
			{
				segment.enabled = false;
			}
		}

		public void SetTotal(uint total, bool leftAligned = true)
		{
			foreach (var segment in segments)
			{
				segment.enabled = false;
			}

			for (int i = 0; i < segments.Length; i++)
			{
				if (i >= total)
					continue;

				if (leftAligned)
				{
					segments[i].enabled = true;
				}
				else
				{
					segments[segments.Length - i - 1].enabled = true;
				}
			}
		}
	}
}
