/*
 * A single row in a stat list: Init sets the icon, a localised category label and the value as
 * literal text, then shows or clears the increment before calling Reveal.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatListItemView : BaseUIView
{
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TMP_Text categoryText;

    [SerializeField]
    private TMP_Text valueText;

    [SerializeField]
    private TMP_Text incrementText;

    public void Init(string id, BaseUIView parent, Sprite sprite, string categoryLocaleId, float value, float increment)
    {
        base.Init(id, parent);

        iconImage.sprite = sprite;

        LocalisationManager.ApplyLocaleId(categoryText, categoryLocaleId);
        // Uses the default float ToString, so the format follows the current culture.
        LocalisationManager.ApplyLiteral(valueText, value.ToString());
        // An increment of exactly zero clears the text; any other value, positive or negative,
        // goes to ShowIncrement.
        if (increment != 0.0f)
        {
            ShowIncrement(increment);
        }
        else
        {
            incrementText.text = string.Empty;
        }
        Reveal();
    }
    
    private void Reveal()
    {}

    private void ShowIncrement(float increment)
    {
    }

    private void ShowWhitePulse()
    {
    }
}
