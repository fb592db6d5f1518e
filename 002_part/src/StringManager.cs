/*
 * Loads the "Strings" TextAsset from Resources and parses it as XML. It then fills a static
 * name-to-text dictionary from every string element under the first resources element. GetString
 * answers lookups from that dictionary and returns null for unknown names. LoadStrings must run
 * before GetString, since the dictionary is only created there.
 */
using UnityEngine;
using System.Collections.Generic;

public class StringManager : MonoBehaviour
{
	static Dictionary<string, string> stringDict;

	// Use this for initialization
	public StringManager()
	{
	}

	public static void LoadStrings()
	{
		TextAsset ta = (TextAsset)Resources.Load("Strings", typeof(TextAsset));

		// A missing asset leaves the dictionary as it was, which is null if nothing loaded before.
		if ( ta )
		{
			XMLParser parser = new XMLParser();
			XMLNode document = parser.Parse( ta.text );
			XMLNode resourcesNode = (XMLNode)document.GetNodeList( "resources" )[0];

			XMLNodeList stringsList = resourcesNode.GetNodeList( "string" );
			stringDict = new Dictionary<string, string>( stringsList.Count );
			foreach( XMLNode stringNode in stringsList )
			{
				string name = (string)stringNode["@name"];
				string val = (string)stringNode["_text"];

				// When a name repeats, the first value is kept and the later one only logs an
				// error.
				if( stringDict.ContainsKey( name ) )
				{
					Debug.LogError( "Found the same string name twice: " + name );
				}
				else
				{
					stringDict.Add( name, val );
				}
			}
		}
	}

	public static string GetString( string key )
	{
		if ( !stringDict.ContainsKey ( key ) )
			return null;
		
		return stringDict [ key ];
	}
}
