/*
 * Floating text that rises each frame at speedFactor units per second. After frameFadeDelay frames
 * it lowers its alpha by fadeFactor per second and destroys its game object once alpha reaches
 * zero.
 */
using TMPro;
using UnityEngine;

public class VanishingTextView : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI textContent;

	[SerializeField]
	public float fadeFactor;

	[SerializeField]
	public float speedFactor;

	private RectTransform rectTransform;

	private float alpha = 1;

	[SerializeField]
	public int frameFadeDelay;

	private int currentFrame;

	public void Init (string content)
	{
		textContent.text = content;
	}

	private void Start ()
	{
		// Cached here once.
		rectTransform = GetComponent<RectTransform> ();
	}

	private void Update ()
	{
		// FadeOut
		var pos = rectTransform.anchoredPosition;
		rectTransform.anchoredPosition = new Vector2 (pos.x, pos.y + speedFactor * Time.deltaTime);
		// The delay counts frames, not seconds, so its length in time depends on the frame rate.
		if (currentFrame >= frameFadeDelay)
		{
			// For example, a fadeFactor of 2 takes alpha from 1 to 0 in about half a second once
			// the delay has passed.
			alpha -= fadeFactor * Time.deltaTime;
			textContent.color = new Color (textContent.color.r, textContent.color.g, textContent.color.b, alpha);
			if (alpha <= 0)
			{
				Destroy (gameObject);
			}
		}
		else
		{
			currentFrame++;
		}
	}
}
