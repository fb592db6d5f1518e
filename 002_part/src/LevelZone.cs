/*
 * Restarts the level when any collider leaves this trigger.
 */
using UnityEngine;

public class LevelZone : MonoBehaviour
{
	private void Start()
	{
	}

	private void OnTriggerExit(Collider collider)
	{
		Game.instance.RestartLevel();
	}
}
