/*
 * Shows the user's current arena as an icon, a numbered label and a localised name. Init
 * subscribes to AppUser property changes and draws once, later changes to ArenaIndex redraw it,
 * and OnDestroy removes the subscription.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class ArenaView : BaseUIView
    {
        [SerializeField]
        private Image iconImage;

        [SerializeField]
        private TMPro.TMP_Text arenaText;

        [SerializeField]
        private TMPro.TMP_Text nameText;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            Refresh();
        }

        /// <summary>
        /// Property changes other than ArenaIndex are ignored.
        /// </summary>
        private void AppUserOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "ArenaIndex":
                    Refresh();
                    break;
            }
        }

        private void Refresh()
        {
            var cmArena = ConfigManager.ConfigModel.GetArenaByIndex(AppUser.Instance.ArenaIndex);
            // Looks for a sprite named "<PrefabId>_sprite" first, then for the bare PrefabId. If
            // neither is found the image gets a null sprite but is still activated.
            var iconSprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", cmArena.PrefabId));
            if (iconSprite == null) iconSprite = AssetManager.GetObject<Sprite>(string.Format("{0}", cmArena.PrefabId));

            iconImage.sprite = iconSprite;
            iconImage.gameObject.SetActive(true);

            // The label shows a one-based number, so arena index 0 is shown as 1.
            LocalisationManager.ApplyFormattedLocaleId(arenaText, "arena_label", (cmArena.Index + 1).ToString());
            LocalisationManager.ApplyLocaleId(nameText, cmArena.NameLocaleId);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Guards against AppUser.Instance already being gone during teardown.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }
    }
}
