/*
 * Loops a thrown-object flight for a target transform. Each cycle launches from a fixed start,
 * turns and falls each physics step, and stops after its lifetime. On stop it hides named children
 * and tears down effects, then waits and relaunches. Start calls Reset, and FixedUpdate switches
 * between the Animating and Waiting states. Stop and Reset act on the same child names and effect
 * root, one hiding and one restoring.
 */
using UnityEngine;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Vfx;

namespace Pellabex.Parzival.Graphics
{
	public class ObjectAnimator : MonoBehaviour
	{
		private enum State
		{
			Animating,
			Waiting
		}

		[SerializeField]
		private Transform targetTransform;
		[SerializeField]
		private string[] objectsToHideOnStop;

		[SerializeField]
		private Vector3 startPosition;
		[SerializeField]
		private Vector3 direction;
		[SerializeField]
		private Vector3 angularVelocity;
		[SerializeField]
		private float speed;
		[SerializeField]
		private float delay;
		[SerializeField]
		private float lifetime;
		[SerializeField]
		private float gravity;

		/// <summary>
		/// Shared by both states: it counts flight time while Animating and pause time while
		/// Waiting, and Stop and Reset each zero it.
		/// </summary>
		private float time;
		private State state;
		private Vector3 velocity;

		private void Start()
		{
			Reset();
		}

		private void FixedUpdate()
		{
			time += UnityEngine.Time.deltaTime;

			if(state == State.Animating)
			{
				// Velocity is measured per fixed step, and the angular velocity turns it a little
				// each step, so the path curves.
				velocity = Quaternion.Euler(angularVelocity) * velocity;
				// Gravity and speed are divided by 60, which assumes 60 steps a second; for
				// example, speed 6 gives 0.1 units per step.
				velocity.y -= gravity/60;

				if(time >= lifetime)
				{
					Stop();
				}
				else
				{
					targetTransform.position += velocity;
				}

				// Faces the velocity, then turns -90 degrees about Y, so the model's local X axis
				// rather than Z points along the flight.
				targetTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up) * Quaternion.Euler(0, -90, 0);
			}
			else if(state == State.Waiting)
			{
				if(time >= delay)
				{
					Reset();
				}
			}
		}

		private void Stop()
		{
			state = State.Waiting;

			// Restarting the clock here makes delay the length of the pause after the stop, not a
			// time measured from launch.
			time = 0;

			if(objectsToHideOnStop != null)
			{
				for(int i = 0; i < objectsToHideOnStop.Length; ++i)
				{
					Transform t = targetTransform.Find(objectsToHideOnStop[i]);

					if(t != null)
					{
						t.gameObject.SetActive(false);
					}
				}
			}

			VfxDestroyableRoot component = targetTransform.GetComponent<VfxDestroyableRoot>();
			if(component != null)
			{
				StartCoroutine(component.Destroy());
			}
		}

		private void Reset()
		{
			state = State.Animating;

			time = 0;
			// Uses the normalized direction, so only speed sets the magnitude; for example,
			// direction (0,3,4) with speed 60 gives (0,0.6,0.8) per step.
			velocity = direction.normalized * (speed/60);

			targetTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up) * Quaternion.Euler(0, -90, 0);

			if (targetTransform == null)
			{
				return;
			}

			if(objectsToHideOnStop != null)
			{
				for(int i = 0; i < objectsToHideOnStop.Length; ++i)
				{
					Transform t = targetTransform.Find(objectsToHideOnStop[i]);

					if(t != null)
					{
						t.gameObject.SetActive(true);
					}
				}
			}

			// Snaps back to the start before the next flight, undoing the movement accumulated
			// while Animating.
			targetTransform.position = startPosition;

			VfxDestroyableRoot component = targetTransform.GetComponent<VfxDestroyableRoot>();
			if(component != null)
			{
				component.ResetAll();
			}
		}
	}
}
