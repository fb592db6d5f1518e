/*
 * Radial force field. Every physics step, each rigidbody whose colliders stay in the trigger is
 * pushed once along the line from the field's centre, with a fixed magnitude scaled by the integer
 * value of direction. Update animates a plane that loops its scale between 1 and 0 (shrinking for
 * Attract, growing otherwise) and fades in as it shrinks.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceField : MonoBehaviour 
{
	public GameObject animatedPlane;
	public ForceFieldDirection direction = ForceFieldDirection.Attract;

	float forceMultiplier = 5f;

	float animLength = 1.5f;

	/// <summary>
	/// Cleared in FixedUpdate, so a root rigidbody with several colliders inside is pushed only
	/// once per physics step.
	/// </summary>
	List<Rigidbody> rigidbodys = new List<Rigidbody>();

	private void Update()
	{
		if(!animatedPlane)
		{
			return;
		}

		// This is a sawtooth from 0 to 1 repeating every animLength seconds: at Time.time 2.25 it
		// is 0.5.
		float time = (Time.time / animLength) % 1;
		if(direction == ForceFieldDirection.Attract)
		{
			animatedPlane.transform.localScale = Vector3.one * (1f - time);
		}

		else
		{
			animatedPlane.transform.localScale = Vector3.one * time;
		}

		Renderer meshRenderer = animatedPlane.GetComponentInChildren<Renderer>();
		Color color = meshRenderer.material.GetColor("_TintColor");
		// A scale of 1 gives alpha 0, 0.75 gives 0.5, and 0.5 or less gives 1.
		color.a = Mathf.InverseLerp(1f, 0.5f, animatedPlane.transform.localScale.x);
		meshRenderer.material.SetColor("_TintColor", color);
	}

	private void FixedUpdate()
	{
		rigidbodys.Clear();
	}

	void OnTriggerStay(Collider collider)
	{
		Rigidbody rb = collider.transform.root.rigidbody;
		if(rb && !rigidbodys.Contains(rb))
		{
			ApplyForce(rb);
			rigidbodys.Add(rb);
		}
	}

	public void ApplyForce(Rigidbody targetRigidbody)
	{
		Vector3 pos = targetRigidbody.transform.position - transform.position;
		float dist = pos.magnitude;
		// The unit vector times the enum's integer value and 5 gives a force whose size does not
		// depend on distance.
		Vector3 force = (pos/dist) * (int)direction * forceMultiplier;
		targetRigidbody.AddForce(force);
	}
}
