/*
 * Moves this object toward a target in LateUpdate, so the target has already moved this frame. It
 * copies only the selected position axes and optionally the rotation. It can lead ahead by a
 * smoothed, clamped share of the velocity of the rigidbody on the target's root, and eases toward
 * the result with SmoothDamp and Slerp unless smoothTime is 0.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
	public Transform target;

	public float smoothTime = 0.5f;

	public bool followPositionX = true;
	public bool followPositionY = true;
	public bool followPositionZ = true;
	public bool followRotation = true;

	Vector3 velocity = Vector3.zero;

	public float velocityInfluence = 0;
	public float maxVelocityOffsetMag = 3f;
	Vector3 smoothTargetVelocity;

	private void Start()
	{
	}

	private void LateUpdate()
	{
		if(!target)
		{
			return;
		}

		// Starting from this object's own position leaves any unfollowed axis unchanged.
		Vector3 targetPos = transform.position;
		if(followPositionX)
		{
			targetPos.x = target.position.x;
		}
		if(followPositionY)
		{
			targetPos.y = target.position.y;
		}
		if(followPositionZ)
		{
			targetPos.z = target.position.z;
		}

		Quaternion targetRot = transform.rotation;
		if(followRotation)
		{
			targetRot = target.rotation;
		}

		if(velocityInfluence > 0
		   && target.transform.root.rigidbody)
		{
			Vector3 targetVelocity = target.transform.root.rigidbody.velocity;
			// This clamps the lead velocity's length: velocity (6,8,0), with magnitude 10, and a
			// cap of 3 becomes (1.8,2.4,0).
			if(targetVelocity.sqrMagnitude > (maxVelocityOffsetMag*maxVelocityOffsetMag))
			{
				targetVelocity = targetVelocity.normalized * maxVelocityOffsetMag;
			}

			// Lerping by deltaTime eases the lead offset, so sudden velocity changes don't jerk
			// the follower.
			smoothTargetVelocity = Vector3.Lerp(smoothTargetVelocity, targetVelocity, Time.deltaTime);
			targetPos += smoothTargetVelocity * velocityInfluence;
		}

		// A smoothTime of 0 snaps straight to the goal. It also keeps the Slerp below from
		// dividing by zero.
		if(smoothTime == 0)
		{
			transform.position = targetPos;
			transform.rotation = targetRot;
		}

		else
		{
			transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref velocity, smoothTime);
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime/smoothTime);
		}
	}
}
