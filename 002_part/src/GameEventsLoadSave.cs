/*
 * Writes and reads GameEventsSaveData under the project's Assets/Resources/EventCollections
 * folder, as XML or as BinaryFormatter bytes. Save picks the format by its flag and appends .xml
 * or .bytes. Load does the same in the editor, but in a player build it reads the bytes of a
 * TextAsset resource found by name alone. Both XML paths give the serializer
 * GameEventsCollection.allEventTypes as extra known types, which is why Load calls
 * InitializeEventTypes first.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;


public class GameEventsLoadSave
{
	public static void Save(string filename, GameEventsSaveData data, GameEventEditor editorInstance, bool saveXML = true)
	{
		string path = "./Assets/Resources/EventCollections/"+filename;
		if(saveXML){
			SaveXML(data, path+".xml");
		} else {
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new VersionDeserializationBinder();	
	
			// Serializing into memory first means a failure is only logged. The existing .bytes
			// file stays untouched, because FileMode.Create, which truncates it, is used only
			// after this trial pass succeeds.
			MemoryStream ms = new MemoryStream();
			bool serializationWorked = true;
			try
			{ 
				bf.Serialize(ms, data);
			} 
			catch (System.Exception exception)
			{
				Debug.LogError("Error saving File. Message: "+exception.Message);
				serializationWorked = false;
			}
	
			if(serializationWorked){

				System.IO.Stream theFile = File.Open(path+".bytes", FileMode.Create);

				if(theFile == null){
					Debug.LogError("Error: Couldn't open file for create: " + filename);
					return;
				}
				try
				{
					bf.Serialize(theFile, data);
				}
				finally
				{
					theFile.Close();
				}
			}
		}
	}

	static void SaveXML(GameEventsSaveData data, string path)
	{
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GameEventsSaveData), GameEventsCollection.allEventTypes);
		
		System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
		try
		{
			serializer.Serialize(stream, data);
		}
		finally
		{
			stream.Close();
		}
	}

	
	public static GameEventsSaveData Load(string filename, bool loadXML)
	{
		System.IO.Stream theFile = null;
		
		GameEventsCollection.InitializeEventTypes();

		// Only the editor path uses this extension; Resources.Load takes the name without one.
		string fileExtension = (loadXML)?".xml":".bytes";
		
		if(Application.isEditor){

			theFile = File.Open("./Assets/Resources/EventCollections/"+filename + fileExtension, FileMode.Open);

		}else{
			TextAsset file = (TextAsset)Resources.Load("EventCollections/"+filename);
			if(!file){
				Debug.LogError("Couldn't load resource: " + filename);
				return null;
			}
			theFile = new MemoryStream(file.bytes);
		}
		
		if(theFile != null)
		{
			GameEventsSaveData gameData;
			try
			{
				if(loadXML){
					gameData = LoadXML(theFile);
				} else {
					BinaryFormatter bf= new BinaryFormatter();
					bf.Binder = new VersionDeserializationBinder(); 
					gameData = (GameEventsSaveData)bf.Deserialize(theFile);			
				}
			}
			finally
			{
				// Closed even if deserialization throws; the exception still reaches the caller,
				// so a parse failure does not become a null result.
				theFile.Close();
			}
			return gameData;
		}
		
		Debug.LogError("Could not open filename: " +filename);				
		return null;
	}


	public static GameEventsSaveData LoadXML(System.IO.Stream stream){
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GameEventsSaveData), GameEventsCollection.allEventTypes);
		return serializer.Deserialize(stream) as GameEventsSaveData;
	}
}

public sealed class VersionDeserializationBinder : SerializationBinder 
{ 
	public override System.Type BindToType(string assemblyName, string typeName)
	{ 
		if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) 
		{ 
			System.Type typeToDeserialize = null; 

			// The assembly name recorded in the stream is replaced with the running assembly's, so
			// data written by a differently versioned build still binds to the current types of
			// the same name.
			assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName; 
			typeToDeserialize = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)); 

			return typeToDeserialize; 
		} 

		return null; 
	}
}
