using System;

/// <summary>
/// One player's progress: level, stats and objectives, and the abilities in its slots. PlayerStats
/// reads and changes it, and saves it.
/// </summary>
public class PlayerCurrentStats
{
	public int Level = 1;
	public bool mPendingLevelup;

	// Indexed by PlayerStatType: totals over every round, over the rounds since the level began
	// (or, at the top level, since the day began), and for this round.
	public int[] mLifetimeStats = new int[Enum.GetValues(typeof(PlayerStatType)).Length];
	public int[] mLevelStats = new int[Enum.GetValues(typeof(PlayerStatType)).Length];
	public int[] mRoundStats = new int[Enum.GetValues(typeof(PlayerStatType)).Length];

	// Indexed like the current objectives: done at this level (kept), and done in this round.
	public bool[] mCompletedObjectives = new bool[PlayerStats.MaxObjectives];
	public bool[] mThisRoundCompletedObjectives = new bool[PlayerStats.MaxObjectives];

	// Indexes into PlayerStats.mAbilityDefs; -1 is an empty slot.
	public int[] mAssignedAbilities = new int[] { -1, -1, -1 };

	// The date seed (GameState.GetDateSeed) of the day the daily challenge was set.
	public int mDailyChallengeDay = -1;
}
