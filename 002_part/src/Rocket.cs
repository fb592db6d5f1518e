/*
 * Player rocket body. Start gathers every object tagged Collectable. Trigger contacts with those
 * move them into collected and animate them toward collectTarget. Forces queued through ApplyForce
 * are averaged and applied once per physics step. Update times how long the body has been nearly
 * motionless. The first collision that is not excused raises OnDie, and isDying keeps it from
 * firing again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Rocket : MonoBehaviour
{
	public Transform collectTarget;
	public Transform cameraTarget;

	public AudioClip collectSound;

	bool isDying = false;

	public List<GameObject> collectables = new List<GameObject>();
	public List<GameObject> collected = new List<GameObject>();

	List<Vector3> forces = new List<Vector3>();

	public float stuckTime { get; private set; }

	public event System.Action OnDie;

	private void Start()
	{
		// This caps the body's spin rate at 2 radians per second.
		rigidbody.maxAngularVelocity = 2;

		collectables.AddRange(GameObject.FindGameObjectsWithTag("Collectable"));
	}

	private void Update()
	{
		// The body must be still in both motion and spin for the timer to grow. Any movement
		// resets it to 0.
		if(rigidbody.velocity.magnitude < 0.001f
		   && rigidbody.angularVelocity.magnitude < 0.00001f)
		{
			stuckTime += Time.deltaTime;
		}
		else
		{
			stuckTime = 0;
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		if(collider.CompareTag("Collectable"))
		{
			// The list check keeps a collectable that re-enters the trigger from being counted or
			// animated twice.
			if(!collected.Contains(collider.gameObject))
			{
				collected.Add(collider.gameObject);
				StartCoroutine(Collect(collider.transform));
			}
		}
	}

	IEnumerator Collect(Transform collectable)
	{
		AudioSource.PlayClipAtPoint(collectSound, Vector3.zero, 0.8f);

		float startTime = Time.time;
		while(true)
		{
			// The lerp factor grows with time: 5*dt at first and 30*dt after one second, so the
			// pull speeds up. The loop never exits, so the item keeps tracking collectTarget.
			collectable.position = Vector3.Lerp(collectable.position, collectTarget.position, Time.deltaTime * 5f * (1 + (Time.time-startTime)*5f));
			yield return 0;
		}
	}

	void OnCollisionStay(Collision collision)
	{
		foreach (ContactPoint contact in collision.contacts)
		{
			// A thruster touching a FinishCollider-tagged collider, on either side of the contact,
			// is not fatal. Every other contact in a stay kills the rocket.
			if(contact.otherCollider.CompareTag("FinishCollider")
			   && contact.thisCollider.transform.parent.GetComponent<Thruster>())
			{
				continue;
			}

			if(contact.thisCollider.CompareTag("FinishCollider")
				&& contact.otherCollider.transform.parent.GetComponent<Thruster>())
			{
				continue;
			}
			
			if(!isDying)
			{
				Die();
			}
		}
	}
	
	private void FixedUpdate()
	{
		if(forces.Count == 0)
		{
			return;
		}

		Vector3 sumVector = Vector3.zero;
		foreach(Vector3 f in forces)
		{
			sumVector += f;
		}

		// The forces are averaged, not summed: (0,1,0) and (1,0,0) queued in one step push
		// (0.5,0.5,0)*5.
		sumVector = sumVector / forces.Count;
		// Clearing the queue means each queued force acts for only one physics step.
		forces.Clear();

		rigidbody.AddForce(sumVector*5f);
	}

	public void ApplyForce(Vector3 force)
	{
		forces.Add(force);
	}

	private void OnCollisionEnter(Collision collision)
	{
		foreach (ContactPoint contact in collision.contacts)
		{
			// On first contact, only colliders tagged FinishCollider are harmless.
			if(!contact.otherCollider.CompareTag("FinishCollider"))
			{
				if(!isDying)
				{
					Die();
				}
			}
		}
	}

	private void Die()
	{
		isDying = true;

		if(OnDie != null)
		{
			OnDie();
		}
	}
}
