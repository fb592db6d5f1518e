// Part of the stand-ins for ObtaNo's registry and phone: reads the TCP frames both
// speak, an int32 length and the payload.
using System.IO;
using ObtaNo.IO;

static class Frames
{
	/// <summary>One length-prefixed frame, or null when the link ends (or sends a zero length).</summary>
	public static byte[] Read(Stream stream)
	{
		byte[] header = ReadExactly(stream, 4);
		if (header == null) { return null; }
		int length = new BMStream(header).ReadInt();
		return length <= 0 ? null : ReadExactly(stream, length);
	}

	static byte[] ReadExactly(Stream stream, int count)
	{
		byte[] data = new byte[count];
		int read = 0;
		while (read < count)
		{
			int n = stream.Read(data, read, count - read);
			if (n <= 0) { return null; }
			read += n;
		}
		return data;
	}
}
