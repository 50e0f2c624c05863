/*
 * Shows the user's name and medal count from the AppUser singleton, reading both once in Init and
 * then keeping only the medal text current through AppUser's PropertyChanged event. The guild name
 * is always set from the "no_guild" locale id. The subscription made in Init is removed in
 * OnDestroy.
 */
using System.ComponentModel;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
	public class UserInfoPanelView : BaseUIView
	{
		[SerializeField]
		private TMP_Text userNameText;

		[SerializeField]
		private GameObject guildIconGameObject;

		[SerializeField]
		private TMP_Text guildNameText;

		[SerializeField]
		private TMP_Text medalText;

		public override void Init (string id, BaseUIView parent)
		{
			base.Init (id, parent);

			var appUser = AppUser.Instance;
			// The singleton keeps a reference to this handler, so OnDestroy must remove it again.
			appUser.PropertyChanged += AppUserOnPropertyChanged;

			userNameText.text = appUser.Name;

			medalText.text = appUser.Medals.ToString ();

			LocalisationManager.ApplyLocaleId (guildNameText, "no_guild");
		}

		private void AppUserOnPropertyChanged (object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			var appUser = sender as AppUser;

			switch (propertyChangedEventArgs.PropertyName)
			{
			// Only medal changes are handled, so a name change after Init leaves the shown name
			// unchanged.
			case "Medals":
				medalText.text = appUser.Medals.ToString ();
				break;
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			// The singleton is checked first because it may already be gone during teardown.
			if (AppUser.Instance != null)
			{
				AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
			}
		}
	}
}
