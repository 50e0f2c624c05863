/*
 * Plays a timeline cutscene once, with a supplied mercenary taking the place of the object bound
 * to the timeline's Mercenary track. Play restyles the mercenary's materials, then moves it into
 * the old object's transform slot, hides the old object and rebinds the track to the mercenary.
 * Next it points virtual cameras that looked at the old hips bone at the new one, and starts the
 * director. Update treats a paused director as the end and raises CutsceneFinished. LateUpdate
 * keeps the new hips bone copying a tracked object's local transform.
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
	public class CutsceneController : MonoBehaviour
	{
		public delegate void CutsceneFinishedEventHandler(CutsceneController cutsceneController);
		
		private enum State
		{
			Waiting,
			Playing,
			End
		}

		private State state;
		private PlayableDirector playableDirector;
		private GameObject oldObject;

		[SerializeField] private Transform objectToTrack;
		private Transform trackingObject;

		public event CutsceneFinishedEventHandler CutsceneFinished;

		private void Awake()
		{
			this.playableDirector = this.GetComponent<PlayableDirector>();
		}

		/// <summary>
		/// Only acts in the Waiting state, so each controller plays at most once.
		/// InitialiseMercenary has to run before RemapCameras because it sets oldObject, which
		/// RemapCameras reads.
		/// </summary>
		public void Play(GameObject mercenary)
		{
			if(this.state != State.Waiting)
				return;
			SetupMercenaryMaterials(mercenary);
			InitialiseMercenary(mercenary, this.playableDirector.playableAsset as TimelineAsset);
			RemapCameras(mercenary);
			OnStartPlay();
		}
		
		private void Update()
		{
			if (this.state == State.Playing)
			{
				// A Paused director counts as finished; OnComplete switches to End, so the event
				// is raised only once.
				if (this.playableDirector.state == PlayState.Paused)
				{
					this.OnComplete();
				}
			}
		}

		private void OnComplete()
		{
			this.state = State.End;
			if (this.CutsceneFinished == null)
				return;
			
			this.CutsceneFinished(this);
		}
		
		private void OnStartPlay()
		{
			this.state = State.Playing;
			this.playableDirector.Play();
		}

		private void SetupMercenaryMaterials(GameObject mercenary)
		{
			var transitionRenderers = mercenary.GetComponentsInChildren<SkinnedMeshRenderer>();
            
			foreach (var renderer in transitionRenderers)
			{
				// Reading renderer.material gives this renderer its own material instance, so
				// changing the shader does not affect other renderers that share the original
				// material.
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
					this.oldObject.SetActive(false);
					// With the controller cleared, the mercenary's own state machine does not
					// drive its Animator; the timeline binding set below animates it instead.
					mercenary.GetComponent<Animator>().runtimeAnimatorController = null;
					mercenary.transform.SetParent(this.oldObject.transform.parent);
					mercenary.transform.localPosition = this.oldObject.transform.localPosition;
					mercenary.transform.localRotation = this.oldObject.transform.localRotation;
					mercenary.transform.localScale = this.oldObject.transform.localScale;
					this.playableDirector.SetGenericBinding(output.sourceObject, mercenary);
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
