/*
 * Adds an additive flash over an Image. On Awake it creates a child object that copies the Image's
 * sprite, type, colour, scale and size. The child gets a new material from a shader looked up by
 * name, with "_Alpha" set to 0. Highlight plays a GoTween chain that raises the public alphaTarget
 * to maxAlpha over flashUp seconds and then lowers it to 0 over flashDown seconds. The chain's
 * update handler copies alphaTarget into "_Alpha" each step.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

[RequireComponent(typeof(Image))]
public class GumFlash : MonoBehaviour
{
	//Options
	[SerializeField] private float flashUp = 0.2f;
	[SerializeField] private float flashDown = 0.7f;
	[SerializeField] private float maxAlpha = 0.4f;

	//Tweening
	public float alphaTarget{ get; set; }
	private GoTweenChain highlightChain;

	//GameObjects
	private Image highlightImage;
	private Material highlightMaterial;

	private Shader buttonShader;

	private Image templateImage;

	private void Awake()
	{
		Init();
	}

	private void Init()
	{
		buttonShader = Shader.Find("Pellabex/UI/Additive");

		templateImage = gameObject.GetComponent<Image>();

		CreateHighlightImage();
	}

	private void CreateHighlightImage()
	{
		GameObject newObject = new GameObject();

		highlightImage = newObject.AddComponent<Image>();

		RectTransform highlightTransform = newObject.GetComponent<RectTransform>();
		RectTransform templateTransform = templateImage.gameObject.GetComponent<RectTransform>();

		// Passing false keeps the child's local values, so it lines up inside the template's rect.
		highlightTransform.SetParent(templateTransform, false);
		highlightTransform.localScale = templateTransform.localScale;

		highlightTransform.sizeDelta = templateTransform.rect.size;

		highlightImage.sprite = templateImage.sprite;
		highlightImage.type = templateImage.type;
		highlightImage.color = templateImage.color;

		highlightMaterial = new Material(buttonShader);
		highlightMaterial.SetFloat("_Alpha", 0.0f);

		highlightImage.material = highlightMaterial;
	}

	public void Highlight(System.Action onFlashInComplete)
	{
		// Puts the overlay back to fully transparent before the new chain starts.
		ResetHighlight();

		highlightChain = new GoTweenChain();

		GoTweenConfig highlightUpConfig = new GoTweenConfig();
		highlightUpConfig.floatProp("alphaTarget", maxAlpha);
		highlightUpConfig.setEaseType(GoEaseType.QuadIn);
		// The caller's callback runs at the peak of the flash, before the fade-down begins.
		highlightUpConfig.onComplete (delegate(AbstractGoTween t) {
			if (onFlashInComplete != null) {
				onFlashInComplete ();
			}
		});

		GoTweenConfig highlightDownConfig = new GoTweenConfig();
		highlightDownConfig.floatProp("alphaTarget", 0.0f);
	    highlightDownConfig.setEaseType(GoEaseType.QuadOut);
	        
		highlightChain.append(Go.to(this, flashUp ,highlightUpConfig));
		highlightChain.append(Go.to(this, flashDown, highlightDownConfig));

		// The handlers sit on the chain, not on each tween, so "_Alpha" follows alphaTarget
		// through both phases.
		highlightChain.setOnUpdateHandler(OnHighlightUpdate);
		highlightChain.setOnCompleteHandler(OnHighlightComplete);

		highlightChain.play();
	}

	private void ResetHighlight()
	{
		highlightMaterial.SetFloat("_Alpha", 0.0f);
	}

	private void OnHighlightUpdate(AbstractGoTween tween)
	{
		highlightMaterial.SetFloat("_Alpha", alphaTarget);
	}

	private void OnHighlightComplete(AbstractGoTween tween)
	{
		// This runs once both tweens finish, and it destroys the whole chain.
		tween.destroy();
	}

	public void ChangeImageColor(Color color)
	{
		// Only the source Image changes. The overlay keeps the colour it copied when it was
		// created.
		templateImage.color = color;
	}
}
