/*
 * Swings the object along world x around its start position with a sine wave. A random phase
 * offset of 0..1 cycle keeps several oscillators out of step.
 */
using UnityEngine;

public class Oscillate : MonoBehaviour
{
	public float xFrequency = 1;
	public float xAmplitude = 1;
	public bool randomStart = true;

	private Vector3 startPos;
	float xOffset = 0;

	private void Start()
	{
		if(randomStart)
		{
			xOffset = Random.value;
		}
		startPos = transform.position;
	}

	private void Update()
	{
		transform.position = startPos + Vector3.right * Mathf.Sin((Time.time*xFrequency+xOffset) * 2*Mathf.PI) * xAmplitude;
	}
}
