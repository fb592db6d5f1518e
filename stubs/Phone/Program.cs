// Stand-in for a phone running the ObtaNo controller app (Phone.cs): Phone [port] [name]; each line typed
// is sent (see Phone.cs); the end of input closes it.
using System;

public static class Program
{
	public static void Main(string[] args)
	{
		Phone phone = new Phone(args.Length > 0 ? int.Parse(args[0]) : 9100, args.Length > 1 ? args[1] : "Phone", Console.Out);
		phone.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			phone.Type(line);
		}
		phone.Close();
	}
}
