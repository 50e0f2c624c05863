/*
 * Display cell for a single shop entry. It holds title, value, image, cost, offer and roster
 * widgets, plus a progress bar with full, max and upgrade states. Four Init entry points accept
 * the kinds of record the shop can show: a class, a reward, a soft-currency product or a
 * hard-currency product.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class ShopItemView : BaseUIView
    {
        [SerializeField]
        private TMP_Text titleText;

        [SerializeField]
        private TMP_Text valueText;

        [SerializeField]
        private Image image;

        [SerializeField]
        private GameObject progressBarGameObject;

        [SerializeField]
        private GumSlider progressBarSlider;

        /// <summary>
        /// The three progressBa objects are alternative states shown alongside the progress bar.
        /// </summary>
        [SerializeField]
        private GameObject progressBaFullGameObject;

        [SerializeField]
        private GameObject progressBaMaxGameObject;

        [SerializeField]
        private GameObject progressBaUpgradeGameObject;

        [SerializeField]
        private TMP_Text progressBarText;

        [SerializeField]
        private GameObject offerGameObject;

        [SerializeField]
        private TMP_Text offerText;

        [SerializeField]
        private TMP_Text costText;

        [SerializeField]
        private GameObject rosterGameObject;

        [SerializeField]
        private TMP_Text rosterText;

        public void InitWithClass(CMClass cMClass)
        {}
        
        public void InitWithReward(CMReward cMReward)
        {}
        
        public void InitWithIAPSoftProductData(IAPSoftProductData iAPSoftProductData)
        {}

        public void InitWithIAPHardProductData(IAPHardProductData iAPHardProductData)
        {}
    }
}
