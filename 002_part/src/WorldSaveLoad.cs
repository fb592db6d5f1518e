/*
 * Writes world save data with a BinaryFormatter to a file under Assets/Resources/Worlds and reads
 * it back through Resources.Load as a TextAsset from the same folder; both directions give the
 * formatter a VersionDeserializationBinder.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ObtaNo;

public class WorldSaveLoad
{
    public WorldSaveLoad ()
    {

    }

    public static void Save (string filename, WorldSaveData data) 
    {
        string gameSaveFilename = "./Assets/Resources/Worlds/" + filename;
        // FileMode.Create replaces any existing file of that name, and the finally block closes it
        // even if serialization throws.
        System.IO.Stream file = System.IO.File.Open(gameSaveFilename, FileMode.Create);          
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new VersionDeserializationBinder();
        try
        {
            bf.Serialize(file, data);           
        }
        finally
        {
            file.Close();
        }
    }

    public static WorldSaveData Load(string filename)
    {
        Stream streamIn = null;

        TextAsset saveFile = (TextAsset)Resources.Load("Worlds/" + filename);
        // A missing resource logs an error and returns null, so callers must handle null.
        if(!saveFile)
        {
            Debug.LogError("Couldn't load resource: " + filename);
            return null;
        }
        streamIn = new MemoryStream(saveFile.bytes);

        WorldSaveData data = new WorldSaveData();

        if(streamIn != null)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new VersionDeserializationBinder();
            data =  (WorldSaveData) bf.Deserialize(streamIn);
        
            streamIn.Close();    
            return data;  
        }
        else
        {
            Debug.LogError ("Could not open filename: " + filename);
            return null;
        }
    }
}
