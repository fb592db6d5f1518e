/*
 * A shake notification with no data; its wire form is a single int 0, which ReadExternal reads and
 * discards.
 */
using ObtaNo.IO;
using UnityEngine;

public class BMShake : BMExternalisable {
 
	public BMShake() {}

    public void WriteExternal(BMStream output) {  
        output.WriteInt(0);
    }
    public void ReadExternal(BMStream input) {
		Debug.Log ("GOT A SHAKE... NOW WHAT");
        int temp = input.ReadInt();
    }
	public override string ToString() {
		return "BMSHake";
	}
}
