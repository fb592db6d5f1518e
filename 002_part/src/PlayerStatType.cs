/// <summary>
/// The stats PlayerStats counts, per round and over the player's whole history. Objectives are
/// set over them.
/// </summary>
public enum PlayerStatType
{
	RoundsPlayed,
	SecondsPlayed,
	Score,
	CoinsCollected,
	Collisions,
	SpeedBoosts_Collected,
	JumpPowerupsUsed,
	RegionsCleared,
	SunsetsReached,
}
