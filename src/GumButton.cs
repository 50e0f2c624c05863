/*
 * Fits a UI Button to whole pixels when it starts. Init first runs the GumPressable setup, turns
 * off Unity's colour transition and hands the Button to SetGumButton. Unless overridePixelPerfect
 * is set, it then grows the rect to at least the sprite's texture size, rounds an odd width or
 * height up to even, and floors the local position. Disabling or destroying the object calls
 * ClearTween and ResetScale from the base class.
 */
using UnityEngine.UI;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class GumButton : GumPressable
{
	//Options
	[SerializeField] private bool overridePixelPerfect = false;

	private enum ButtonOffset { left = 5, top = -1, right = -5, bottom = 5 };

	//Components
	private Button button;
	private RectTransform buttonTransform;
	private Image buttonImage;
	private RectTransform textTransform;

	//Tweening
	private GoTweenChain sizeTweenChain;

	//INITIALIZATION

	private void Start()
	{
		Init();
	}

	protected override void Init()
	{
		base.Init();

		button = gameObject.GetComponent<Button>();
		buttonTransform = gameObject.GetComponent<RectTransform>();
		// This can be null, and MakePixelPerfect checks for that. A non-null image must also have
		// a sprite, because CheckAndSetMinimumDimensions reads its textureRect.
		buttonImage = button.image;

		// discard unity button color transition
		button.transition = Selectable.Transition.None;
		
		SetGumButton(button);

		// The field defaults to false, so snapping runs unless the Inspector opts out.
		if (!overridePixelPerfect)
			MakePixelPerfect();
	}

	//PIXEL PERFECT

	public void MakePixelPerfect()
	{
		if (buttonImage != null)
		{
			ConfigureButtonDimensions();
		}
	}

	private void ConfigureTextDimensions()
	{
		CheckAndSetTextBorderLocations();
		CheckAndSetTextOverflowWrapping();
	}

	private void ConfigureButtonDimensions()
	{
		// The order matters: the minimum size may be odd, so the even rounding has to come after
		// it. For example, a 31 px sprite gives a height of 31, which then becomes 32.
		CheckAndSetMinimumDimensions();
		CheckAndSetEvenPixelDimensions();
		CheckAndSetPixelTransform();
	}

	private void CheckAndSetMinimumDimensions()
	{
		var spriteRect = buttonImage.sprite.textureRect;

		// vertical
		if (buttonTransform.rect.height < spriteRect.height) {
			// The horizontal check below reads rect.height again, so it keeps any height set here.
			buttonTransform.sizeDelta = new Vector2 (buttonTransform.rect.width, spriteRect.height);
		}

		// horizontal
		if (buttonTransform.rect.width < spriteRect.width) {
			buttonTransform.sizeDelta = new Vector2 (spriteRect.width, buttonTransform.rect.height);
		}
	}

	private void CheckAndSetEvenPixelDimensions()
	{
		// vertical
		if (buttonTransform.rect.height % 2 != 0)
		{
			// Fractional sizes are rounded as well. A height of 31 gives ceil(15.5)=16, so 32. A
			// height of 30.5 gives 30.5 % 2 = 0.5, then ceil(15.25)=16, so 32.
			int oddEvenHeight = Mathf.CeilToInt (buttonTransform.rect.height / 2f) * 2;
			buttonTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, oddEvenHeight);
		}

		// horizontal
		if (buttonTransform.rect.width % 2 != 0)
		{
			int oddEvenWidth = Mathf.CeilToInt (buttonTransform.rect.width / 2f) * 2;
			buttonTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, oddEvenWidth);
		}

	}

	private void CheckAndSetPixelTransform()
	{
		int pixelLocX = Mathf.FloorToInt (buttonTransform.localPosition.x);
		int pixelLocY = Mathf.FloorToInt (buttonTransform.localPosition.y);

		// Flooring moves negative values away from zero: 10.7 becomes 10 and -3.2 becomes -4. The
		// Vector2 also sets the z position to 0.
		buttonTransform.localPosition = new Vector2 (pixelLocX, pixelLocY);

	}

	private void CheckAndSetTextBorderLocations()
	{

	}

	private void CheckAndSetTextOverflowWrapping()
	{

	}

	//CLEARING/CLEANING

	void OnDisable()
	{
		ClearTween();
		ResetScale();
	}

	void OnDestroy()
	{
		ClearTween();
		ResetScale();
	}
}
