// Stand-in for the outside servers the SDK and the game call: ObtaNo's registry
// (Registry.cs) and the studio's web backend (WebBackend.cs). Runs until stopped.
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		new Registry(Console.Out).Start();
		WebBackend.Start(args);
		Thread.Sleep(Timeout.Infinite);
	}
}
