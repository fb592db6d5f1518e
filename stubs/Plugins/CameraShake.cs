// Stand-in for Thinksquirrel Software's Camera Shake, a Unity asset. Shake moves and turns every
// camera that carries the component back and forth around where it is, each shake weaker than the
// last, then leaves it where it would have been.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ThinksquirrelSoftware.Utilities
{
	public class CameraShake : MonoBehaviour
	{
		static List<CameraShake> shakers = new List<CameraShake>();

		protected void Awake()
		{
			shakers.Add(this);
		}

		protected void OnDestroy()
		{
			shakers.Remove(this);
		}

		/// <summary>
		/// Each of numberOfShakes swings to a random offset within shakeAmount times distance (and
		/// rotationAmount in degrees) and back, in 0.1 s divided by speed; after each shake the size
		/// is multiplied by (1 - decay). multiplyByTimeScale runs it on game time, otherwise on real
		/// time. The GUI is not shaken (guiShakeModifier).
		/// </summary>
		public static void Shake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay, float guiShakeModifier, bool multiplyByTimeScale)
		{
			foreach (CameraShake shaker in shakers)
			{
				if (shaker.enabled && shaker.camera)
				{
					shaker.StartCoroutine(shaker.DoShake(numberOfShakes, shakeAmount * distance, rotationAmount, speed, decay, multiplyByTimeScale));
				}
			}
		}

		IEnumerator DoShake(int numberOfShakes, Vector3 moveAmount, Vector3 rotationAmount, float speed, float decay, bool multiplyByTimeScale)
		{
			// Offsets are applied as changes, so whatever else moves the camera meanwhile still does.
			Vector3 appliedMove = Vector3.zero;
			Vector3 appliedTurn = Vector3.zero;
			float size = 1;
			float shakeTime = 0.1f / speed;
			float lastRealTime = Time.realtimeSinceStartup;

			for (int i = 0; i < numberOfShakes; ++i)
			{
				Vector3 targetMove = RandomWithin(moveAmount) * size;
				Vector3 targetTurn = RandomWithin(rotationAmount) * size;
				float elapsed = 0;
				while (elapsed < shakeTime)
				{
					yield return null;
					float now = Time.realtimeSinceStartup;
					elapsed += multiplyByTimeScale ? Time.deltaTime : now - lastRealTime;
					lastRealTime = now;

					// There and back: 0 -> 1 -> 0 over the shake.
					float swing = Mathf.Sin(Mathf.Clamp01(elapsed / shakeTime) * Mathf.PI);
					Vector3 move = targetMove * swing;
					Vector3 turn = targetTurn * swing;
					transform.position = transform.position + (move - appliedMove);
					transform.rotation = transform.rotation * Unturn(appliedTurn) * Turn(turn);
					appliedMove = move;
					appliedTurn = turn;
				}
				size *= 1 - decay;
			}

			transform.position = transform.position - appliedMove;
			transform.rotation = transform.rotation * Unturn(appliedTurn);
		}

		// Turns by the angles about the y, x and z axes in that order; Unturn is its exact inverse.
		static Quaternion Turn(Vector3 angles)
		{
			return Quaternion.AngleAxis(angles.y, Vector3.up) * Quaternion.AngleAxis(angles.x, Vector3.right) * Quaternion.AngleAxis(angles.z, Vector3.forward);
		}

		static Quaternion Unturn(Vector3 angles)
		{
			return Quaternion.AngleAxis(-angles.z, Vector3.forward) * Quaternion.AngleAxis(-angles.x, Vector3.right) * Quaternion.AngleAxis(-angles.y, Vector3.up);
		}

		static Vector3 RandomWithin(Vector3 extents)
		{
			return new Vector3(Random.Range(-extents.x, extents.x), Random.Range(-extents.y, extents.y), Random.Range(-extents.z, extents.z));
		}
	}
}
