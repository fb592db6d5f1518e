/*
 * One slice of a larger byte set, serialized so a receiver can place it: setId names the set,
 * startByte is the slice's offset, chunkSize is its length and totalSize is the whole set's
 * length.
 */
using ObtaNo.IO;

public class BMByteChunk : BMExternalisable {
	
	int startByte;
	int chunkSize;
	int totalSize;
	
	string setId;
	byte[] bytes;

    public BMByteChunk() {}

    public BMByteChunk(string setId, int startByte, int chunkSize, int totalBytes, byte[] bytes)
    : this()
    {
        this.setId = setId;
        this.bytes = bytes;
        this.startByte = startByte;
        this.totalSize = totalBytes;
        this.chunkSize = chunkSize;
    }
	
	/// <summary>
	/// The field order here must match ReadExternal exactly: the UTF id, then three ints, then the
	/// bytes.
	/// </summary>
	public void WriteExternal(BMStream output) {  
        output.WriteUTF(setId);
        output.WriteInt(startByte);
        output.WriteInt(chunkSize); 
        output.WriteInt(totalSize); 
        output.WriteBytes(bytes); 
    }
    public void ReadExternal(BMStream input) {
        setId = input.ReadUTF();
        startByte = input.ReadInt();
        chunkSize = input.ReadInt();
        totalSize = input.ReadInt();
        // The buffer is sized from the received chunkSize and filled one unsigned byte at a time,
        // so Bytes.Length equals chunkSize afterwards.
        bytes = new byte[chunkSize];
        for (int i = 0; i < chunkSize; i++) {
            bytes[i] = (byte)input.ReadUnsignedByte();
        }
    }

	public string SetId { get { return setId; } }
	public int StartByte { get { return startByte; } }
	public int TotalSize { get { return totalSize; } }
	public byte[] Bytes { get { return bytes; } }
	
	public override string ToString() {
		return "ByteChunk: " + setId + " " + startByte + " " + chunkSize + " " + totalSize;
	}
}
