/*
 * An immediate-mode GUI editor for a collection of event groups, drawn as three side-by-side
 * panes: the event types that can be added, the groups and their events, and the parameters of
 * whatever is selected. OnDrawGUI is called once per GUI pass and drives the panes, which all read
 * and change the shared selection fields. The static DoGUI* helpers are called from event OnGUI
 * code to draw typed fields. The numeric helpers keep the raw typed text in a static buffer keyed
 * by field title, and SelectEvent clears that buffer when a different event is picked. Save and
 * Load wrap the collection in a GameEventsSaveData and pass it to GameEventsLoadSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class GameEventEditor : ScriptableObject
{
    /// <summary>
    /// Not serialized with this object. CreateNew or Load supplies it, and OnDrawGUI draws nothing
    /// while it is null.
    /// </summary>
    [NonSerialized]
    public GameEventsCollection eventContainer;

    /// <summary>
    /// The list pane only offers events of the selected group, and every change of group clears the
    /// event, so a selected event always sits in the selected group.
    /// </summary>
    private GameEventGroup      selectedEventGroup = null;
    private GameEventBase       selectedEvent = null;

    private Vector2             eventTypesSliderPos = Vector2.zero;
    private Vector2             eventGroupsSliderPos = Vector2.zero;

    /// <summary>
    /// Controls whether the selected group's events are listed under its button. It has no effect
    /// on groups that are not selected.
    /// </summary>
    private bool                selectedGroupExpanded = true;

    /// <summary>
    /// InitializeEventTypes builds the type registry only once, so calling this again is harmless.
    /// </summary>
    public void Init()
    {
        GameEventsCollection.InitializeEventTypes();
    }

    const float                 GUI_EditorWidth = 1024;
    const float                 GUI_EditorHeight = 768;
    const float                 GUI_Editor_EventTypeWidth = 150;
    const float                 GUI_Editor_EventListWidth = 300;
    /// <summary>
    /// The parameters pane gets the width that remains: 1024 - (150 + 300) = 574.
    /// </summary>
    const float                 GUI_Editor_EventParmsWidth = GUI_EditorWidth - (GUI_Editor_EventTypeWidth + GUI_Editor_EventListWidth);

    /// <summary>
    /// The panes sit left to right at x 0–150, 150–450 and 450–1024, each 768 high. The coordinates
    /// are relative to the outer area that OnDrawGUI opens.
    /// </summary>
    static Rect                 GUI_EventTypListRect = new Rect(0, 0, GUI_Editor_EventTypeWidth, GUI_EditorHeight);
    static Rect                 GUI_EventListRect = new Rect(GUI_Editor_EventTypeWidth, 0, GUI_Editor_EventListWidth, GUI_EditorHeight);
    static Rect                 GUI_EventParmsRect = new Rect(GUI_Editor_EventTypeWidth + GUI_Editor_EventListWidth, 0, GUI_Editor_EventParmsWidth, GUI_EditorHeight);

    static Color                selectedEventColor = Color.green;

    /// <summary>
    /// Without a selected group this shows only a prompt. With one, it shows a button per
    /// registered type. A click creates that type, appends it to the group, expands the group and
    /// selects the new event, which runs its OnGUI_Selected hook.
    /// </summary>
    public void OnGUIEventTypes(Rect areaRect)
    {
        GUILayout.BeginArea(areaRect);
        GUI.Box(areaRect, string.Empty);

        if (selectedEventGroup != null)
        {
            GUILayout.Label("Add Event:");

            eventTypesSliderPos = GUILayout.BeginScrollView(eventTypesSliderPos);
            {
                foreach (Type eventType in GameEventsCollection.allEventTypes)
                {
                    if (GUILayout.Button(eventType.ToString()))
                    {
                        GameEventBase newEvent = eventContainer.CreateEvent(eventType, selectedEventGroup);
                        selectedGroupExpanded = true;
                        SelectEvent(newEvent);
                    }
                }
            }
            GUILayout.EndScrollView();
        }
        else
        {
            GUILayout.Label("Select An EventGroup:");
        }
        
        GUILayout.EndArea();
    }

    /// <summary>
    /// The whole editor is drawn 50 pixels below the top. The right pane shows group parameters
    /// when a group but no event is selected, the event's own fields when an event is selected, and
    /// nothing otherwise. Every BeginArea here must meet its EndArea within the same pass.
    /// </summary>
    public void OnDrawGUI()
    {
        if (eventContainer == null)
            return;

        // Fills the static type list lazily, so the types pane has buttons even if Init was never
        // called.
        if (GameEventsCollection.allEventTypes == null)
            Init();

        GUILayout.BeginArea(new Rect(0, 50.0f, GUI_EditorWidth, GUI_EditorHeight));

        OnGUIEventTypes(GUI_EventTypListRect);
        OnGUIEventList(GUI_EventListRect);

        if (selectedEventGroup != null && selectedEvent == null)
        {
            OnGUIEventGroupParms(GUI_EventParmsRect);
        }
        else if (selectedEvent != null)
        {
            GUI.Box(GUI_EventParmsRect, string.Empty);
            GUILayout.BeginArea(GUI_EventParmsRect);

            GUILayout.Label("Event Parameters: " + selectedEvent.GetLabel());
            selectedEvent.OnGUI();
            
            GUILayout.EndArea();
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// Edits the group name in place. That name is the key FindGroup matches at runtime, so
    /// renaming a group changes which groupID finds it.
    /// </summary>
    private void OnGUIEventGroupParms(Rect areaRect)
    {
        GUI.Box(areaRect, string.Empty);
        GUILayout.BeginArea(areaRect);

        GUILayout.Label("Group Parameters: " + selectedEventGroup.groupName);
        {
            GUILayout.BeginHorizontal();
                GUILayout.Label("Group Name");
                selectedEventGroup.groupName = GUILayout.TextField(selectedEventGroup.groupName);
            GUILayout.EndHorizontal();
        }
        GUILayout.EndArea();
    }

    /// <summary>
    /// Clears the event selection because the old event belongs to another group.
    /// </summary>
    void SelectEventGroup(GameEventGroup theGroup)
    {
        selectedEventGroup = theGroup;
        selectedGroupExpanded = true;
        selectedEvent = null;
    }

    /// <summary>
    /// Holds raw field text across GUI passes, keyed by field title, so text that does not parse
    /// yet, such as "1." or "-", survives until the user finishes typing. It is static and shared
    /// by every DoGUI numeric helper, so two fields with the same title share one entry.
    /// </summary>
    static Dictionary<string, string> mStringEditValues = new Dictionary<string, string>();

    /// <summary>
    /// Runs OnGUI_Selected and clears the text buffer only when the event actually changes.
    /// Clicking the already selected event keeps any text still being edited.
    /// </summary>
    void SelectEvent(GameEventBase theEvent)
    {
        if (theEvent != selectedEvent)
        {
            theEvent.OnGUI_Selected();

            mStringEditValues.Clear();
        }
        selectedEvent = theEvent;
    }

    /// <summary>
    /// Draws the group list. Under the selected, expanded group it also draws that group's events,
    /// with move and delete buttons for the selected event.
    /// </summary>
    private void OnGUIEventList(Rect areaRect)
    {
        GUI.Box(areaRect, string.Empty);
        GUILayout.BeginArea(areaRect);
        {
            GUILayout.Label("Events Groups:");

            GUILayout.BeginVertical();
            {
                if (GUILayout.Button("Add"))
                {
                    // New groups are appended, so the last element is the one just created and
                    // becomes the selection.
                    eventContainer.CreateEventGroup("Unnamed Group");
                    SelectEventGroup(eventContainer.eventGroups[eventContainer.eventGroups.Count - 1]);
                    selectedGroupExpanded = true;
                }
            }
            GUILayout.EndVertical();

            eventGroupsSliderPos = GUILayout.BeginScrollView(eventGroupsSliderPos);
            {
                GUILayout.BeginVertical();
                {
                    foreach (GameEventGroup group in eventContainer.eventGroups)
                    {
                        if (group == selectedEventGroup)
                        {
                            // The highlight is set only for this row's button and reset to white
                            // right after it.
                            GUI.color = selectedEventColor;
                        }

                        GUILayout.BeginHorizontal();
                        {
                            // The label shows the name and the event count, e.g. "Combat (3) ".
                            // Clicking the selected group toggles its expansion and drops any
                            // selected event. Clicking another group selects it.
                            if (GUILayout.Button(group.groupName + " (" + group.events.Count + ") ", "box"))
                            {
                                if (selectedEventGroup == group)
                                {
                                    selectedGroupExpanded = !selectedGroupExpanded;
                                    if (selectedEvent != null)
                                    {
                                        selectedEvent = null;
                                    }
                                }
                                else
                                {
                                    SelectEventGroup(group);
                                }
                            }
                            GUI.color = Color.white;

                            // DEL appears only when the group itself, not one of its events, is
                            // selected.
                            if (selectedEventGroup == group && selectedEvent == null)
                            {
                                if (GUILayout.Button("DEL", GUILayout.MaxWidth(50)))
                                {
                                    eventContainer.DeleteEventGroup(selectedEventGroup);
                                    selectedEventGroup = null;
                                    // The break skips the EndHorizontal below, so the horizontal
                                    // group is closed here to keep the layout calls balanced.
                                    GUILayout.EndHorizontal();
                                    break; // <---------------- We're modifying the array we're iterating through, so we'll just get out of here!
                                }
                                GUILayout.Space(50);
                            }
                        }
                        GUILayout.EndHorizontal();
                        

                        if (group == selectedEventGroup && selectedGroupExpanded)
                        {
                            // idx tracks the position of eventItem in group.events, and maxIdx is
                            // the count. For example, with three events and the middle one
                            // selected (idx 1), both arrows appear. Pressing "v" calls
                            // RelocateEvent with index 2, which after removal places the event
                            // last.
                            int idx = 0;
                            int maxIdx = group.events.Count;

                            foreach (GameEventBase eventItem in group.events)
                            {
                                GUILayout.BeginHorizontal();
                                {
                                    GUILayout.Space(50);

                                    if (eventItem == selectedEvent)
                                    {
                                        GUI.color = selectedEventColor;
                                    }

                                    if (GUILayout.Button(eventItem.GetLabel(), "box"))
                                    {
                                        SelectEvent(eventItem);
                                    }
                                    GUI.color = Color.white;

                                    if (eventItem == selectedEvent)
                                    {
                                        if (idx > 0)
                                        {
                                            if (GUILayout.Button("^"))
                                            {
                                                eventContainer.RelocateEvent(eventItem, selectedEventGroup, selectedEventGroup, idx - 1);
                                                GUILayout.EndHorizontal();
                                                // The list was just reordered. Continuing a foreach
                                                // over a List<T> after it changes throws, so the
                                                // loop closes its row and stops.
                                                break;
                                            }
                                        }
                                        if (idx < maxIdx - 1)
                                        {
                                            if (GUILayout.Button("v"))
                                            {
                                                eventContainer.RelocateEvent(eventItem, selectedEventGroup, selectedEventGroup, idx + 1);
                                                GUILayout.EndHorizontal();
                                                break;
                                            }
                                        }

                                        if (GUILayout.Button("[X]"))
                                        {
                                            // Clears the selection so the parameters pane does not
                                            // keep drawing a deleted event.
                                            eventContainer.DeleteEvent(selectedEventGroup, eventItem);
                                            selectedEvent = null;
                                            GUILayout.EndHorizontal();
                                            break;
                                        }
                                        GUILayout.FlexibleSpace();
                                    }
                                    idx++;
                                }
                                GUILayout.EndHorizontal();
                            }
                        }
                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
        }
        GUILayout.EndArea();
    }

    /// <summary>
    /// HideAndDontSave keeps the editor object out of the hierarchy and out of saved scenes.
    /// </summary>
    void OnEnable()
    {
        hideFlags = HideFlags.HideAndDontSave;
    }

    /// <summary>
    /// Starts with a container holding one "Unnamed Group" and no selection.
    /// </summary>
    public void CreateNew()
    {
        eventContainer = GameEventsCollection.CreateContainerInstance();

        selectedEvent = null;
        selectedEventGroup = null;
    }

    public void Save(string filename)
    {
        GameEventsSaveData saveData = new GameEventsSaveData();
        saveData.mEventsCollection = eventContainer;
        // The wrapper only borrows the collection. Its reference is dropped again once the call
        // returns.
        GameEventsLoadSave.Save(filename, saveData, this, true);
        saveData.mEventsCollection = null;
        saveData = null;

        Debug.Log("Saved File: " + filename + " time: " + Time.realtimeSinceStartup);
    }
    /// <summary>
    /// On failure, the current collection and selection are kept and an error is logged.
    /// </summary>
    public void Load(string filename)
    {
        GameEventsSaveData loadData = GameEventsLoadSave.Load(filename, true);
        if (loadData != null)
        {
            // The loaded collection replaces the current one outright, and the old selection is
            // cleared because it points into the replaced data.
            eventContainer = loadData.mEventsCollection;
            selectedEvent = null;
            selectedEventGroup = null;
            Debug.Log("Loaded File: " + filename + " at time: " + Time.realtimeSinceStartup);
        }
        else
        {
            Debug.LogError("Couldn't load: " + filename);
        }
    }

    /// <summary>
    /// One scroll position per picker kind, shared by every call. Two object pickers drawn in the
    /// same pass therefore scroll together.
    /// </summary>
    static Vector2              objectRefSliderPos = Vector2.zero;
    static Vector2              audioRefSliderPos = Vector2.zero;

    /// <summary>
    /// Lists every spawnable id in the asset library as a button and highlights the one equal to
    /// objRef.objectID. A click writes that id into objRef.
    /// </summary>
    public static void DoGUIObjectRef(string title, ref SpawnableObjectReference objRef)
    {
        GUILayout.Label(title);

        SpawnableRef[] refs = GameState.Instance().mAssetLibrary.mSpawnables;

        objectRefSliderPos = GUILayout.BeginScrollView(objectRefSliderPos, GUILayout.Height(200));
        {
            GUILayout.BeginVertical();

            foreach (SpawnableRef spawnRef in refs)
            {
                if (objRef.objectID == spawnRef.id)
                {
                    GUI.color = selectedEventColor;
                }
                if (GUILayout.Button(spawnRef.id, "box", GUILayout.Width(150)))
                {
                    objRef.objectID = spawnRef.id;
                }

                GUI.color = Color.white;
            }
            GUILayout.EndVertical();
        }
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Works like DoGUIObjectRef but for audio clip ids.
    /// </summary>
    public static void DoGUIAudioReference(string title, ref string clipID)
    {
        GUILayout.Label(title);

        AudioRef[] refs = GameState.Instance().mAssetLibrary.mAudioClips;

        audioRefSliderPos = GUILayout.BeginScrollView(audioRefSliderPos, GUILayout.Height(200));
        {
            GUILayout.BeginVertical();

            foreach (AudioRef refItem in refs)
            {
                if (clipID == refItem.id)
                {
                    GUI.color = selectedEventColor;
                }
                // While clipID is empty, the current entry is assigned without a click. An unset
                // clip therefore takes the first id in the list on the first pass.
                if (GUILayout.Button(refItem.id, "box", GUILayout.Width(150)) || clipID == string.Empty)
                {
                    clipID = refItem.id;
                }

                GUI.color = Color.white;
            }
            GUILayout.EndVertical();
        }
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Draws one button per GameObjectType name and shows a name field for NamedObject links.
    /// </summary>
    public static void DoGUIGameObjectLink(string title, ref GameObjectLink link)
    {
        GUILayout.BeginVertical();

        GUILayout.Label(title);

        string[] names = Enum.GetNames(link.type.GetType());
        int idx = 0;
        foreach (string name in names)
        {
            // Compares the value with the name's position. The highlight therefore lines up only
            // when the enum members are numbered 0, 1, 2… in order.
            if ((int)link.type == idx)
            {
                GUI.color = selectedEventColor;
            }
            if (GUILayout.Button(name, "box", GUILayout.Width(150)))
            {
                // Converts the clicked name back to its enum value rather than using its position.
                link.type = (GameObjectType)(int)Enum.Parse(link.type.GetType(), name);
            }

            GUI.color = Color.white;
            idx++;
        }

        // Reserves an empty 200-pixel-wide rect, which widens the column to at least that size.
        GUILayoutUtility.GetRect(new GUIContent(string.Empty), GUIStyle.none, GUILayout.Width(200));

        // Only named links need a name. FindObjectFromLink passes it to GameObject.Find.
        if (link.type == GameObjectType.NamedObject)
        {
            GUILayout.BeginHorizontal();

            GUILayout.Label("Object ID:");
            link.optionalObjectName = GUILayout.TextField(link.optionalObjectName, GUILayout.MinWidth(200));
            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// val holds the position of the chosen name in Enum.GetNames, not the enum value itself.
    /// Callers must convert between the two.
    /// </summary>
    public static void DoGUIEnum(string title, ref int val, Type enumType)
    {
        GUILayout.BeginVertical();
        GUILayout.Label(title);

        string[] names = Enum.GetNames(enumType);
        int idx = 0;
        foreach (string name in names)
        {
            if (val == idx)
            {
                GUI.color = selectedEventColor;
            }
            if (GUILayout.Button(name, "box", GUILayout.Width(150)))
            {
                val = idx;
            }

            GUI.color = Color.white;
            idx++;
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Each component's text is buffered under the title plus "x", "y" or "z", e.g. "Offsetx". Each
    /// pass parses the text kept from the last pass, so a keystroke reaches val one pass later.
    /// </summary>
    public static void DoGUIVector(string title, ref Vector3Serialized val)
    {
        GUILayout.Label(title);

        GUILayout.BeginHorizontal();

        string xID = title + "x";
        string yID = title + "y";
        string zID = title + "z";
        // On first draw, the buffer is seeded with the current values as text.
        string xVal = GetPropertyStringValue(xID, val.x.ToString());
        string yVal = GetPropertyStringValue(yID, val.y.ToString());
        string zVal = GetPropertyStringValue(zID, val.z.ToString());

        // The parse short-circuits. If x fails, y and z are not read. Any failure zeroes all three
        // components and draws the fields red, while the bad text stays so the user can correct
        // it.
        if (!float.TryParse(xVal, out val.x) || !float.TryParse(yVal, out val.y) || !float.TryParse(zVal, out val.z))
        {
            val.x = 0;
            val.y = 0;
            val.z = 0;

            GUI.color = Color.red;
        }

        SetPropertyStringValue(xID, GUILayout.TextField(xVal, GUILayout.Width(40)));
        SetPropertyStringValue(yID, GUILayout.TextField(yVal, GUILayout.Width(40)));
        SetPropertyStringValue(zID, GUILayout.TextField(zVal, GUILayout.Width(40)));

        GUI.color = Color.white;

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// The swatch is a box tinted with the current colour. The four sliders edit r, g, b and a in
    /// the 0–1 range directly, with no text buffer.
    /// </summary>
    public static void DoGUIColor(string title, ref Color val)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(title, new GUILayoutOption[] { });
        GUI.color = val;
        GUILayout.Box(string.Empty, new GUILayoutOption[] { GUILayout.Width(50f) });
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("R", new GUILayoutOption[] { });
        val.r = GUILayout.HorizontalSlider(val.r, 0f, 1f, new GUILayoutOption[] { GUILayout.Width(150f) });
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("G", new GUILayoutOption[] { });
        val.g = GUILayout.HorizontalSlider(val.g, 0f, 1f, new GUILayoutOption[] { GUILayout.Width(150f) });
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("B", new GUILayoutOption[] { });
        val.b = GUILayout.HorizontalSlider(val.b, 0f, 1f, new GUILayoutOption[] { GUILayout.Width(150f) });
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("A", new GUILayoutOption[] { });
        val.a = GUILayout.HorizontalSlider(val.a, 0f, 1f, new GUILayoutOption[] { GUILayout.Width(150f) });
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Parses the buffered text, which follows the current culture's number format. Text that
    /// fails, e.g. "" or "2.5x", sets val to 0 and turns the field red until corrected.
    /// </summary>
    public static void DoGUIFloat(string title, ref float val)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(title);
        string result = GetPropertyStringValue(title, val.ToString());
        if (!float.TryParse(result, out val))
        {
            GUI.color = Color.red;
            val = 0;
        }
        result = GUILayout.TextField(result, GUILayout.Width(50));
        // Stores what the user typed this pass. It is parsed into val on the next pass.
        SetPropertyStringValue(title, result.ToString());
        GUI.color = Color.white;

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Works like DoGUIFloat with int.TryParse, so "3.5" counts as invalid and yields 0.
    /// </summary>
    public static void DoGUIInt(string title, ref int val)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(title);
        string result = GetPropertyStringValue(title, val.ToString());
        if (!int.TryParse(result, out val))
        {
            GUI.color = Color.red;
            val = 0;
        }
        result = GUILayout.TextField(result, GUILayout.Width(50));
        SetPropertyStringValue(title, result.ToString());
        GUI.color = Color.white;

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    public static void DoGUIBool(string title, ref bool val)
    {
        GUILayout.BeginHorizontal();

        // The toggle edits val directly, with no text buffer.
        val = GUILayout.Toggle(val, title);

        GUILayout.EndHorizontal();
    }

    public static void DoGUIString(string title, ref string val)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(title);
        // Writes straight back to val, since any text is a valid string.
        val = GUILayout.TextField(val, GUILayout.MinWidth(100));
        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Returns the buffered text, or stores and returns defaultValue the first time a key is seen.
    /// Later changes to the real value from elsewhere are not shown until the buffer is cleared by
    /// selecting another event.
    /// </summary>
    public static string GetPropertyStringValue(string propertyName, string defaultValue)
    {
        if (mStringEditValues.ContainsKey(propertyName))
        {
            return mStringEditValues[propertyName];
        }
        else
        {
            mStringEditValues.Add(propertyName, defaultValue);
            return defaultValue;
        }
    }
    /// <summary>
    /// Inserts or overwrites the entry for propertyName.
    /// </summary>
    public static void SetPropertyStringValue(string propertyName, string val)
    {
        if (mStringEditValues.ContainsKey(propertyName))
        {
            mStringEditValues[propertyName] = val;
        }
        else
        {
            mStringEditValues.Add(propertyName, val);
        }
    }


}
