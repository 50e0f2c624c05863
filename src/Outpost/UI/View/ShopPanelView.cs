/*
 * Root shop panel that, after base initialisation, localises the header and the labels of its five
 * categories: special, mercenary, reward, soft currency and hard currency. It then runs one setup
 * step per category in that fixed order. Each step currently only hides that category's countdown
 * timer, so no timer is visible when the panel opens. Each category has a label, a timer object
 * and a timer text, all assigned in the inspector.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class ShopPanelView : RootPanelView
    {
        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private TMP_Text specialCategoryText;

        [SerializeField]
        private TMP_Text mercenaryCategoryText;

        [SerializeField]
        private TMP_Text rewardCategoryText;

        [SerializeField]
        private TMP_Text softCurrencyCategoryText;

        [SerializeField]
        private TMP_Text hardCurrencyCategoryText;

        [SerializeField]
        private GameObject specialCategoryTimerGameObject;

        [SerializeField]
        private GameObject mercenaryCategoryTimerGameObject;

        [SerializeField]
        private GameObject rewardCategoryTimerGameObject;

        [SerializeField]
        private GameObject softCurrencyCategoryTimerGameObject;

        [SerializeField]
        private GameObject hardCurrencyCategoryTimerGameObject;

        [SerializeField]
        private TMP_Text specialCategoryTimerText;

        [SerializeField]
        private TMP_Text mercenaryCategoryTimerText;

        [SerializeField]
        private TMP_Text rewardCategoryTimerText;

        [SerializeField]
        private TMP_Text softCurrencyCategoryTimerText;

        [SerializeField]
        private TMP_Text hardCurrencyCategoryTimerText;

        /// <summary>
        /// Prefabs for a row container and for a single item cell within a row.
        /// </summary>
        [SerializeField]
        private GameObject rowContainerPrefabGameObject;

        [SerializeField]
        private GameObject itemPrefabGameObject;

        public override void Init(string id, BaseUIView parent)
        {
            // Runs first so the base view is set up before its texts and children are touched.
            base.Init(id, parent);
            
            LocalisationManager.ApplyLocaleId(headerText, "shop_panel_header");
            
            LocalisationManager.ApplyLocaleId(specialCategoryText, "shop_category_special");
            LocalisationManager.ApplyLocaleId(mercenaryCategoryText, "shop_category_mercenary");
            LocalisationManager.ApplyLocaleId(rewardCategoryText, "shop_category_reward");
            LocalisationManager.ApplyLocaleId(softCurrencyCategoryText, "shop_category_soft_currency");
            LocalisationManager.ApplyLocaleId(hardCurrencyCategoryText, "shop_category_hard_currency");

            InitSpecial();
            InitMercenaries();
            InitRewards();
            InitSoftCurrency();
            InitHardCurrency();
        }

        private void InitSpecial()
        {
            // The timer object is deactivated as a whole, so its text is hidden along with it.
            specialCategoryTimerGameObject.SetActive(false);
        }

        private void InitMercenaries()
        {
            mercenaryCategoryTimerGameObject.SetActive(false);
        }

        private void InitRewards()
        {
            rewardCategoryTimerGameObject.SetActive(false);
        }

        private void InitSoftCurrency()
        {
            softCurrencyCategoryTimerGameObject.SetActive(false);
        }
        
        private void InitHardCurrency()
        {
            hardCurrencyCategoryTimerGameObject.SetActive(false);
        }
    }
}
