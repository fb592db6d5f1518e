/*
 * Spawns a copy of a library asset as a game event, optionally placed relative to a scene object.
 * Execute looks up the asset by ID, computes a position and rotation, instantiates the copy, and
 * registers it with the game state as a temporary object. It then optionally renames the copy,
 * parents it and schedules its destruction. SpawnableObjectReference holds only the asset ID that
 * the editor GUI edits, and OnDeserialize keeps the name field non-null after loading.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using UnityEngine;

[System.Serializable()]
public class SpawnableObjectReference 
{
	[XmlAttribute("objectID")]
	public string objectID;
}

[System.Serializable()]
public class GE_Spawn : GameEventBase 
{
	public Vector3Serialized offset = new Vector3Serialized();

	[XmlAttribute("attachToRelativeObj")]
	public bool attachToRelativeObj = true;

	public SpawnableObjectReference spawnObjRef = new SpawnableObjectReference();
	public GameObjectLink relativeToObj = new GameObjectLink();


	[XmlAttribute("spawnedObjectName")]
	public string spawnedObjectName = String.Empty;


	[XmlAttribute("lifetime")]
	public float lifetime = 30.0f;

	public override IEnumerator Execute()
	{
		GameObject relativeTo = FindObjectFromLink(relativeToObj);
		
		GameObject refObj = 
			GameState.Instance().mAssetLibrary.FindGameObject(spawnObjRef.objectID);
		if(refObj == null) {
			Debug.LogError("Couldn't find ref object: "+spawnObjRef.objectID);
			yield break;
		}
		
		Vector3 offsetV3 = offset.ToVector();
		
		// Without a relative object, the offset is used as an absolute world position and the
		// rotation stays identity, so the prefab's own rotation is not applied.
		Vector3 position = offsetV3;
		Quaternion rotation = Quaternion.identity;
		
		if(relativeTo)
		{
			// TransformDirection rotates the offset but ignores scale. Example: a relative object
			// at (10,0,0) turned 90° about Y with offset (0,0,1) spawns at (11,0,0).
			rotation = (relativeTo.transform.rotation * refObj.transform.rotation);
			position = (relativeTo.transform.position + 
				relativeTo.transform.TransformDirection(offsetV3));
		}
		
		if(refObj) {
			GameObject copy = (GameObject)GameObject.Instantiate(refObj, 
				position,rotation);
			if(copy) {
				GameState.Instance().RegisterTempObject(copy);
				if(spawnedObjectName != String.Empty) {
					copy.name = spawnedObjectName;
				}
				if(attachToRelativeObj && relativeTo)
				{
					copy.transform.parent = relativeTo.transform;
				}
				// A zero or negative lifetime schedules no destruction; the editor label suggests
				// -1 for this.
				if(lifetime > 0.0f) {
					GameObject.Destroy(copy, lifetime);
				}
			} else {
				Debug.LogError("Couldn't spawn copy of object from GE_Spawn");
				yield return null;
			}
		}
	}
	
	[System.Runtime.Serialization.OnDeserialized]
	void OnDeserialize(System.Runtime.Serialization.StreamingContext sc)
	{
		// Runs after the fields are read: a name saved as null is normalized, which keeps the
		// String.Empty checks working.
		if(spawnedObjectName == null)
		{
			spawnedObjectName = String.Empty;
		}
	}
	
	public override void OnGUI () {
		base.OnGUI ();
		GUILayout.Box("Spawn Parameters:", GUILayout.ExpandWidth(true));
		GameEventEditor.DoGUIObjectRef("Prefab To Spawn: ", ref spawnObjRef);
		GameEventEditor.DoGUIVector("Offset: ", ref offset);
		// Returning early hides every field below, including the name and lifetime, for that GUI
		// pass.
		if(relativeToObj == null) {
			Debug.Log("relativeToObj is null?!");
			return;
		}
		GameEventEditor.DoGUIGameObjectLink("Relative To Object:", ref relativeToObj);
		GameEventEditor.DoGUIBool("Attach To Relative Object", ref attachToRelativeObj);
		GameEventEditor.DoGUIString("Spawned Object Name: ", ref spawnedObjectName);
		GameEventEditor.DoGUIFloat("Object Lifetime: (-1 for infinite)", ref lifetime);
	}
}
