/*
 * Moves its own GameObject toward a target from GE_MoveObject.CalcTargetPos, advancing once per
 * physics step. DoMovement stops any running move coroutine before starting a new one, so a new
 * call replaces a move in progress. Interpolated moves lerp from the start point to the target
 * over Interpolate_Time. Accelerate moves steer a velocity toward the target until it is within
 * one unit. mVelocity is shared by both modes and by UpdateRotation, which turns the object to
 * face it, and IsMoving reports the flag the coroutine clears when it finishes.
 */
using UnityEngine;
using System.Collections;

public class MoveObjectHelper : MonoBehaviour {

	private class MovementParms {
		public GameObject m_targetObj;
		public MoveObjectParameters mParms;
		public MovementParms(GameObject target, MoveObjectParameters moveParms) {
			m_targetObj = target;
			mParms = moveParms;
		}
	};

	private bool bMoving = false;
	public Vector3 mVelocity;

	public void DoMovement(GameObject targetObj, MoveObjectParameters moveParms) {
		StopCoroutine("DoMovement_Internal");
		StartCoroutine("DoMovement_Internal", new MovementParms(targetObj, moveParms));
	}

	IEnumerator DoMovement_Internal(MovementParms parms) {
		bMoving = true;

		Vector3 startingPos = transform.position;
		Vector3 offset = parms.mParms.offset.ToVector();
		OffsetSpace offsetType = parms.mParms.targetOffsetSpace;

		GameObject targetObj = parms.m_targetObj;

		// When following another object, the start is kept relative to it, so the lerp start point
		// moves with that object; otherwise it is the fixed world start.
		Vector3 startWorldOffset = startingPos;
		if(targetObj && targetObj != gameObject) {
			startWorldOffset = startingPos - targetObj.transform.position;
		}

		Vector3 targetPos = GE_MoveObject.CalcTargetPos(targetObj, offset, offsetType);

		float totalTime = parms.mParms.Interpolate_Time;
		float timeLeft = totalTime;
		if(parms.mParms.moveType != MoveObjectType.Accelerate) {		
			float interpTime = parms.mParms.Interpolate_Time;
			if(interpTime <= 0) {
				transform.position = GE_MoveObject.CalcTargetPos(targetObj, offset, offsetType);
			} else {
				while(timeLeft > 0.0f) {
					Vector3 startPos = transform.position;
					Vector3 startPoint = startWorldOffset;
					if(targetObj && targetObj != gameObject) {
						startPoint = targetObj.transform.position + startWorldOffset;
					}
					// The target is recomputed every step so that a moving target is tracked.
					targetPos = GE_MoveObject.CalcTargetPos(targetObj, offset, offsetType);

					// Example: 1 second total and 0.25 left gives pct 0.75; pct never reaches 1
					// inside the loop, so the object is put on the target after it.
					float pct = (totalTime - timeLeft) / totalTime;
					
					transform.position = Vector3.Lerp(startPoint, targetPos, pct);

					UpdateRotation(parms);
					
					// The check avoids dividing by zero. mVelocity is smoothed by blending in 5 ×
					// fixedDeltaTime of each new sample: with fixedDeltaTime 0.02 the factor is
					// 0.1, so 10% is new.
					if(Time.fixedDeltaTime > 0.0f) {
						Vector3 thisFrameVel = (transform.position - startPos) / Time.fixedDeltaTime;
						float factor = Time.fixedDeltaTime * 5.0f;
						mVelocity = mVelocity * (1.0f - factor) + thisFrameVel * factor;
					}
					
					// Time advances by fixedDeltaTime because each iteration waits for a fixed
					// update.
					timeLeft = Mathf.Max(0.0f, timeLeft - Time.fixedDeltaTime);
					yield return new WaitForFixedUpdate();
				}
				transform.position = GE_MoveObject.CalcTargetPos(targetObj, offset, offsetType);
			}
		
			bMoving = false;
		} else {
			// do acceleration logic
			bool bKeepMoving = true;
			while(bKeepMoving) {
				targetPos = GE_MoveObject.CalcTargetPos(targetObj, offset, offsetType);

				Vector3 toTarget = targetPos - transform.position;
				// Within one unit the object snaps to the target and stops, but mVelocity keeps
				// its value for the next move. Otherwise each step adds Acceleration ×
				// fixedDeltaTime toward the target: for example, 10 × 0.02 adds 0.2, capped at
				// Accelerate_MaxSpeed.
				if(toTarget.magnitude < 1.0f) {
					transform.position = targetPos;
					bKeepMoving = false;
				} else {
					mVelocity += toTarget.normalized * parms.mParms.Acceleration * Time.fixedDeltaTime;
					if(mVelocity.magnitude > parms.mParms.Accelerate_MaxSpeed) {
						mVelocity = mVelocity.normalized * parms.mParms.Accelerate_MaxSpeed;
					}
					
					transform.position = transform.position + mVelocity * Time.fixedDeltaTime;
					UpdateRotation(parms);
					
					yield return new WaitForFixedUpdate();
				}
			}

			bMoving = false;
		}
	}

	void UpdateRotation(MovementParms moveParms)
	{
		// Only speeds above one unit per second turn the object, so a nearly stopped object keeps
		// its heading. Scaling by ten moves the look point farther out without changing its
		// direction.
		if(moveParms.mParms.faceMovementDirection && 
			mVelocity.magnitude > 1.0f) {
			transform.LookAt(transform.position + (mVelocity * 10.0f), Vector3.up);
		}
	}

	public bool IsMoving() {
		return bMoving;
	}
}
