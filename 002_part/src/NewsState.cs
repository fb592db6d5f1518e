/// <summary>
/// How a news request stands: waiting first, then retrieved or failed.
/// </summary>
public enum NewsState
{
	Waiting = 0,
	Retreived,
	Failed,
}
