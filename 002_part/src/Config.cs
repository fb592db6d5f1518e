/*
 * Reads settings from PlayerPrefs, keyed by each Property's enum name, and falls back to the
 * defaults built in the static constructor. The boxed type of each default also fixes which T a
 * caller may request, so Get<float> on an int property logs an error and returns 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class Config 
{
    public enum Property
    {
		OscMsgPrefix,
        OscInputEnabled,
		OscHost,
		OscListenerPort,
		OscBroadcastPort,
        ObtaNoEnabled,
		InitialLifeCount,
    }

	/// <summary>
	/// Each value's boxed type must be one of the four that Get handles (string, int, float, bool),
	/// or reads fail.
	/// </summary>
	static Dictionary<Property, object> defaultValues;

	static Config ()
	{
		defaultValues = new Dictionary<Property, object>
		{
			{ Property.OscMsgPrefix, "/digitalInput" },
			{ Property.OscInputEnabled, false },
			{ Property.OscHost, "127.0.0.1" },
			{ Property.OscListenerPort, 3200 },
			{ Property.OscBroadcastPort, 57313 },
			{ Property.ObtaNoEnabled, false },
			{ Property.InitialLifeCount, 3 },
		};
	}

    public static T Get<T>(Property property)
    {
		if(defaultValues[property] == null)
		{
			Debug.LogError("Default value for property '"+property+"' doesn't exist");
			return default(T);
		}
		// For example, Get<string>(Property.OscListenerPort) stops here because the default is a
		// boxed int.
		if(!(defaultValues[property] is T))
		{
			Debug.LogError("Property '"+property+"' is '"+defaultValues[property].GetType()+"', you tried to get '"+typeof(T)+"'");
			return default(T);
		}

		object value = null;

		if(typeof(T) == typeof(string))
		{
			value = PlayerPrefs.GetString(property.ToString(), (string) defaultValues[property]);
		}
        // Int32 is the same type as int, so Get<int> takes this branch.
        if(typeof(T) == typeof(Int32))
        {
			value = PlayerPrefs.GetInt(property.ToString(), (int) defaultValues[property]);
        }
        if(typeof(T) == typeof(float))
        {
			value = PlayerPrefs.GetFloat(property.ToString(), (float) defaultValues[property]);
        }
        if(typeof(T) == typeof(bool))
        {
			// PlayerPrefs has no bool, so bools are stored as 1 or 0. Any stored int other than 1
			// reads as false.
			value = PlayerPrefs.GetInt(property.ToString(), ((bool)defaultValues[property]) ? 1 : 0) == 1;
        }

		// value stays null only when T is none of string, int, float or bool.
		if(value != null)
		{
			return (T) value;
		}

		Debug.LogError("Type "+typeof(T)+" not available");
		return default(T);
    }
}
