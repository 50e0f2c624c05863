/*
 * Shows every mercenary the user owns as a grid of MercenaryItemView tiles, sorted by their class
 * Index, then closes when the player picks one or taps outside. Init builds rows of up to three
 * tiles, wires each tile's Selected event to the accept path, and shows a disable overlay. A tap
 * on that overlay, caught once through EventManager, closes the panel. Both ways out dispatch a
 * global event, raise a C# event and destroy the panel, and OnDestroy hides the overlay.
 */
using System;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
	public class MercenarySelectionPanelView : BaseUIView
	{
		#region Events

		/// <summary>
		/// These names are dispatched through EventManager, alongside the matching C# events below.
		/// </summary>
		public const string EventClosed   = "MercenarySelectionPanelView.Closed";
		public const string EventAccepted = "MercenarySelectionPanelView.Accepted";
		
		public delegate void ClosedEventHandler(MercenarySelectionPanelView source);

		public event ClosedEventHandler Closed;

		public delegate void AcceptedEventHandler(MercenarySelectionPanelView source);

		public event AcceptedEventHandler Accepted;

		#endregion

		#region Serialised Fields

		[SerializeField] private TMP_Text  titleText;
		[SerializeField] private Transform mercenaryItemVerticalContainerTransform;
		[SerializeField] private GameObject mercenaryItemPrefabGameObject;
		[SerializeField] private GameObject mercenaryItemHorizontalContainer;

		#endregion

		#region Private Properties

		/// <summary>
		/// Tiles per row. Init starts a new row once a row holds this many.
		/// </summary>
		private const int MercsPerRow = 3;
		/// <summary>
		/// The row that new tiles are placed under. CreateNewRow replaces it.
		/// </summary>
		private Transform currentRowTransform;
		
		#endregion

		#region Initialisation Functions

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);

			int count = 0;

			var model = AppUser.Instance;

			titleText.ApplyLocaleId("mercenary_selection_title");

			var userMercenaries = model.MercenaryClassMap.Values.ToList();
			// The comparer subtracts Index values, giving ascending order. For example, Index 2
			// against Index 5 returns -3, so Index 2 comes first.
			userMercenaries.Sort(delegate (UserMercenary userMercenary0, UserMercenary userMercenary1) { return userMercenary0.CmClass.Index - userMercenary1.CmClass.Index; });

			// A first row is created before the loop, so an empty list still leaves one empty row.
			CreateNewRow();

			foreach (UserMercenary userMercenary in userMercenaries)
			{
				// With seven mercenaries, count reaches 3 twice, which gives rows of 3, 3 and 1.
				if (count >= MercsPerRow)
				{
					CreateNewRow();
					count = 0;
				}

				count++;

				// The tile's GameObject is named "MercenaryItemView:<ClassId>", and that name is
				// also passed to Init as its id.
				var mercenaryItemView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryItemView>(mercenaryItemPrefabGameObject, string.Format("{0}:{1}", typeof (MercenaryItemView).Name, userMercenary.ClassId), currentRowTransform, false);

				mercenaryItemView.Init(mercenaryItemView.gameObject.name, this, userMercenary);

				mercenaryItemView.Selected += MercenaryItemViewOnSelected;

				AddChildrenUIView(mercenaryItemView);	
			}

			// Once subscribes for a single call, so a tap on the overlay closes the panel one time
			// only.
			EventManager.Once("DisableOverlayView.MouseDown", DisableOverlayOnMouseDown);

			UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
		}

		private void MercenaryItemViewOnSelected(MercenaryItemView source)
		{
			// Picking a tile is handled exactly like the accept button, so the panel closes
			// straight away.
			AcceptButtonClick();
		}

		private void CreateNewRow()
		{
			currentRowTransform = UnityObjectUtils.InstantiateGameObject(mercenaryItemHorizontalContainer, mercenaryItemHorizontalContainer.gameObject.name, mercenaryItemVerticalContainerTransform, false).transform;
		}
		
		#endregion

		#region Event Callback Functions

		private void DisableOverlayOnMouseDown(object source, object data0, object data1)
		{
			CloseButtonClick();
		}

		#endregion
		
		#region MonoBehaviour

		protected override void OnDestroy()
		{
			base.OnDestroy();

			UIManager.HideDisableOverlay();
		}

		#endregion

		#region Button Click Functions

		[UsedImplicitly]
		public void CloseButtonClick()
		{
			if (!Active)
			{
				return;
			}
				
			EventManager.Dispatch(this, EventClosed);

			if (Closed != null)
			{
				Closed(this);
			}

			// Destroying the panel runs OnDestroy, which hides the overlay shown in Init.
			Destroy(gameObject);
		}

		[UsedImplicitly]
		public void AcceptButtonClick()
		{
			if (!Active)
			{
				return;
			}

			// The global event is dispatched before the C# event and before the panel is
			// destroyed.
			EventManager.Dispatch(this, EventAccepted);

			if (Accepted != null)
			{
				Accepted(this);
			}

			Destroy(gameObject);
		}


		#endregion
	}
}
