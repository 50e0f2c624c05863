/*
 * Squad screen listing the user's mercenaries in rows of three. Init subscribes to the user's
 * property changes and builds the list. Refresh tears down every item view and row, then rebuilds
 * them from the user's mercenary map sorted by class Index. It rebuilds again whenever the
 * "MercenaryClassMap" property changes. Selecting an item opens that mercenary's info popup.
 * mercenaryItemViews and mercenaryRows track what Refresh must remove before the next rebuild.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class SquadPanelView : RootPanelView
    {
        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private TMP_Text unlockedMercenaryText;        

        [SerializeField]
        private GameObject mercenaryItemPrefabGameObject;

        [SerializeField]
        private Transform mercenaryItemVerticalContainer;

        /// <summary>
        /// A template that is cloned for each row; its clones keep its name and are parented under
        /// the vertical container.
        /// </summary>
        [SerializeField]
        private GameObject mercenaryItemHorizontalContainer;

        private const int MercsPerRow = 3;

        private Transform currentRowTransform;

        private readonly List<MercenaryItemView> mercenaryItemViews = new List<MercenaryItemView>();

        private readonly List<Transform> mercenaryRows = new List<Transform>();

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;
            
            LocalisationManager.ApplyLocaleId(headerText, "squad_panel_header");
            Refresh();
        }

        private void Refresh()
        {
            // Shows owned mercenaries against the total number of configured classes.
            LocalisationManager.ApplyFormattedLocaleId(unlockedMercenaryText, "unlocked_mercenary_count", AppUser.Instance.MercenaryCount, ConfigManager.ConfigModel.Classes.Length);
            
            mercenaryItemVerticalContainer.gameObject.UnityObjectDestroyGameObjectChildren();
            foreach (var itemView in mercenaryItemViews)
            {
                // Child views are unregistered as well as having their objects destroyed, so the
                // base view holds no stale children.
                RemoveChildrenUIView(itemView);
            }
            foreach (var mercenaryRow in mercenaryRows)
            {
                Destroy(mercenaryRow);
            }
            mercenaryItemViews.Clear();
            mercenaryRows.Clear();
            int count = 0;

            var userState = AppUser.Instance;
            
            // A first row is always created, so an empty map still leaves one empty row.
            CreateNewRow();

            var list = userState.MercenaryClassMap.Values.ToList();
            list.Sort(delegate(UserMercenary userMercenary0, UserMercenary userMercenary1)
            {
                // Sorts ascending by class Index using subtraction as the comparer.
                return userMercenary0.CmClass.Index - userMercenary1.CmClass.Index;
            });

            foreach (var userMercenary in list)
            {
                // Starts a new row before the fourth, seventh item and so on; with seven
                // mercenaries, the rows hold 3, 3 and 1.
                if (count >= MercsPerRow)
                {
                    CreateNewRow();
                    count = 0;
                }
                count++;
                // Each item object is named "MercenaryItemView:" followed by its class id.
                var itemView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryItemView>(mercenaryItemPrefabGameObject, string.Format("{0}:{1}", "MercenaryItemView", userMercenary.ClassId), currentRowTransform);
                itemView.Init(itemView.gameObject.name, this, userMercenary);
                itemView.Selected += MercenaryItemViewOnSelected;
                AddChildrenUIView(itemView);
                mercenaryItemViews.Add(itemView);
            }
        }

        private void CreateNewRow()
        {
            currentRowTransform = mercenaryItemHorizontalContainer.gameObject.InstantiateGameObject(mercenaryItemHorizontalContainer.gameObject.name, mercenaryItemVerticalContainer).transform;
            mercenaryRows.Add(currentRowTransform);
        }

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "MercenaryClassMap":
                    Refresh();
                    break;
            }
        }

        private void MercenaryItemViewOnSelected(MercenaryItemView source)
        {
            UIManager.ShowMercenaryInfoPopup(source.UserMercenary);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Guards teardown when the user singleton is already gone.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }
    }
}
