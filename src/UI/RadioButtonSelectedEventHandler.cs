/*
 * Signature of IRadioButton.RadioButtonSelected, which passes the raising button as source.
 */
namespace Pellabex.UI
{
    public delegate void RadioButtonSelectedEventHandler(IRadioButton source);
}
