/*
 * Wraps one string so it can be written to and read from a BMStream with WriteUTF and ReadUTF.
 */
using ObtaNo.IO;

public class StringLiteral : BMExternalisable {
	
	public string value;

	public StringLiteral() {}
	
	public StringLiteral(string value) : this() {
		this.value = value;
	}

	public void WriteExternal (BMStream output)
	{
		output.WriteUTF(value);
	}

	public void ReadExternal (BMStream input)
	{
		this.value = input.ReadUTF();
	}

	public override string ToString ()
	{
		return "StringLiteral: " + value;
	}
}
