using UnityEngine;
using System;

/// <summary>
/// The progression rules, on the Player: counts the stats, checks the objectives of the player's
/// level, levels up and unlocks items, keeps the ability slots and saves it all with SaveGame.
/// Level n (1-based) is mLevelDefs[n-1]; past the last one the player is at the top level, where
/// a daily challenge earns a score multiplier for the rest of the day.
/// </summary>
public class PlayerStats : MonoBehaviour
{
	public const int MaxObjectives = 3;

	public PlayerLevelDefinition[] mLevelDefs = new PlayerLevelDefinition[]
	{
		new PlayerLevelDefinition
		{
			mItemUnlock = ItemID.ITEM_NONE,
			mObjectives = new PlayerObjective[]
			{
				new PlayerObjective { mType = PlayerStatType.RoundsPlayed, mValue = 2, mIsLifetimeTotal = true },
				new PlayerObjective { mType = PlayerStatType.CoinsCollected, mValue = 5 },
				new PlayerObjective { mType = PlayerStatType.RegionsCleared, mValue = 1 },
			}
		},
		new PlayerLevelDefinition
		{
			mItemUnlock = ItemID.ITEM_NONE,
			mObjectives = new PlayerObjective[]
			{
				new PlayerObjective { mType = PlayerStatType.CoinsCollected, mValue = 10 },
				new PlayerObjective { mType = PlayerStatType.JumpPowerupsUsed, mValue = 2, mIsLifetimeTotal = true },
				new PlayerObjective { mType = PlayerStatType.SpeedBoosts_Collected, mValue = 3, mIsLifetimeTotal = true },
			}
		},
		new PlayerLevelDefinition
		{
			mItemUnlock = ItemID.Ability_Magnet,
			mObjectives = new PlayerObjective[]
			{
				new PlayerObjective { mType = PlayerStatType.RegionsCleared, mValue = 2 },
				new PlayerObjective { mType = PlayerStatType.Score, mValue = 10000 },
				new PlayerObjective { mType = PlayerStatType.CoinsCollected, mValue = 50, mIsLifetimeTotal = true },
			}
		},
		new PlayerLevelDefinition
		{
			mItemUnlock = ItemID.ITEM_NONE,
			mObjectives = new PlayerObjective[]
			{
				new PlayerObjective { mType = PlayerStatType.SecondsPlayed, mValue = 300, mIsLifetimeTotal = true },
				new PlayerObjective { mType = PlayerStatType.CoinsCollected, mValue = 20 },
				new PlayerObjective { mType = PlayerStatType.JumpPowerupsUsed, mValue = 3 },
			}
		},
		new PlayerLevelDefinition
		{
			mItemUnlock = ItemID.Ability_JumpMaster,
			mObjectives = new PlayerObjective[]
			{
				new PlayerObjective { mType = PlayerStatType.RegionsCleared, mValue = 3 },
				new PlayerObjective { mType = PlayerStatType.Score, mValue = 50000 },
				new PlayerObjective { mType = PlayerStatType.SunsetsReached, mValue = 1, mIsLifetimeTotal = true },
			}
		},
	};

	// The top level's daily challenge: one of these a day, picked by the date seed.
	public PlayerObjective[] mDailyObjectives = new PlayerObjective[]
	{
		new PlayerObjective { mType = PlayerStatType.CoinsCollected, mValue = 30 },
		new PlayerObjective { mType = PlayerStatType.RegionsCleared, mValue = 4 },
		new PlayerObjective { mType = PlayerStatType.Score, mValue = 100000 },
		new PlayerObjective { mType = PlayerStatType.JumpPowerupsUsed, mValue = 3 },
		new PlayerObjective { mType = PlayerStatType.SpeedBoosts_Collected, mValue = 4 },
	};
	public float mDailyChallengeBonus = 0.05f;

	public ItemUnlock[] mItemUnlocks = new ItemUnlock[]
	{
		new ItemUnlock { mItem = ItemID.Ability_Magnet, mItemName = "Magnet", mItemDesc = "A new ability: pickups are caught from twice as far away. Put it in a slot to use it." },
		new ItemUnlock { mItem = ItemID.Ability_JumpMaster, mItemName = "Jump Master", mItemDesc = "A new ability: carry up to five jumps at once. Put it in a slot to use it." },
	};

	public PlayerAbilityDefinition[] mAbilityDefs = new PlayerAbilityDefinition[]
	{
		new PlayerAbilityDefinition { Item = ItemID.Ability_Magnet, Description = "Pickups are caught from twice as far away." },
		new PlayerAbilityDefinition { Item = ItemID.Ability_JumpMaster, Description = "Carry up to five jumps at once." },
		new PlayerAbilityDefinition { Item = ItemID.Undefined, Description = string.Empty },
		new PlayerAbilityDefinition { Item = ItemID.Undefined, Description = string.Empty },
		new PlayerAbilityDefinition { Item = ItemID.Undefined, Description = string.Empty },
		new PlayerAbilityDefinition { Item = ItemID.Undefined, Description = string.Empty },
	};

