/*
 * Runs loaded events at runtime as coroutines on a singleton component. It looks up events in the
 * current collection by group name and event ID, either singly or as a whole group run in order.
 * LoadEventsCollection must succeed before ExecuteEvent or ExecuteEventGroup is called, because
 * both dereference eventCollection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameEventStateManager : MonoBehaviour
{
    private static GameEventStateManager m_Singleton = null;

    public GameEventsCollection eventCollection = null;

    public static GameEventStateManager Instance()
    {
        // Create Singleton When We First Talk to the State Machine
        if (m_Singleton == null)
        {
            GameObject moGameState = new GameObject("GameEventStateManager");
            m_Singleton = moGameState.AddComponent<GameEventStateManager>();

            // Unity objects convert to false when missing or destroyed, so this catches an
            // AddComponent that failed.
            if (!m_Singleton)
            {
                Debug.LogError("There needs to be one active GameState script on a GameObject in your scene.");
            }
        }

        return m_Singleton;
    }

    public bool LoadEventsCollection(string collectionName)
    {
        GameEventsSaveData loadData = GameEventsLoadSave.Load(collectionName, true);
        if (loadData != null)
        {
            eventCollection = (GameEventsCollection)loadData.mEventsCollection;
            // Load can succeed while its wrapper holds no collection. That case also returns
            // false.
            return eventCollection != null;
        }
        else
        {
            Debug.Log("Couldn't load Events Collection: " + collectionName);
            return false;
        }
    }

    /// <summary>
    /// Returns false when the group or event is not found. True means the coroutine was started,
    /// not that it has finished.
    /// </summary>
    public bool ExecuteEvent(string groupID, string eventID)
    {
        GameEventBase theEvent = eventCollection.FindEvent(groupID, eventID);
        if (theEvent != null)
        {
            StartCoroutine(theEvent.Execute());
            return true;
        }
        return false;
    }

    public bool ExecuteEventGroup(string groupID)
    {
        GameEventGroup theGroup = eventCollection.FindGroup(groupID);
        if (theGroup != null)
        {
            StartCoroutine(ExecuteEventGroup_Internal(theGroup));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each event waits for the previous one to finish. Null entries are skipped.
    /// </summary>
    IEnumerator ExecuteEventGroup_Internal(GameEventGroup theGroup)
    {
        foreach (GameEventBase ge in theGroup.events)
        {
            if (ge != null)
            {
                yield return StartCoroutine(ge.Execute());
            }
        }
    }

}
