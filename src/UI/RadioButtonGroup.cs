/*
 * Makes the child radio buttons act as one choice. UpdateButtons collects the IRadioButton
 * components on direct children in hierarchy order, subscribes to their click events and shows the
 * first as selected. A click or SetActiveButton then selects the source, deselects every other
 * button and raises RadioButtonGroupChanged with the source's index. The index methods use that
 * collected order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.UI
{
    public class RadioButtonGroup : MonoBehaviour
    {
        private List<IRadioButton> radioButtons;

        private IRadioButton selectedButton;

        public event RadioButtonGroupChangedEventHandler RadioButtonGroupChanged;

        private void Awake()
        {
            UpdateButtons();
        }

        private void OnRadioButtonSelected(IRadioButton source)
        {
            // Choosing the button that is already selected does nothing and raises no event.
            if (selectedButton == source)
            {
                return;
            }

            selectedButton = source;

            foreach (var radioButton in radioButtons)
            {
                if (radioButton == source)
                {
                    radioButton.Select();
                }
                else
                {
                    radioButton.Deselect();
                }
            }

            if (RadioButtonGroupChanged != null)
            {
                // The index comes from the list, so for SetActiveButton(i) it is i.
                RadioButtonGroupChanged.Invoke(radioButtons.IndexOf(source));
            }
        }

        public void SetActiveButton(int index)
        {
            // An index outside the list throws from the List indexer; the same holds for the other
            // index methods.
            OnRadioButtonSelected(radioButtons[index]);
        }

        public void DisableIndex(int index)
        {
            radioButtons[index].Disable();
        }

        public void EnableIndex(int index)
        {
            radioButtons[index].Enable();
        }

        public void HideIndex(int index)
        {
            radioButtons[index].Hide();
        }

        public void ShowIndex(int index)
        {
            radioButtons[index].Show();
        }

        public void DisableAll()
        {
            foreach (var button in radioButtons)
            {
                button.Disable();
            }
        }

        public void EnableAll()
        {
            foreach (var button in radioButtons)
            {
                button.Enable();
            }
        }
        
        public void UpdateButtons()
        {
            if (radioButtons != null)
            {
                foreach (IRadioButton b in radioButtons)
                {
                    // The old list is unsubscribed first so that calling this again does not
                    // handle each click twice.
                    b.RadioButtonSelected -= OnRadioButtonSelected;
                }
            }
            
            radioButtons = new List<IRadioButton>();
            // Only direct children are searched, not deeper descendants.
            foreach (Transform child in transform)
            {
                var radioButton = child.GetComponent<IRadioButton>();
                if (radioButton != null)
                {
                    radioButton.RadioButtonSelected += OnRadioButtonSelected;
                    radioButtons.Add(radioButton);
                }
            }

            if (radioButtons.Count > 0)
            {
                // The first button is shown as selected, but selectedButton stays unset and no
                // event is raised; a later click on it still runs the full selection and raises
                // the event.
                radioButtons[0].Select();
            }
        }
    }
}