	/// <summary>
	/// Reads the saved progress into stats.
	/// </summary>
	public void InitializeStats(PlayerCurrentStats stats)
	{
		Serialize(stats, false);
		UpdateDailyChallenge(stats);
	}

	public void SaveToDisk(PlayerCurrentStats stats)
	{
		Serialize(stats, true);
		SaveGame.Save();
	}

	void Serialize(PlayerCurrentStats stats, bool save)
	{
		SaveGame.SerializeItem(ref stats.Level, "stats_level", save, 1);
		foreach (PlayerStatType type in Enum.GetValues(typeof(PlayerStatType)))
		{
			SaveGame.SerializeItem(ref stats.mLifetimeStats[(int)type], "stats_total_" + type, save, 0);
			SaveGame.SerializeItem(ref stats.mLevelStats[(int)type], "stats_level_" + type, save, 0);
		}
		for (int i = 0; i < MaxObjectives; ++i)
		{
			int completed = stats.mCompletedObjectives[i] ? 1 : 0;
			SaveGame.SerializeItem(ref completed, "stats_objective_" + i, save, 0);
			stats.mCompletedObjectives[i] = completed == 1;
		}
		for (int i = 0; i < stats.mAssignedAbilities.Length; ++i)
		{
			SaveGame.SerializeItem(ref stats.mAssignedAbilities[i], "stats_ability_slot_" + i, save, -1);
		}
		SaveGame.SerializeItem(ref stats.mDailyChallengeDay, "stats_daily_day", save, -1);
	}

	public void ResetRound(PlayerCurrentStats stats)
	{
		Array.Clear(stats.mRoundStats, 0, stats.mRoundStats.Length);
		Array.Clear(stats.mThisRoundCompletedObjectives, 0, MaxObjectives);
		UpdateDailyChallenge(stats);
	}

