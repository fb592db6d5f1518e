using UnityEngine;
using System.Text;

public class StoryMessages : MonoBehaviour 
{
	public string[] BuiltInMessages;
	
	
	// Use this for initialization
	void Start() 
	{
		
			
	}
	
	// Update is called once per frame
	void Update() 
	{
		
	}
				
	
	// return a random built-in message
	public string GetRandomMessage()
	{
		// Entries are keys into StringManager, so a key missing from the string table returns
		// null. Random.Range with int bounds excludes the upper bound, so every index is valid.
		return ( StringManager.GetString ( BuiltInMessages[ Random.Range( 0, BuiltInMessages.Length ) ] ) );
	}
}
