/*
 * Runs a modal popup with a title, a body, a close button and as many option buttons as it has
 * option locales, up to optionButtons.Length, and reports how it ended. Init fills the texts,
 * shows the disable overlay behind the popup and listens for a press on that overlay, which closes
 * the popup just as the close button does. Either click path runs the stored callback, then the
 * matching event, then destroys the popup. OnDestroy then drops all event subscribers and the
 * overlay listener, and releases its share of the overlay count. DisableClose hides the close
 * button and stops overlay presses from closing it.
 */
using System;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI.Components
{
    public class PopupView
            : BaseUIView
    {
        [SerializeField]
        private TMP_Text titleText;

        [SerializeField]
        private TMP_Text bodyText;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button[] optionButtons;

        [SerializeField]
        private TMP_Text[] optionButtonText;

        /// <summary>
        /// Both callbacks come from Init and may be null, and each runs before the event of the
        /// same outcome.
        /// </summary>
        private Action closeCallback;

        private Action<uint> optionSelectedCallback;

        public void Init
        (
            string id,
            BaseUIView parent,
            Locale titleLocale,
            Locale bodyLocale,
            Locale[] optionLocales = null,
            Action closeCallback = null,
            Action<uint> optionSelectedCallback = null
        )
        {
            base.Init(id, parent);

            this.closeCallback = closeCallback;
            this.optionSelectedCallback = optionSelectedCallback;

            titleText.ApplyLocale(titleLocale);
            bodyText.ApplyLocale(bodyLocale);

            // Buttons pair with optionLocales by index. With two locales and four buttons, buttons
            // 0 and 1 show and 2 and 3 hide, and locales beyond the button count are ignored.
            // optionButtonText needs an entry for each shown button.
            for (int index = 0;
                    index < optionButtons.Length;
                    index++)
            {
                if ((optionLocales != null)
                        && (index < optionLocales.Length))
                {
                    optionButtonText[index]
                            .ApplyLocale(optionLocales[index]);
                    optionButtons[index]
                            .gameObject
                            .SetActive(true);
                }
                else
                {
                    optionButtons[index]
                            .gameObject
                            .SetActive(false);
                }
            }

            // The listener is registered before the overlay appears, so a press on it closes this
            // popup. The overlay goes to sibling index 0 of the Foreground canvas, and UIManager
            // counts this show so the hide in OnDestroy balances it.
            EventManager.Once("DisableOverlayView.MouseDown",
                    DisableOverlayOnMouseDown);
            UIManager.ShowDisableOverlay(UILayer.Foreground, 0);
        }

        private void DisableOverlayOnMouseDown
        (
            [NotNull] object source,
            object data0,
            object data1
        )
        {
            CloseButtonClick();
        }

        /// <summary>
        /// Besides the base behaviour, the close and option buttons follow the view's enabled
        /// state, so they don't respond while it is disabled.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            closeButton.interactable = true;
            foreach (Button optionButton in optionButtons)
            {
                optionButton.interactable = true;
            }
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            closeButton.interactable = false;
            foreach (Button optionButton in optionButtons)
            {
                optionButton.interactable = false;
            }
        }

        /// <summary>
        /// After this only an option button ends the popup, and the overlay stays shown until the
        /// popup is destroyed.
        /// </summary>
        public void DisableClose()
        {
            closeButton.gameObject.SetActive(false);
            EventManager.Unregister("DisableOverlayView.MouseDown",
                    DisableOverlayOnMouseDown);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The listener is unregistered here as well because it may never have fired.
            EventManager.Unregister("DisableOverlayView.MouseDown",
                    DisableOverlayOnMouseDown);

            // Each remaining subscriber of both events is removed one at a time, which leaves both
            // events empty.
            if (Closed != null)
            {
                foreach (Delegate key in Closed.GetInvocationList())
                {
                    Closed -= (ClosedEventHandler)key;
                }
            }

            if (OptionSelected != null)
            {
                foreach (Delegate key in OptionSelected.GetInvocationList())
                {
                    OptionSelected -= (OptionSelectedEventHandler)key;
                }
            }

            UIManager.HideDisableOverlay();
        }

        [UsedImplicitly]
        public void CloseButtonClick()
        {
            // Does nothing while Active is false. The callback runs before the Closed event, and
            // both run before SafeDestroy.
            if (!Active)
            {
                return;
            }

            closeCallback?.Invoke();
            Closed?.Invoke(this);
            this.SafeDestroy();
        }

        [UsedImplicitly]
        public void OptionButtonClick(int index)
        {
            if (!Active)
            {
                return;
            }

            // The button's int index is passed on as a uint, first to the callback and then to the
            // event, and the popup is destroyed afterwards.
            optionSelectedCallback?.Invoke((uint)index);
            OptionSelected?.Invoke(this, (uint)index);
            this.SafeDestroy();
        }

        public event ClosedEventHandler Closed;

        public delegate void ClosedEventHandler(PopupView source);

        public event OptionSelectedEventHandler OptionSelected;

        public delegate void OptionSelectedEventHandler
        (
            PopupView source,
            uint optionIndex
        );
    }
}
