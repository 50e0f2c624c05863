/*
 * Signature of handlers that receive a radio button group's selected index as an int.
 */
namespace Pellabex.UI
{
    public delegate void RadioButtonGroupChangedEventHandler(int selectedIndex);
}
