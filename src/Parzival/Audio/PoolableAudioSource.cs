/*
 * Wraps one Unity AudioSource as a pooled object: callers start a clip through one of the Play
 * methods, then may randomise or tween pan, pitch and volume. The pool calls Reset when the source
 * goes back and Dispose when it is thrown away. Reset stops the tweens and playback, renames the
 * GameObject and hands the source to AudioManager.Instance.ResetSource with the flag set by
 * MarkAsDirty. Dispose destroys the GameObject, so the wrapper cannot be used afterwards.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Parzival.Audio {
	public class PoolableAudioSource : IPoolable {
		public PoolableAudioSource(AudioSource source) {
			Source = source;
		}
		public AudioSource Source { get; }

		private bool _isDirty;

		/// <summary>
		/// One live tween per property: each Tween method destroys the previous tween of its
		/// property first, so two tweens never drive the same property at once.
		/// </summary>
		private GoTween panTween;
		private GoTween pitchTween;
		private GoTween volumeTween;

		public void Play(AudioClip audioClip, bool loop = false) {
			Source.clip = audioClip;
			// The GameObject takes the clip's name while in use; Reset renames it back to a name
			// built from the instance id.
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;

			Source.Play();
		}

		public void PlayDelayed(AudioClip audioClip, float delay = 0.0f, bool loop = false) {
			Source.clip = audioClip;
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;

			Source.PlayDelayed(delay);
		}

		public void PlayScheduled(AudioClip audioClip, double time = 0.0, bool loop = false) {
			Source.clip = audioClip;
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;

			Source.PlayScheduled(time);
		}

		public void Stop() {
			Source.Stop();
		}

		public void Pause() {
			Source.Pause();
		}

		public void Resume() {
			Source.UnPause();
		}

		public float RandomizePan(float minPan, float maxPan) {
			Source.panStereo = RandomUtils.GetRandom(minPan, maxPan);
			// Returns the value read back from the source rather than the random draw, so the
			// caller sees whatever the AudioSource actually stored.
			return Source.panStereo;
		}

		public float RandomizePitch(float minPitch, float maxPitch) {
			Source.pitch = RandomUtils.GetRandom(minPitch, maxPitch);
			return Source.pitch;
		}

		public float RandomizeVolume(float minVolume, float maxVolume) {
			Source.volume = RandomUtils.GetRandom(minVolume, maxVolume);
			return Source.volume;
		}

		public GoTween TweenPan(float pan, float duration, float delay = 0.0f, GoEaseType easeType = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate) {
			panTween?.destroy();
			// The false argument makes the pan an absolute end value rather than an offset from
			// the current one; the pitch and volume tweens work the same way.
			panTween = Go.to(Source, duration, new GoTweenConfig().floatProp("panStereo", pan, false).setDelay(delay).setEaseType(easeType).setUpdateType(updateType));
			return panTween;
		}

		public GoTween TweenPitch(float pitch, float duration, float delay = 0.0f, GoEaseType easeType = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate) {
			pitchTween?.destroy();
			pitchTween = Go.to(Source, duration, new GoTweenConfig().floatProp("pitch", pitch, false).setDelay(delay).setEaseType(easeType).setUpdateType(updateType));
			return pitchTween;
		}

		public GoTween TweenVolume(float volume, float duration, float delay = 0.0f, GoEaseType easeType = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate) {
			volumeTween?.destroy();
			volumeTween = Go.to(Source, duration, new GoTweenConfig().floatProp("volume", volume, false).setDelay(delay).setEaseType(easeType).setUpdateType(updateType));
			return volumeTween;
		}

		public void MarkAsDirty() {
			_isDirty = true;
		}

		public void Reset() {
			// Kills every tween targeting this source, which covers all three property tweens,
			// before the source is reused.
			Go.killAllTweensWithTarget(Source);
			Source.gameObject.name = $"PoolableAudioSource:{Source.GetInstanceID()}";
			Source.Stop();

			// AudioManager.Instance must exist whenever a source is returned to the pool; it
			// receives the dirty flag set by MarkAsDirty.
			AudioManager.Instance.ResetSource(Source, _isDirty);
		}

		public void Dispose() {
			Go.killAllTweensWithTarget(Source);
			Source.Stop();
			Object.Destroy(Source.gameObject);
		}
	}
}
