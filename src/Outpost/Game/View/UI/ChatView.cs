using System.Collections.Generic;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	/// <summary>
	/// Observer chat: keeps the latest messages, one line each with the sender's name in the
	/// message colour, and shows them in its text.
	/// </summary>
	public class ChatView : BaseUIView
	{
		[SerializeField] private TMP_Text messagesText;
		[SerializeField] private int maxMessages = 8;

		private readonly List<string> lines = new List<string>();

		public void AddMessage(string name, string text, Color color)
		{
			lines.Add(string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>: {4}", Mathf.RoundToInt(color.r * 255f),
				Mathf.RoundToInt(color.g * 255f), Mathf.RoundToInt(color.b * 255f), name, text));

			// The oldest line goes once the view is full, e.g. the ninth message drops the first.
			while (lines.Count > maxMessages)
			{
				lines.RemoveAt(0);
			}

			messagesText.text = string.Join("\n", lines);
		}
	}
}
