/*
 * Builds one DefaultRewardView per default reward of the current user, placed into fixed container
 * slots. Init labels the containers and builds the views, and every "RewardMap" change on the user
 * rebuilds them from scratch: old views are removed and destroyed, the rewards are sorted by Id,
 * and at most four new views are created in that order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class DefaultRewardPanelView : BaseUIView
    {
        [SerializeField]
        private GameObject defaultRewardPrefabGameObject;
        [SerializeField]
        private Transform[] rewardViewContainers;
        [SerializeField]
        private TMP_Text[] rewardViewContainerTexts;

        private CrateOverviewView overviewView;

        /// <summary>
        /// Keyed by reward Id; Dictionary.Add throws if two rewards share an Id.
        /// </summary>
        private readonly Dictionary<uint, DefaultRewardView> rewardViewMap = new Dictionary<uint, DefaultRewardView>();

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            // Every container label gets the same locale id.
            foreach (var rewardViewContainerText in rewardViewContainerTexts)
            {
                LocalisationManager.ApplyLocaleId(rewardViewContainerText, "default_reward_container_label");
            }

            RefreshRewards();
        }

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "RewardMap":
                    RefreshRewards();
                    break;
            }
        }

        private void RefreshRewards()
        {
            // Existing views are detached and destroyed before the map is cleared and the set is
            // rebuilt.
            foreach (var defaultRewardView in rewardViewMap.Values)
            {
                RemoveChildrenUIView(defaultRewardView);
                Destroy(defaultRewardView.gameObject);
            }

            rewardViewMap.Clear();

            var rewards = AppUser.Instance.DefaultRewards.ToList();
            // Ids are unsigned, so the difference wraps before the int cast: Ids 3 and 5 give
            // 4294967294, which casts to -2, placing 3 first.
            rewards.Sort((reward0, reward1) => (int)(reward0.Id - reward1.Id));
            var index = 0;

            foreach (var reward in rewards)
            {
                var defaultRewardView =
                    UnityObjectUtils.InstantiateGameObjectWithComponent<DefaultRewardView>(
                        defaultRewardPrefabGameObject,
                        string.Format("DefaultRewardView{0}", index), rewardViewContainers[index++], false);

                defaultRewardView.Init(defaultRewardView.name, this, reward);

                rewardViewMap.Add(defaultRewardView.Reward.Id, defaultRewardView);
                AddChildrenUIView(defaultRewardView);

                // Stops after the fourth view, so rewards beyond four get no view and only four
                // containers are ever used.
                if (index == 4)
                {
                    break;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The user instance may be gone during teardown, so the unsubscribe is guarded.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }

    }
}
