namespace Pellabex.UI
{
    /// <summary>
    /// A button of a RadioButtonGroup: it draws itself selected or not, can refuse clicks, and
    /// raises RadioButtonSelected when clicked.
    /// </summary>
    public interface IRadioButton
    {
        event RadioButtonSelectedEventHandler RadioButtonSelected;

        void Select();

        void Deselect();

        void Enable();

        void Disable();

        void Show();

        void Hide();
    }
}
