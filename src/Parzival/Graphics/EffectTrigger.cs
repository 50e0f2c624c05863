/*
 * Debug tool: an on-screen Fire button sets the Activate trigger on each animator in turn, one
 * second of scaled game time apart.
 */
using System.Collections;
using UnityEngine;

namespace Pellabex.Parzival.Graphics {
	public class EffectTrigger : MonoBehaviour {
		[SerializeField] private Animator[] animators;

		[SerializeField] private float delay;

		private float time;

		/// <summary>
		/// The position lives in a field, so pressing Fire during a run resets it to zero and both
		/// running coroutines advance the same counter.
		/// </summary>
		private int index;

		private void Start() {
			time = 0;
		}

		private void Update() {
			time += UnityEngine.Time.deltaTime;
		}

		private void OnGUI() {
			if (GUI.Button(new Rect(10, 10, 100, 100), "Fire")) {
				index = 0;
				StartCoroutine(Trigger());
			}
		}

		private IEnumerator Trigger() {
			while (index < animators.Length) {
				animators[index].SetTrigger("Activate");
				yield return new WaitForSeconds(1);
				++index;
			}
		}
	}
}
