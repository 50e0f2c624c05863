/*
 * Debug GUI with a Play button that instantiates the mercenary prefab and hands it to the cutscene
 * controller.
 */
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
	public class CutsceneTester : MonoBehaviour
	{
		[SerializeField] private CutsceneController controller;
		[SerializeField] private GameObject mercenaryPrefab;
		
		private void OnGUI()
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Play"))
			{
				this.controller.Play(Instantiate(this.mercenaryPrefab));
			}
		}
	}
}
