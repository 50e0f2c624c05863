/*
 * Shows the two sides' supply scores with sliders, numbers, flags and animated bars. SetLeftScore
 * and SetRightScore store one score, map its fill onto the slider and rebuild flags and bars from
 * both stored scores, so either call refreshes the whole comparison. It initialises itself in
 * LateAwake with both sides at zero, where no flag or bar wipe shows.
 */
using Pellabex.Parzival.UI.View;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyScoreView : BaseUIView
	{
		[SerializeField] private GumSlider totalSliderLeft;
		[SerializeField] private GumSlider totalSliderRight;
		[SerializeField] private TextMeshProUGUI scoreLeftText;
		[SerializeField] private TextMeshProUGUI scoreRightText;
		[SerializeField] private SupplyTotaliserFlagView flagLeft;
		[SerializeField] private SupplyTotaliserFlagView flagRight;
		[SerializeField] private SupplyTotaliserBarView barLeft;
		[SerializeField] private SupplyTotaliserBarView barRight;

		private uint leftScore;
		private uint rightScore;
		/// <summary>
		/// Record which reveal each flag last played, so a reveal runs once per change between
		/// leading and winning rather than on every score update.
		/// </summary>
		private bool leftLeading;
		private bool leftWinning;
		private bool rightLeading;
		private bool rightWinning;
		private float MinFillValue = 0.2f;
		/// <summary>
		/// A side at or above this score counts as winning; below it, a side ahead is only leading.
		/// </summary>
		private int winTotal = 8;

		protected override void LateAwake()
		{
			base.LateAwake();
			Init(this.gameObject.name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			flagLeft.Init();
			flagRight.Init();

			SetLeftScore(0, 0f);
			SetRightScore(0, 0);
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
		
		public void SetLeftScore(uint score, float fill)
		{
			leftScore = score;
			fill = Mathf.Clamp01(fill);
			// Maps fill 0..1 onto 0.2..1 so the slider never looks empty: fill 0.5 gives 0.2 + 0.5
			// * 0.8 = 0.6.
			totalSliderLeft.SetFill(MinFillValue + fill * (1 - MinFillValue));
			scoreLeftText.text = score.ToString();
			
			RefreshFlags();
			RefreshBars();
		}

		public void SetRightScore(uint score, float fill)
		{
			rightScore = score;
			fill = Mathf.Clamp01(fill);
			totalSliderRight.SetFill(MinFillValue + fill * (1 - MinFillValue));
			scoreRightText.text = score.ToString();
			
			RefreshFlags();
			RefreshBars();
		}

		private void RefreshFlags()
		{
			SetLeftFlagGroup();
			SetRightFlagGroup();
		}

		private void SetLeftFlagGroup()
		{
			// Left's flag shows only while strictly ahead: left 3 vs right 1 reveals one flag,
			// reaching 8 while ahead reveals all, and a tie or deficit hides it and clears both
			// markers so the next lead reveals again.
			if (rightScore < leftScore)
			{
				flagLeft.gameObject.SetActive(true);

				if (leftScore < winTotal && !leftLeading)
				{
					flagLeft.RevealFlag(true);
					leftLeading = true;
					leftWinning = false;
				}
				else if (leftScore >= winTotal && !leftWinning)
				{
					flagLeft.RevealFlags();
					leftWinning = true;
					leftLeading = false;
				}
				
			}
			else
			{
				flagLeft.gameObject.SetActive(false);
				leftWinning = false;
				leftLeading = false;
			}
		}
		
		private void SetRightFlagGroup()
		{
			if (rightScore > leftScore)
			{
				flagRight.gameObject.SetActive(true);
			
				if (rightScore < winTotal && !rightLeading)
				{
					flagRight.RevealFlag(false);
					rightLeading = true;
					rightWinning = false;
				}
				else if (rightScore >= winTotal && !rightWinning)
				{
					flagRight.RevealFlags();
					rightWinning = true;
					rightLeading = false;
				}
				
			}
			else
			{
				flagRight.gameObject.SetActive(false);
				rightWinning = false;
				rightLeading = false;
			}
		}

		private void RefreshBars()
		{
			// Only the side strictly ahead runs its wipe; a tie stops both.
			barLeft.ToggleWipe(leftScore > rightScore);
			barRight.ToggleWipe(leftScore < rightScore);
		}
		
		public void StopFlagAnimations()
		{
			flagLeft.ResetFlags();
			flagRight.ResetFlags();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopFlagAnimations();
		}
	}
}
