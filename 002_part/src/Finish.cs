/*
 * Landing pad logic. OnCollisionStay records whether a FinishCollider-tagged contact touches the
 * pad. Update then colours the pad by whether the rocket holds every collectable, and starts a
 * short countdown once the rocket rests upright. When the countdown ends, the coroutine disables
 * every Thruster, makes the rocket kinematic and raises OnFinish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Finish : MonoBehaviour
{
	public Color contactColor;
	public Color notEverythingCollected;
	public Color startColor;
	public AudioClip winSound;

	public event System.Action OnFinish;

	/// <summary>
	/// This flag is recomputed on each OnCollisionStay and cleared on OnCollisionExit.
	/// </summary>
	bool rocketCollision = false;
	bool finishing = false;
	Rocket rocket;

	private void Start()
	{
		rocket = FindObjectOfType(typeof(Rocket)) as Rocket;
	}

	private void Update()
	{
		if(rocketCollision)
		{
			// Rocket fills collectables in its own Start, so this compares pickups against
			// everything tagged at load.
			if(rocket.collected.Count == rocket.collectables.Count)
			{
				renderer.material.color = contactColor;

				if(HasLanded())
				{
					if(!finishing)
					{
						finishing = true;
						// The finishing flag keeps a new countdown from starting on every frame
						// that the rocket stays landed.
						StartCoroutine(WaitAndFinish());
					}

					// Abort!
					if(InputManager.anyKey)
					{
						StopAllCoroutines();
						finishing = false;
					}
				}

				else
				{
					StopAllCoroutines();
					finishing = false;
					audio.volume = 0.1f;
				}
			}

			else
			{
				finishing = false;
				audio.volume = 0.1f;
				renderer.material.color = notEverythingCollected;
			}
		}

		else
		{
			audio.volume = 0;
			finishing = false;
			renderer.material.color = startColor;
		}
	}

	IEnumerator WaitAndFinish()
	{
		// The rocket must stay landed for 0.1 s, because any frame where HasLanded fails stops
		// this coroutine.
		yield return new WaitForSeconds(0.1f);

		audio.volume = 0;
		AudioSource.PlayClipAtPoint(winSound, Vector3.zero, 0.4f);

		Thruster[] thruster = (Thruster[]) FindObjectsOfType(typeof(Thruster));
		foreach(Thruster t in thruster)
		{
			t.enabled = false;
		}
		// A kinematic rigidbody no longer reacts to forces, so the rocket stays put after the
		// finish.
		rocket.rigidbody.isKinematic = true;

		if(OnFinish != null)
		{
			OnFinish();
		}
	}

	bool HasLanded()
	{
		// The rocket must be within 2 degrees of upright. A threshold of 0.01 on sqrMagnitude
		// means speed and spin below 0.1.
		return Vector3.Angle(rocket.transform.up, Vector3.up) < 2
			   && rocket.rigidbody.velocity.sqrMagnitude < 0.01f
			   && rocket.rigidbody.angularVelocity.sqrMagnitude < 0.01f;
	}

	void OnCollisionExit(Collision collision)
	{
		rocketCollision = false;
	}

	void OnCollisionStay(Collision collision)
	{
		// The flag is reset first, so it ends true only if some contact in this call has a
		// FinishCollider-tagged other collider.
		rocketCollision = false;

		foreach (ContactPoint contact in collision.contacts)
		{
			if(contact.otherCollider.CompareTag("FinishCollider"))
			{
				rocketCollision = true;
			}
		}
	}
}
