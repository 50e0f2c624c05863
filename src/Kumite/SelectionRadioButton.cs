/*
 * Shows a radio button's selected state by swapping two background objects. Each click is passed
 * to its group through RadioButtonSelected while clicks are enabled. Select and Deselect only
 * change the visuals, so whoever listens to the event decides which button ends up selected.
 */
using Pellabex.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Kumite
{
    public class SelectionRadioButton : MonoBehaviour, IRadioButton, IPointerClickHandler
    {
        [SerializeField]
        private GameObject selectedBackground;
        [SerializeField]
        private GameObject deselectedBackground;

        private bool clickEnabled;

        public event RadioButtonSelectedEventHandler RadioButtonSelected;

        public void Select()
        {
            selectedBackground.gameObject.SetActive(true);
            deselectedBackground.gameObject.SetActive(false);
        }

        public void Deselect()
        {
            selectedBackground.gameObject.SetActive(false);
            deselectedBackground.gameObject.SetActive(true);
        }

        public void Disable()
        {
            clickEnabled = false;
        }

        public void Enable()
        {
            clickEnabled = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // clickEnabled starts false, so clicks do nothing until Enable has been called at
            // least once.
            if (!clickEnabled)
            {
                return;
            }

            // With no subscriber the click is dropped, and the button's visuals stay as they were.
            if (RadioButtonSelected != null)
            {
                RadioButtonSelected.Invoke(this);
            }
        }
    }
}
