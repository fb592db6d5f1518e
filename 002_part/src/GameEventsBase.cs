/*
 * The event data model is a collection of named groups, each an ordered list of events derived
 * from GameEventBase. Alongside it are serializable helpers for vectors and object links, and a
 * save wrapper. The collection holds the static registry of event types the editor offers, the
 * operations the editor uses to create, move and delete groups and events, and the lookups the
 * runtime manager uses to find them. GameEventsSaveData implements ISerializable and stores the
 * collection under the single key "events_collection".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class GameEventsCollection
{
    [NonSerialized]
    public static Type[]        allEventTypes = null;
    public List<GameEventGroup> eventGroups = new List<GameEventGroup>();

    void OnEnable()
    {
    }  

    /// <summary>
    /// Builds the registry only on the first call. The array order is the order of the Add Event
    /// buttons in the editor.
    /// </summary>
    public static void InitializeEventTypes()
    {
        if (allEventTypes == null)
        {
            allEventTypes = new Type[]
            {               
                typeof(GE_CameraShake),
                typeof(GE_Destroy),
                typeof(GE_Delay),
                typeof(GE_DropObject),
                typeof(GE_ExecuteEvent),
                typeof(GE_PlayAudio),
                typeof(GE_ScreenFade),
                typeof(GE_Shockwave),
                typeof(GE_MoveObject),
                typeof(GE_Spawn),
            };
        }
    }

    public GameEventBase CreateEvent(Type type, GameEventGroup selectedGroup)
    {
        // Needs a public parameterless constructor on the type. The new event is appended at the
        // end of the group.
        GameEventBase theBase = (GameEventBase)Activator.CreateInstance(type);
        selectedGroup.events.Add(theBase);
        return theBase;
    }

    /// <summary>
    /// When the checks fail, an error is logged and nothing is moved. For moves inside one group,
    /// the target index counts positions after the event has been removed.
    /// </summary>
    public void RelocateEvent(GameEventBase theEvent, GameEventGroup sourceGroup, GameEventGroup targetGroup, int targetIndex)
    {
        // For a move within one group, the list shrinks by one before insertion. With three events
        // the valid targets are 0–2, and with three events in a different target group they are
        // 0–3. A negative index or a null group is rejected.
        if (sourceGroup == null || targetGroup == null || targetIndex < 0
            || targetGroup.events.Count - (sourceGroup == targetGroup ? 1 : 0) < targetIndex)
        {
            Debug.Log("Error trying to relocate event");
            return;
        }

        sourceGroup.events.Remove(theEvent);
        targetGroup.events.Insert(targetIndex, theEvent);
    }

    /// <summary>
    /// Names need not be unique. FindGroup returns the first group with a matching name.
    /// </summary>
    public void CreateEventGroup(string name)
    {
        GameEventGroup newGroup = new GameEventGroup();
        if (newGroup != null)
        {
            newGroup.groupName = name;
            this.eventGroups.Add(newGroup);
        }
        else
        {
            Debug.LogError("CreateEventGroup failed for some reason!");
        }
    }

    public void DeleteEventGroup(GameEventGroup theGroup)
    {
        this.eventGroups.Remove(theGroup);
        // Remove drops only the first occurrence, and TrimExcess then shrinks the list's spare
        // capacity.
        this.eventGroups.TrimExcess();
    }

    public void DeleteEvent(GameEventGroup theGroup, GameEventBase theEvent)
    {
        theGroup.events.Remove(theEvent);
        theGroup.events.TrimExcess();
    }

    public static GameEventsCollection CreateContainerInstance()
    {
        GameEventsCollection newContainer = new GameEventsCollection();        
        newContainer.CreateEventGroup("Unnamed Group");

        return newContainer;
    }

    /// <summary>
    /// Uses an exact, case-sensitive name match in list order. Returns null if nothing matches.
    /// </summary>
    public GameEventGroup FindGroup(string groupID)
    {
        foreach (GameEventGroup group in eventGroups)
        {
            if (groupID == group.groupName)
            {
                return group;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first event in the named group whose eventID matches. Returns null if either the
    /// group or the event is missing.
    /// </summary>
    public GameEventBase FindEvent(string groupID, string eventID)
    {
        GameEventGroup theGroup = FindGroup(groupID);

        if (theGroup != null)
        {
            foreach (GameEventBase eventObj in theGroup.events)
            {
                if (eventObj.eventID == eventID)
                {
                    return eventObj;
                }
            }
        }

        return null;
    }

    public void LogCollectionOutline()
    {
        Debug.Log("==============================");
        Debug.Log("BEGIN GameEventsCollection Log: ");
        foreach (GameEventGroup group in eventGroups)
        {
            Debug.Log("Group Name: " + group.groupName);
            foreach (GameEventBase eventObj in group.events)
            {
                Debug.Log("      Event: " + eventObj.GetLabel());
            }
        }
    }
}

[System.Serializable]
public class GameEventGroup
{
    /// <summary>
    /// When written as XML, the name is stored as an attribute of the group element.
    /// </summary>
    [XmlAttribute("groupName")]
    public string groupName = string.Empty;

    public List<GameEventBase> events = new List<GameEventBase>();
}

[System.Serializable]
public class GameEventBase
{
    [XmlAttribute("eventID")]
    public string eventID = string.Empty;

    /// <summary>
    /// Resolves a link to a scene object at call time. None returns null without logging.
    /// NamedObject returns null when GameObject.Find finds no active object with that name.
    /// </summary>
    public static GameObject FindObjectFromLink(GameObjectLink link)
    {
        switch (link.type)
        {
            case GameObjectType.MainCamera:
                {
                    return Camera.main.gameObject;
                }
            case GameObjectType.Player:
                {
                    return GameState.Instance().mPlayer.gameObject;
                }
            case GameObjectType.NamedObject:
                {
                    return GameObject.Find(link.optionalObjectName);
                }
            default:
                if(link.type != GameObjectType.None)
                    Debug.LogError("Couldn't find object from link!");
                break;
        };

        return null;
    }

    /// <summary>
    /// Produces, for example, "boom (GE_Shockwave)" for an event with ID "boom".
    /// </summary>
    public virtual string GetLabel()
    {
        return eventID + " (" + this.GetType().ToString() + ")";
    }

    /// <summary>
    /// The editor calls this only when the event becomes the selection.
    /// </summary>
    public virtual void OnGUI_Selected()
    {
    }

    /// <summary>
    /// Draws the ID field. Subclasses that override this can call it to keep that field.
    /// </summary>
    public virtual void OnGUI()
    {
        GUILayout.Box("Base Event Parameters:", GUILayout.ExpandWidth(true));
        GUILayout.BeginHorizontal();
            GUILayout.Label("Event ID:");
            eventID = GUILayout.TextField(eventID);
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// The base does nothing but wait one frame. The runtime manager runs overrides as coroutines.
    /// </summary>
    public virtual IEnumerator Execute()
    {
        yield return null;
    }

}

[System.Serializable]
public class Vector3Serialized
{
    [XmlAttribute("x")]
    public float x;
    [XmlAttribute("y")]
    public float y;
    [XmlAttribute("z")]
    public float z;

    public Vector3 ToVector()
    {
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// target must have at least three elements.
    /// </summary>
    public static void ToStrings(Vector3Serialized source, string[] target)
    {
        target[0] = source.x.ToString();
        target[1] = source.y.ToString();
        target[2] = source.z.ToString();
    }

}

[System.Serializable]
public class GameObjectLink
{    
    [XmlAttribute("type")]
    public GameObjectType type;

    [XmlAttribute("optionalObjectName")]
    public string optionalObjectName = string.Empty;

    /// <summary>
    /// Lets links be built in code. The empty constructor below serves serializers that need one.
    /// </summary>
    public GameObjectLink(GameObjectType Type, string Name)
    {
        this.type = Type;
        this.optionalObjectName = Name;
    }

    public GameObjectLink()
    {
    }
}

[System.Serializable]
public class GameEventsSaveData : ISerializable
{
    public GameEventsCollection mEventsCollection;

    public GameEventsSaveData()
    {
    }

    /// <summary>
    /// The deserialization constructor for the ISerializable pattern. Its key must match the one
    /// written in GetObjectData.
    /// </summary>
    public GameEventsSaveData(SerializationInfo info, StreamingContext ctxt)
    {
        mEventsCollection = (GameEventsCollection)info.GetValue("events_collection", typeof(GameEventsCollection));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("events_collection", mEventsCollection, typeof(GameEventsCollection));
    }
}
