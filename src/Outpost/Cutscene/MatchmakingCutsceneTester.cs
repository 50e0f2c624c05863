/*
 * Debug harness with Loop and Transition buttons. Loop sends the matchmaking controller a fresh
 * copy of the mercenary prefab, and Transition asks it to switch. When the transition completes,
 * the harness hides the controller's object and shows the fakeMap director's object instead.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Pellabex.Outpost.Cutscene
{
	public class MatchmakingCutsceneTester : MonoBehaviour
	{
		[SerializeField] private MatchmakingCutsceneController controller;
		[SerializeField] private GameObject mercenaryPrefab;
		[SerializeField] private UnityEngine.Playables.PlayableDirector fakeMap;

		private void Start()
		{
			this.controller.TransitionComplete += ControllerOnTransitionComplete;
		}

		private void ControllerOnTransitionComplete()
		{
			this.controller.gameObject.SetActive(false);
			this.fakeMap.gameObject.SetActive(true);
		}

		private void OnGUI()
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Loop"))
			{
				this.controller.PlayLoop(Instantiate(this.mercenaryPrefab));
			}
			if (GUILayout.Button("Transition"))
			{
				this.controller.PlayTransition();
			}
		}
	}
}
