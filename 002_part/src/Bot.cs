/*
 * Acts as an automatic pilot for the rocket. Each frame, Update caches the rocket's tilt, the turn
 * needed to face the target and the target's position in the rocket's own frame. GetThruster,
 * which InputManager calls in place of player input whenever a Bot exists, turns those cached
 * values into on/off answers for thruster ids 0 to 4.
 */
using UnityEngine;

public class Bot : MonoBehaviour
{
	public Transform target;

	private Rocket rocket;
	private float deltaAngle = 0;
	private float rocketAngle = 0;
	private Vector3 relativeDistance = new Vector3();

	private void Start()
	{
		rocket = FindObjectOfType(typeof(Rocket)) as Rocket;
	}

	private void Update()
	{
		Vector3 thrust = rocket.transform.up;
		// This is the angle of the rocket's up axis from world up, wrapped to -180..180. Up (0,1)
		// gives atan2 90 - 90 = 0, and up (-1,0) gives 180 - 90 = 90, so a positive angle means a
		// tilt toward -x.
		rocketAngle = Mathf.DeltaAngle(0, Mathf.Atan2(thrust.y, thrust.x) * Mathf.Rad2Deg - 90);

		Vector3 polarDistance = target.position - rocket.transform.position;
		float targetAngle = Mathf.Atan2(polarDistance.y, polarDistance.x) * Mathf.Rad2Deg - 90;
		// This is the signed turn, in -180..180, from the rocket's heading to the bearing of the
		// target.
		deltaAngle = Mathf.DeltaAngle (rocketAngle, targetAngle);

		// In the rocket's local space, y > 0 means the target lies on the side its up axis points
		// to.
		relativeDistance = rocket.transform.InverseTransformPoint(target.position);
	}

	public bool GetThruster(int thrusterId)
	{
		// Righting overrides steering: at a tilt of 120, thrusters 3 and 4 report true whatever
		// the target's position.
		if(rocketAngle > 90)
		{
			if(thrusterId == 3 || thrusterId == 4)
			{
				return true;
			}
		}

		if(rocketAngle < -90)
		{
			if(thrusterId == 0 || thrusterId == 1)
			{
				return true;
			}
		}

		// Thruster 2 fires on every frame the target is ahead. Thruster 1 adds a turn for negative
		// deltaAngle, and thrusters 3 and 4 add one for positive deltaAngle.
		if(relativeDistance.y > 0)
		{
			if(deltaAngle < 0 && thrusterId == 1)
			{
				return true;
			}
			if(deltaAngle < -70 && thrusterId == 2)
			{
				return true;
			}
			if(thrusterId == 2)
			{
				return true;
			}
			if(deltaAngle > 0 && thrusterId == 3)
			{
				return true;
			}
			if(deltaAngle > 70 && thrusterId == 4)
			{
				return true;
			}
		}

		return false;
	}
}
