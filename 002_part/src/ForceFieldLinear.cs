/*
 * Pushes rockets along this field's up axis, adding the push at most once per rocket per physics
 * step. Update sweeps a plane through local y from -5 to 5 every 1.5 s, fully opaque at the centre
 * and transparent at the ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceFieldLinear : MonoBehaviour 
{
	public GameObject animatedPlane;

	float animLength = 1.5f;

	List<Rocket> rockets = new List<Rocket>();

	private void Update()
	{
		if(!animatedPlane)
		{
			return;
		}

		float time = (Time.time / animLength) % 1;
		// Time 0 gives -5, 0.5 gives 0 and 1 gives 5.
		animatedPlane.transform.localPosition = Vector3.up * (time*10 - 5);

		Renderer meshRenderer = animatedPlane.GetComponentInChildren<Renderer>();
		Color color = meshRenderer.material.GetColor("_TintColor");
		// The alpha is 1 at y 0 and 0 at y ±5.
		color.a = 1f - Mathf.Abs(animatedPlane.transform.localPosition.y) / 5f;
		meshRenderer.material.SetColor("_TintColor", color);
	}

	private void FixedUpdate()
	{
		rockets.Clear();
	}

	void OnTriggerStay(Collider collider)
	{
		Rocket rocket = collider.transform.root.GetComponent<Rocket>();
		if(rocket && !rockets.Contains(rocket))
		{
			// The direction is queued, and Rocket averages all queued directions in its
			// FixedUpdate.
			rocket.ApplyForce(transform.up);
			rockets.Add(rocket);
		}
	}
}
