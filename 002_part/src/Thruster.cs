/*
 * Reads its named button through InputManager each frame, then shows particles and plays audio
 * while firing. In FixedUpdate it pushes the root rigidbody along its own up axis at its own
 * position, so off-centre thrusters also turn the rocket.
 */
using UnityEngine;

public class Thruster : MonoBehaviour
{
	public string button;
	public bool thrust;
	public GameObject particlesPrefab;

	float thrustStrength = 5f;
	ParticleEmitter particles;

	private void Start()
	{
		GameObject particlesInstance = Instantiate(particlesPrefab, transform.position, transform.rotation) as GameObject;
		particlesInstance.transform.parent = transform;

		particles = particlesInstance.GetComponentInChildren<ParticleEmitter>();

		// Starting at a random sample keeps several thrusters from looping in phase. The source
		// stays silent until thrust.
		audio.Play((ulong) Random.Range(0, audio.clip.samples));
		audio.volume = 0;
	}

	private void Update()
	{
		thrust = InputManager.GetButton(button);
		// Thrust still pushes in the menu, but the sound is muted there.
		audio.volume = (thrust && !Game.isMenu) ? 0.06f : 0;
		particles.emit = thrust;
	}

	private void FixedUpdate()
	{
		if(thrust)
		{
			transform.root.rigidbody.AddForceAtPosition(transform.up*thrustStrength, transform.position);
		}
	}
}
