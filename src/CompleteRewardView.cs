/*
 * A reward-completion UI element: Init records the reward, shows the given icon at its sprite's
 * native size and sets the label from the "open_reward" locale id. Enable, Disable, Show and Hide
 * each call the base view first, then mirror the state onto the button's interactability or the
 * GameObject's active flag.
 */
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompleteRewardView : BaseUIView
{
	#region Editor Variables

	[SerializeField] private Button button; 
	[SerializeField] private Image iconImage; 
	[SerializeField] private TextMeshProUGUI openText; 

	#endregion

	#region Constants

	private const string OpenRewardLocaleId = "open_reward";

	#endregion


	#region Public Methods

	public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
	{
		base.Init(id, parent);

        this.reward = reward;

        iconImage.sprite = iconSprite;
        iconImage.SetNativeSize();

		openText.ApplyLocaleId(OpenRewardLocaleId);
    }

	#endregion

	#region Local Variables

	private Reward reward;

	#endregion

	#region BaseUIView

	public override void Enable(bool recursively = true)
    {
		base.Enable(recursively);

		// While Busy, enabling leaves the button in whatever interactable state it had, so a busy
		// view does not become clickable.
		if (Busy)
        {
			return;
        }

		button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
		base.Disable(recursively);

		button.interactable = false;
    }

	public override void Show(bool animated = false, bool recursively = true)
    {
		base.Show(animated, recursively);

		gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
		base.Hide(animated, recursively);

		gameObject.SetActive(false);
    }

	#endregion
}
