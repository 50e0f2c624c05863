/*
 * Settings popup that initialises itself on Awake with its own object name and no parent. Init
 * blocks the foreground behind a disable overlay, which OnDestroy hides again. It loads the audio
 * volumes and the joystick preference into the controls and localises every label. Slider, button
 * and toggle callbacks wired from the scene write the changes back to the audio manager,
 * PlayerPrefs and the localisation manager, or open the configured community links. Most handlers
 * return early when the view is not Active, and Disable and Enable flip interactable on every
 * control together.
 */
using System;
using Pellabex.Analytics;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class SettingPanelView : BaseUIView
    {
        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private TMP_Text titleText;

        [SerializeField]
        private TMP_Text volumeLabelText;

        [SerializeField]
        private Slider effectVolumeSlider;

        [SerializeField]
        private Slider musicVolumeSlider;

        [SerializeField]
        private TMP_Text languageLabelText;

        [SerializeField]
        private Image languageIconImage;

        [SerializeField]
        private TMP_Text languageIdText;

        [SerializeField]
        private TMP_Text switchLanguateButtonLabelText;

        [SerializeField]
        private Button switchLanguateButton;

        [SerializeField]
        private TMP_Text controlLabelText;

        [SerializeField]
        private TMP_Text useSecondaryJoystickLabelText;

        [SerializeField]
        private Toggle useSecondaryJoystickToggle;

        [SerializeField]
        private TMP_Text contactTitleText;

        [SerializeField]
        private TMP_Text contactBodyText;

        [SerializeField]
        private Button facebookButton;

        [SerializeField]
        private Button discordButton;

        [SerializeField]
        private TMP_Text forumButtonLabelText;

        [SerializeField]
        private Button forumButton;

        protected override void Awake()
        {
            base.Awake();
            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            
            // This overlay stays up for the panel's lifetime and is hidden only in OnDestroy.
            UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
            
            effectVolumeSlider.value = OutpostAudioMananger.SfxVolume;
            musicVolumeSlider.value = OutpostAudioMananger.MusicVolume;
            // The default of 1 turns the toggle on when the preference has never been saved.
            useSecondaryJoystickToggle.isOn = PlayerPrefs.GetInt("use_secondary_joystick", 1) == 1;
            
            LocalisationManager.ApplyLocaleId(titleText, "settings_panel_title");
            LocalisationManager.ApplyLocaleId(volumeLabelText, "settings_panel_volume");
            LocalisationManager.ApplyLocaleId(languageLabelText, "settings_panel_language");
            LocalisationManager.ApplyLocaleId(switchLanguateButtonLabelText, "settings_panel_switch_language");
            LocalisationManager.ApplyLocaleId(controlLabelText, "settings_panel_controls");
            LocalisationManager.ApplyLocaleId(useSecondaryJoystickLabelText, "settings_panel_use_secondary_joystick");
            LocalisationManager.ApplyLocaleId(contactTitleText, "settings_panel_contact_title");
            LocalisationManager.ApplyLocaleId(contactBodyText, "settings_panel_contact_body");
            LocalisationManager.ApplyLocaleId(forumButtonLabelText, "settings_panel_forum");
            
            // Done after localising so the flag and language id reflect the current language when
            // the panel opens.
            RefreshLanguage();
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            closeButton.interactable = false;
            effectVolumeSlider.interactable = false;
            musicVolumeSlider.interactable = false;
            switchLanguateButton.interactable = false;
            useSecondaryJoystickToggle.interactable = false;

            facebookButton.interactable = false;
            discordButton.interactable = false;
            forumButton.interactable = false;
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            closeButton.interactable = true;
            effectVolumeSlider.interactable = true;
            musicVolumeSlider.interactable = true;
            switchLanguateButton.interactable = true;
            useSecondaryJoystickToggle.interactable = true;

            facebookButton.interactable = true;

            discordButton.interactable = true;

            forumButton.interactable = true;
        }

        private void RefreshLanguage()
        {
            // The language id is lower-cased for the path, so "Es" loads the sprite at
            // Textures/Flags/flag_es from Resources.
            languageIconImage.sprite = Resources.Load<Sprite>(string.Format("Textures/Flags/flag_{0}", LocalisationManager.CurrentLanguageId.ToLower()));
            languageIdText.text = LocalisationManager.CurrentLanguageId;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UIManager.HideDisableOverlay();
        }

        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }
            this.SafeDestroy();
        }

        [UsedImplicitly]
        public void EffectVolumeSliderValueChanged(float value)
        {
            if (!Active)
            {
                return;
            }
            // Reads the slider itself rather than the callback argument and clamps to 0..1 before
            // storing.
            OutpostAudioMananger.SfxVolume = Mathf.Clamp01(effectVolumeSlider.value);
        }

        [UsedImplicitly]
        public void MusicVolumeSliderValueChanged(float value)
        {
            if (!Active)
            {
                return;
            }
            OutpostAudioMananger.MusicVolume = Mathf.Clamp01(musicVolumeSlider.value);
        }

        [UsedImplicitly]
        public void SwitchLanguageButtonClick()
        {
            if (!Active)
            {
                return;
            }
            // Only "En" switches to "Es"; every other id, including "Es", switches to "En".
            if (LocalisationManager.CurrentLanguageId == "En")
            {
                LocalisationManager.SetLanguage("Es");
            }
            else
            {
                LocalisationManager.SetLanguage("En");
            }

            RefreshLanguage();
            
            // The application quits right after the language changes, following the flag refresh.
            Application.Quit();
        }

        private void OnRestartPopupOptionSelected(uint optionIndex)
        {
            Application.Quit();
        }
        
        [UsedImplicitly]
        public void UseSecondaryJoystickToggleValueChanged()
        {
            // Stored as 1 or 0 to match the GetInt read in Init, and saved immediately so the
            // choice survives a quit.
            PlayerPrefs.SetInt("use_secondary_joystick", useSecondaryJoystickToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
        }
        
        [UsedImplicitly]
        public void FacebookButtonClick()
        {
            if (!Active)
            {
                return;
            }
            // Each community button opens the address held in ConfigManager.Config through the
            // platform's default URL handler.
            Application.OpenURL(ConfigManager.Config.FacebookUri);
        }
        
        [UsedImplicitly]
        public void DiscordButtonClick()
        {
            if (!Active)
            {
                return;
            }
            Application.OpenURL(ConfigManager.Config.DiscordUri);
        }

        [UsedImplicitly]
        public void ForumButtonClick()
        {
            if (!Active)
            {
                return;
            }
            Application.OpenURL(ConfigManager.Config.ForumUri);
        }
    }
}