	/// <summary>
	/// At the top level, a new day brings a new challenge: its progress starts again.
	/// </summary>
	void UpdateDailyChallenge(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats) && stats.mDailyChallengeDay != GameState.GetDateSeed())
		{
			stats.mDailyChallengeDay = GameState.GetDateSeed();
			Array.Clear(stats.mLevelStats, 0, stats.mLevelStats.Length);
			Array.Clear(stats.mCompletedObjectives, 0, MaxObjectives);
		}
	}

	/// <summary>
	/// Adds amount to the stat, and completes the objectives that this reaches.
	/// </summary>
	public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int amount)
	{
		stats.mLifetimeStats[(int)type] += amount;
		stats.mLevelStats[(int)type] += amount;
		stats.mRoundStats[(int)type] += amount;

		PlayerObjective[] objectives = GetCurrentObjectives(stats);
		for (int i = 0; i < objectives.Length; ++i)
		{
			int progress;
			bool isComplete;
			GetObjectiveProgress(stats, objectives[i], i, out progress, out isComplete);
			if (!isComplete && progress >= objectives[i].mValue)
			{
				CompleteObjective(stats, i);
			}
		}
	}

	void CompleteObjective(PlayerCurrentStats stats, int index)
	{
		stats.mCompletedObjectives[index] = true;
		stats.mThisRoundCompletedObjectives[index] = true;
		GetComponent<RaceTheSunHUD>().NotifyCompletedObjective();
	}

	/// <summary>
	/// Completes every objective of the current level, so the level goes up when the round ends.
	/// </summary>
	public void ForceLevelUp(PlayerCurrentStats stats)
	{
		PlayerObjective[] objectives = GetCurrentObjectives(stats);
		for (int i = 0; i < objectives.Length; ++i)
		{
			if (!stats.mCompletedObjectives[i])
			{
				CompleteObjective(stats, i);
			}
		}
	}

	/// <summary>
	/// The stat's total over every round played.
	/// </summary>
	public int GetStat(PlayerCurrentStats stats, PlayerStatType type)
	{
		return stats.mLifetimeStats[(int)type];
	}

	public PlayerObjective[] GetCurrentObjectives(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats))
		{
			return new PlayerObjective[] { mDailyObjectives[GameState.GetDateSeed() % mDailyObjectives.Length] };
		}
		return mLevelDefs[stats.Level - 1].mObjectives;
	}

	/// <summary>
	/// Progress is the stat within this round, or for a lifetime objective its total since the level
	/// (at the top level: the day) began. Completed objectives stay completed.
	/// </summary>
	public void GetObjectiveProgress(PlayerCurrentStats stats, PlayerObjective objective, int index, out int progress, out bool isComplete)
	{
		int[] counted = objective.mIsLifetimeTotal ? stats.mLevelStats : stats.mRoundStats;
		progress = counted[(int)objective.mType];
		isComplete = stats.mCompletedObjectives[index];
	}

	public static string GetObjectiveTypeDescr(PlayerObjective objective)
	{
		string text = string.Empty;
		switch (objective.mType)
		{
			case PlayerStatType.RoundsPlayed:
				text = "Play " + Count(objective.mValue, "round");
				break;
			case PlayerStatType.SecondsPlayed:
				text = "Fly for " + Count(objective.mValue, "second");
				break;
			case PlayerStatType.Score:
				text = "Score " + Count(objective.mValue, "point");
				break;
			case PlayerStatType.CoinsCollected:
				text = "Collect " + Count(objective.mValue, "tri");
				break;
			case PlayerStatType.Collisions:
				text = "Scrape " + Count(objective.mValue, "obstacle");
				break;
			case PlayerStatType.SpeedBoosts_Collected:
				text = "Collect " + Count(objective.mValue, "speed boost");
				break;
			case PlayerStatType.JumpPowerupsUsed:
				text = "Use " + Count(objective.mValue, "jump");
				break;
			case PlayerStatType.RegionsCleared:
				text = "Clear " + Count(objective.mValue, "region");
				break;
			case PlayerStatType.SunsetsReached:
				text = "Reach the sunset " + Count(objective.mValue, "time");
				break;
		}
		return text + (objective.mIsLifetimeTotal ? " in total" : " in one round");
	}

	// "1 region", "2 regions", "10,000 points".
	static string Count(int value, string thing)
	{
		return value.ToString("n0") + " " + thing + (value == 1 ? string.Empty : "s");
	}

	/// <summary>
	/// Sets mPendingLevelup when the round ended with every objective of the level done.
	/// </summary>
	public void DoEndRoundCheckLevelUp(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats))
		{
			stats.mPendingLevelup = false;
			return;
		}

		bool allComplete = true;
		PlayerObjective[] objectives = GetCurrentObjectives(stats);
		for (int i = 0; i < objectives.Length; ++i)
		{
			allComplete = allComplete && stats.mCompletedObjectives[i];
		}
		stats.mPendingLevelup = allComplete;
	}

	/// <summary>
	/// Moves to the next level, which unlocks the item of the level just completed; objectives and
	/// their counts start again.
	/// </summary>
	public void DoLevelup(PlayerCurrentStats stats)
	{
		stats.Level++;
		stats.mPendingLevelup = false;
		Array.Clear(stats.mLevelStats, 0, stats.mLevelStats.Length);
		Array.Clear(stats.mCompletedObjectives, 0, MaxObjectives);
		Array.Clear(stats.mThisRoundCompletedObjectives, 0, MaxObjectives);
		UpdateDailyChallenge(stats);
	}

	public bool IsMaxLevel(PlayerCurrentStats stats)
	{
		return stats.Level > mLevelDefs.Length;
	}

	/// <summary>
	/// The definition of the (0-based) level index.
	/// </summary>
	public PlayerLevelDefinition GetLevelDef(PlayerCurrentStats stats, int index)
	{
		return mLevelDefs[index];
	}

	/// <summary>
	/// Null at the top level, which has no more levels to reach.
	/// </summary>
	public PlayerLevelDefinition GetObjectiveInfoForCurrentLevel(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats))
		{
			return null;
		}
		return mLevelDefs[stats.Level - 1];
	}

	/// <summary>
	/// An item is unlocked once the level that gives it is completed.
	/// </summary>
	public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID item)
	{
		for (int i = 0; i < stats.Level - 1 && i < mLevelDefs.Length; ++i)
		{
			if (mLevelDefs[i].mItemUnlock == item)
			{
				return true;
			}
		}
		return false;
	}

	public ItemUnlock GetItemUnlock(ItemID item)
	{
		foreach (ItemUnlock unlock in mItemUnlocks)
		{
			if (unlock.mItem == item)
			{
				return unlock;
			}
		}
		return null;
	}

	public bool IsAbilityActive(PlayerCurrentStats stats, ItemID item)
	{
		foreach (int abilityIndex in stats.mAssignedAbilities)
		{
			if (abilityIndex != -1 && mAbilityDefs[abilityIndex].Item == item)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Puts the ability in the slot (taking it out of any other slot), or takes it out of its slot.
	/// The choice is saved at once.
	/// </summary>
	public void SetAbilityActive(PlayerCurrentStats stats, int abilityIndex, int slotIndex, bool active)
	{
		for (int i = 0; i < stats.mAssignedAbilities.Length; ++i)
		{
			if (stats.mAssignedAbilities[i] == abilityIndex)
			{
				stats.mAssignedAbilities[i] = -1;
			}
		}
		if (active)
		{
			stats.mAssignedAbilities[slotIndex] = abilityIndex;
		}
		SaveToDisk(stats);
	}

	/// <summary>
	/// 1, or 1 + mDailyChallengeBonus at the top level once today's challenge is done.
	/// </summary>
	public float GetScoreMultiplier(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats) && stats.mDailyChallengeDay == GameState.GetDateSeed() && stats.mCompletedObjectives[0])
		{
			return 1 + mDailyChallengeBonus;
		}
		return 1;
	}
}
