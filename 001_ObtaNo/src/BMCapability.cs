/// <summary>
/// A phone's features, each a bit index into the flags it sends with setCapabilities.
/// </summary>
public enum BMCapability
{
}
