using System;

/// <summary>
/// Reach mValue of a stat: within one round, or (mIsLifetimeTotal) added up over the rounds
/// played since the level began.
/// </summary>
[Serializable]
public class PlayerObjective
{
	public PlayerStatType mType;
	public int mValue;
	public bool mIsLifetimeTotal;
}
