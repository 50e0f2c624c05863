/*
 * Header bar showing the user's XP, level, progress slider and both currency balances. Init fills
 * these from AppUser.Instance, subscribes to its property changes, and registers for the
 * "OutpostView.PanelSnapStart" event. Property changes update only the affected widgets. Panel
 * snaps hide the two currency buttons while the shop panel is the target, and otherwise show them
 * only when the shop is enabled in config. Both buttons navigate to the shop, and OnDestroy
 * removes the subscription and the event registration.
 */
using System.ComponentModel;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using Pellabex.Parzival.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class UserCurrencyPanelView : BaseUIView
    {
        [SerializeField]
        private TMP_Text xPText;
        
        [SerializeField]
        private TMP_Text levelText;

        [SerializeField]
        private GumSlider levelSlider;

        [SerializeField]
        private TMP_Text softCurrencyText;

        [SerializeField]
        private TMP_Text hardCurrencyText;

        [SerializeField]
        private Button softCurrencButton;

        [SerializeField]
        private Button hardCurrencButton;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            
            var appUser = AppUser.Instance;
            
            appUser.PropertyChanged += AppUserOnPropertyChanged;
            
            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            
            // Shows XP gained within the current level over the XP that level needs, for example
            // "40/100".
            xPText.text = string.Format("{0}/{1}", appUser.XpFromCurrentLevel, appUser.CurrentLevelXp);
            levelText.text = appUser.Level.ToString();
            levelSlider.SetFill(appUser.UpgradeNormalizedProgress);
            
            softCurrencyText.text = appUser.SoftCurrency.ToString();
            hardCurrencyText.text = appUser.HardCurrency.ToString();

            // With the shop disabled, the buttons stay hidden until a panel snap re-evaluates them
            // with the same config flag.
            if (!ConfigManager.Config.ShopEnabled)
            {
                softCurrencButton.gameObject.SetActive(false);
                hardCurrencButton.gameObject.SetActive(false);
            }
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            softCurrencButton.interactable = true;
            hardCurrencButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            softCurrencButton.interactable = false;
            hardCurrencButton.interactable = false;
        }

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // sender is expected to be the AppUser that raised the event.
            var appUser = sender as AppUser;
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SoftCurrency":
                    softCurrencyText.text = appUser.SoftCurrency.ToString();
                    break;
                case "HardCurrency":
                    hardCurrencyText.text = appUser.HardCurrency.ToString();
                    break;
                // Xp and Level share one branch because either change affects the text, the level
                // number and the slider.
                case "Xp":
                case "Level":
                    xPText.text = string.Format("{0}/{1}", appUser.XpFromCurrentLevel, appUser.CurrentLevelXp);
                    levelText.text = appUser.Level.ToString();
                    levelSlider.SetFill(appUser.UpgradeNormalizedProgress);
                    break;
                // Elo changes are deliberately matched and ignored.
                case "Elo":
                break;
            }
        }

        private void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // data1 is unboxed as int before the enum cast, so the event must pass a boxed int; a
            // boxed RootPanel or any other type throws at this point.
            var panel = (RootPanel)(int)data1;
            switch (panel) {
                case RootPanel.Shop:
                    softCurrencButton.gameObject.SetActive(false);
                    hardCurrencButton.gameObject.SetActive(false);
                    break;
                default:
                    softCurrencButton.gameObject.SetActive(ConfigManager.Config.ShopEnabled);
                    hardCurrencButton.gameObject.SetActive(ConfigManager.Config.ShopEnabled);
                    break;
            }
        }

        [UsedImplicitly]
        public void SoftCurrencyButtonClick()
        {
            if (!Active)
            {
                return;
            }
            // Navigation happens only when the shop is enabled, even if the button is visible.
            if(ConfigManager.Config.ShopEnabled)
                OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
        }

        [UsedImplicitly]
        public void HardCurrencyButtonClick()
        {
            if (!Active)
            {
                return;
            }
            if(ConfigManager.Config.ShopEnabled)
                OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null check covers teardown after the user singleton is gone; the event
            // registration is removed in every case.
            if(AppUser.Instance != null)
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            EventManager.Unregister("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
        }
    }
}
