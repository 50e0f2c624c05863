/*
 * Runs a looping matchmaking cutscene with a supplied mercenary, then switches to a one-shot
 * transition timeline at a loop step boundary. PlayLoop prepares the mercenary the same way the
 * single cutscene controller does and plays the loop timeline on repeat. PlayTransition works out
 * the time left until the current fifth of the loop ends. Update counts that time down, binds the
 * same mercenary into the transition timeline and plays it once. When the director then pauses,
 * Update raises TransitionComplete. LateUpdate makes the mercenary's hips bone copy a tracked
 * object's local transform.
 */
using Cinemachine;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Pellabex.Outpost.Cutscene
{
	[RequireComponent(typeof(PlayableDirector))]
	public class MatchmakingCutsceneController : MonoBehaviour
	{
		public delegate void TransitionCompleteEventHandler();

		private enum State
		{
			Waiting,
			Loop,
			WaitForLoop,
			Transition,
			End
		}

		[SerializeField] private TimelineAsset loopTimeline;
		[SerializeField] private TimelineAsset transitionTimeline;

		private State state;
		private PlayableDirector playableDirector;
		/// <summary>
		/// One fifth of the loop timeline's duration, set by OnStartLoop; the transition waits for
		/// the next multiple of it.
		/// </summary>
		private double loopStepDuration;
		private double waitForLoopTimeRemaining;
		private GameObject replaceMercenary;
		[SerializeField] private Transform objectToTrack;
		private Transform trackingObject;
		private GameObject oldObject;

		public event TransitionCompleteEventHandler TransitionComplete;

		public void PlayLoop(GameObject mercenary)
		{
			this.replaceMercenary = mercenary;
			SetupMercenaryMaterials(mercenary);
			InitialiseMercenary(mercenary, this.loopTimeline);
			RemapCameras(mercenary);
			this.OnStartLoop(this.loopTimeline);
		}

		public void PlayTransition()
		{
			// Does not stop the loop; it only schedules the switch for the next step boundary.
			this.OnLoopComplete();
		}

		private void Awake()
		{
			this.playableDirector = this.GetComponent<PlayableDirector>();
		}

		private void Update()
		{
			if (this.state == State.Transition)
			{
				if (this.playableDirector.state == PlayState.Paused)
				{
					this.OnTransitionComplete();
				}
			}
			else if (this.state == State.WaitForLoop)
			{
				// The countdown is checked before it is decreased, so the switch happens on the
				// frame after the time runs out.
				if (this.waitForLoopTimeRemaining <= 0d)
				{
					OnWaitForLoopComplete();
				}
				else
				{
					this.waitForLoopTimeRemaining -= Time.deltaTime;
				}
			}
		}

		private void OnWaitForLoopComplete()
		{
			this.state = State.Transition;
			InitialiseMercenary(this.replaceMercenary, this.transitionTimeline);
			// The transition is played once, not looped; Update treats a Paused director as the
			// end of the transition.
			this.playableDirector.Play(this.transitionTimeline, DirectorWrapMode.None);
		}

		private void OnTransitionComplete()
		{
			this.state = State.End;
			if (this.TransitionComplete == null)
				return;
			
			this.TransitionComplete();
		}

		private void OnLoopComplete()
		{
			this.state = State.WaitForLoop;
			// Example: a 10 s loop gives 2 s steps; at director time 7.3 s, 7.3 % 2 = 1.3, so the
			// wait is 0.7 s and the switch lands at 8 s.
			this.waitForLoopTimeRemaining = this.loopStepDuration - (this.playableDirector.time % this.loopStepDuration);
		}

		private void OnStartLoop(TimelineAsset timelineAsset)
		{
			this.loopStepDuration = timelineAsset.duration / 5;
			this.state = State.Loop;
			this.playableDirector.Play(timelineAsset, DirectorWrapMode.Loop);
		}

		private void SetupMercenaryMaterials(GameObject mercenary)
		{
			var transitionRenderers = mercenary.GetComponentsInChildren<SkinnedMeshRenderer>();

			foreach (var renderer in transitionRenderers)
			{
				var material = renderer.material;

				material.shader = Shader.Find("Outpost/Character/Mercenary Meta");

				material.EnableKeyword(ShaderKeywords.PixelLight);
				material.SetFloat(ShaderProperties.UseSpecMap, 1f);
				material.SetFloat(ShaderProperties.UsePixelLight, 1);
				material.EnableKeyword(ShaderKeywords.SpecGlossMapOn);
				material.SetFloat(ShaderProperties.OutlineThickness, 0f);

				renderer.updateWhenOffscreen = true;
			}
		}

		private void InitialiseMercenary(GameObject mercenary, TimelineAsset timelineAsset)
		{
			foreach (var output in timelineAsset.outputs)
			{
				if (output.streamName == "Mercenary")
				{
					this.oldObject = this.playableDirector.GetGenericBinding(output.sourceObject) as GameObject;
					mercenary.GetComponent<Animator>().runtimeAnimatorController = null;
					mercenary.transform.SetParent(this.oldObject.transform.parent);
					mercenary.transform.localPosition = this.oldObject.transform.localPosition;
					mercenary.transform.localRotation = this.oldObject.transform.localRotation;
					mercenary.transform.localScale = this.oldObject.transform.localScale;
					this.playableDirector.SetGenericBinding(output.sourceObject, mercenary);
					// If the track was already bound to this mercenary, oldObject is the mercenary
					// itself, and deactivating it would hide the object being shown.
					if (this.oldObject != mercenary)
						this.oldObject.SetActive(false);
					break;
				}
			}
		}

		private void RemapCameras(GameObject mercenary)
		{
			var sourceUnitTransform = this.oldObject.transform.FindNameContainsRecursive("hips");
			var nextUnitTransform = mercenary.transform.FindNameContainsRecursive("hips");
			this.trackingObject = nextUnitTransform;
			var cameras = this.GetComponentsInChildren<CinemachineVirtualCamera>();
			
			foreach (var camera in cameras)
			{
				if (camera.LookAt == sourceUnitTransform)
				{
					camera.LookAt = nextUnitTransform;
				}
			}
		}
		
		private void LateUpdate()
		{
			if(this.trackingObject == null || this.objectToTrack == null)
				return;
			
			this.trackingObject.localPosition = this.objectToTrack.localPosition;
			this.trackingObject.localRotation = this.objectToTrack.localRotation;
			this.trackingObject.localScale = this.objectToTrack.localScale;
		}
	}
}
