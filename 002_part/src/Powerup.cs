using UnityEngine;

/// <summary>
/// A pickup in the world. When the player touches it, the player decides what it does and whether
/// it is used up; a used-up pickup is destroyed.
/// </summary>
public class Powerup : MonoBehaviour
{
	public enum PowerupType
	{
		PT_Boost,
		PT_Jump,
		PT_Coin,
		PT_Pain,
		PT_RotationBoostBonus,
	}

	public PowerupType mType;
	public AudioClip mTouchSound;

	// Rotation boost bonuses float at this height, above the buildings.
	const float SpecialSpawnHeight = 150.0f;

	/// <summary>
	/// Places pickups that skip the spawn manager's footprint search. Only the rotation boost bonus
	/// does: it goes above the given ground position. Returns false for all others, which the
	/// spawn manager places itself.
	/// </summary>
	public bool DoSpecialSpawn(Vector3 position)
	{
		if (mType != PowerupType.PT_RotationBoostBonus)
		{
			return false;
		}

		transform.position = new Vector3(position.x, SpecialSpawnHeight, position.z);
		return true;
	}

	void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if (player && player.NotifyTouchedPowerup(mType, mTouchSound))
		{
			Destroy(gameObject);
		}
	}
}
