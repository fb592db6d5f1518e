/*
 * Defines scripted game events. Each is a serializable class whose public fields are stored as XML
 * attributes or elements, edited through an OnGUI panel built from GameEventEditor calls, and run
 * as a coroutine by Execute. Events find scene objects through GameObjectLink fields resolved by
 * GameEventBase.FindObjectFromLink, and reach shared state through the GameState and
 * GameEventStateManager singletons. The drop and move events attach a helper component to their
 * object, start its motion, then poll it once per fixed step until it stops, so their Execute
 * coroutines end only when the motion does.
 */
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Moves its object under gravity alone, without a Rigidbody, integrating the position itself once
/// per fixed step until the object reaches or passes y = 0. GE_DropObject polls the bMoving flag to
/// know when the drop is over.
/// </summary>
public class DropObjectHelper : MonoBehaviour
{
    private bool bMoving = false;
    private Vector3 mVelocity;

    public void DoDrop(GE_DropObject parameters)
    {
        // Each drop starts from rest unless it inherits its parent's velocity.
        mVelocity = Vector3.zero;
        // Do we need to inheret velocity from our parent?
        if (parameters.addParentVelocityFactor > 0.0f && transform.parent)
        {
            // The parent's MoveObjectHelper velocity, scaled by the factor, becomes the starting
            // velocity. For example, a parent moving at (0,0,20) with factor 0.5 drops the object
            // at (0,0,10). A parent without that helper leaves the velocity at zero.
            MoveObjectHelper moh = transform.parent.GetComponent<MoveObjectHelper>();
            if (moh != null)
                mVelocity = moh.mVelocity * parameters.addParentVelocityFactor;
        }
        
        // Unparenting has to come after the velocity lookup above, because that lookup needs
        // transform.parent. Once detached, the object no longer follows its parent's transform,
        // and only the coroutine moves it.
        transform.parent = null; // unparent
        // Starting by string name lets a repeated drop first stop the loop that is running, so two
        // loops never add gravity to the same object at once.
        StopCoroutine("DoDrop_Internal");
        StartCoroutine("DoDrop_Internal", parameters);
    }

    /// <summary>
    /// Updates the velocity first, then moves the position by the new velocity. With gravity
    /// (0,-9.81,0), a scale of 1 and a fixed step of 0.02 s, the first pass gives velocity y =
    /// -0.1962 and lowers the object by 0.003924.
    /// </summary>
    IEnumerator DoDrop_Internal(GE_DropObject parameters)
    {
        bMoving = true;
        while (true)
        {
            Vector3 accelDue2Gravity = Physics.gravity * parameters.gravityScale;
            mVelocity = mVelocity + accelDue2Gravity * Time.fixedDeltaTime;            
            transform.position = transform.position + mVelocity * Time.fixedDeltaTime;

            // The object stops wherever the step that crossed the ground leaves it, at or below y
            // = 0, and its position is not clamped. An object that starts at or below zero stops
            // after a single step, without yielding.
            if (transform.position.y <= 0)
                break;

            // Waiting for the fixed update gives one integration step per fixed step, which
            // matches the use of Time.fixedDeltaTime above.
            yield return new WaitForFixedUpdate();
        }
        bMoving = false;
    }

    public bool IsMoving()
    {
        return bMoving;
    }
}

[System.Serializable]
public class GE_CameraShake : GameEventBase
{
    [XmlAttribute("initialDistance")]
    public float initialDistance = 0.0f;

    [XmlAttribute("numShakes")]
    public int numShakes = 1;

    /// <summary>
    /// These Vector3Serialized fields carry no XmlAttribute, so they serialize as child elements
    /// rather than attributes.
    /// </summary>
    public Vector3Serialized positionExtents = new Vector3Serialized();
    public Vector3Serialized rotationExtents = new Vector3Serialized();

    [XmlAttribute("speed")]
    public float speed = 1.0f;

    [XmlAttribute("decay")]
    public float decay = 0.5f;

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Camera Shake Parameters", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIInt("Number of shakes", ref numShakes);
        GameEventEditor.DoGUIVector("Shake Movement Extents", ref positionExtents);
        GameEventEditor.DoGUIFloat("Initial Shake Distance (applies to Movement):", ref initialDistance);
        GameEventEditor.DoGUIVector("Shake Rotation Extents", ref rotationExtents);
        GameEventEditor.DoGUIFloat("Speed Multiplier", ref speed);
        GameEventEditor.DoGUIFloat("Decay (0-1, larger values decay faster):", ref decay);
    }

    /// <summary>
    /// Waits for the end of the current frame before calling Shake, converting the stored extents
    /// with ToVector, then yields once more and ends.
    /// </summary>
    public override IEnumerator Execute()
    {
        yield return new WaitForEndOfFrame();
        ThinksquirrelSoftware.Utilities.CameraShake.Shake(
            numShakes, positionExtents.ToVector(), rotationExtents.ToVector(), initialDistance, speed, decay, 0f, true);
        yield return null;
    }
}

[System.Serializable]
public class GE_Delay : GameEventBase
{
    [XmlAttribute("delayTime")]
    public float delayTime = 0.0f;

    /// <summary>
    /// WaitForSeconds counts scaled game time, so the delay stretches or pauses with
    /// Time.timeScale.
    /// </summary>
    public override IEnumerator Execute()
    {
        yield return new WaitForSeconds(delayTime);
    }

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Delay Parameters:", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIFloat("Delay Time(Seconds): ", ref delayTime);
    }
}

[System.Serializable]
public class GE_Destroy : GameEventBase
{
    public GameObjectLink objectToDelete = new GameObjectLink();

    public override IEnumerator Execute()
    {
        // The object is unregistered from GameState while it still exists. It is then destroyed at
        // once with DestroyImmediate, not at the end of the frame, so it is already gone before
        // this coroutine yields.
        GameObject goHandle = GameEventBase.FindObjectFromLink(objectToDelete);
        // Unity's boolean test on a GameObject is false both for null and for an object that has
        // already been destroyed, so both cases take the log branch.
        if (goHandle)
        {
            GameState.Instance().UnregisterTempObject(goHandle);
            GameObject.DestroyImmediate(goHandle);
        }
        else
        {
            Debug.Log("GE_Destroy passed null object");
        }

        yield return null;
    }

    public override void OnGUI()
    {
        base.OnGUI();

        GameEventEditor.DoGUIGameObjectLink("Object To Delete:", ref objectToDelete);
    }
}

[System.Serializable]
public class GE_DropObject : GameEventBase
{
    public GameObjectLink objectToDrop = new GameObjectLink();
    [XmlAttribute("gravityScale")]
    public float gravityScale = 1.0f;
    [XmlAttribute("addParentVelocityFactor")]
    public float addParentVelocityFactor = 1.0f;

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Drop Parameters", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIGameObjectLink("Object To Drop:", ref objectToDrop);
        GameEventEditor.DoGUIFloat("Inheret Parent Velocity Factor", ref addParentVelocityFactor);
        GameEventEditor.DoGUIFloat("Gravity Scale", ref gravityScale);
    }

    public override IEnumerator Execute()
    {
        GameObject objToDrop = GameEventBase.FindObjectFromLink(objectToDrop);
        if (objToDrop)
        {
            // An existing DropObjectHelper is reused, so a second drop on the same object restarts
            // its motion through DoDrop instead of running alongside it.
            DropObjectHelper doh = objToDrop.GetComponent<DropObjectHelper>();
            if (doh == null)
            {
                doh = objToDrop.AddComponent<DropObjectHelper>();
            }

            // The whole event is passed as the parameters, so the helper reads gravityScale and
            // addParentVelocityFactor from it. StartCoroutine runs DoDrop_Internal up to its first
            // yield before DoDrop returns, so IsMoving is already true here. The exception is an
            // object at or below y = 0, which stops without yielding and lets this event end at
            // once.
            doh.DoDrop(this);
            while (doh.IsMoving())
            {
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            Debug.LogError("GE_DropObject couldn't find object!");
        }

        yield return null;
    }
}
[System.Serializable]
public class GE_ExecuteEvent : GameEventBase
{
    [XmlAttribute("groupName")]
    public string groupName = string.Empty;
    [XmlAttribute("specificEventID")]
    public string specificEventID = string.Empty;

    public override void OnGUI()
    {
        base.OnGUI();
        GUILayout.Box("Event Parameters", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });

        GameEventEditor.DoGUIString("Group Name: ", ref groupName);
        GameEventEditor.DoGUIString("Specific Event ID (optional):", ref specificEventID);
    }

    public override IEnumerator Execute()
    {
        // An empty group name is logged as an error. With a group name but no event ID the whole
        // group runs; otherwise only the named event in that group runs.
        if (groupName != string.Empty)
        {
            if (specificEventID == string.Empty)
            {
                GameEventStateManager.Instance().ExecuteEventGroup(groupName);
            }
            else
            {
                GameEventStateManager.Instance().ExecuteEvent(groupName, specificEventID);
            }
        }
        else
        {
            Debug.LogError("GE_ExecuteEventGroup had no supplied groupName");
        }

        yield return null;
    }
}
/// <summary>
/// Settings handed as one object to MoveObjectHelper.DoMovement. The fields marked XmlAttribute,
/// including the enums (which serialize by name), are stored as attributes, while offset has no
/// attribute and is stored as a child element.
/// </summary>
[System.Serializable]
public class MoveObjectParameters
{
    [XmlAttribute("moveType")]
    public MoveObjectType moveType = new MoveObjectType();
    [XmlAttribute("Interpolate_Time")]
    public float Interpolate_Time;
    [XmlAttribute("Acceleration")]
    public float Acceleration;
    [XmlAttribute("Accelerate_MaxSpeed")]
    public float Accelerate_MaxSpeed;
    public Vector3Serialized offset = new Vector3Serialized();
    [XmlAttribute("targetOffsetSpace")]
    public OffsetSpace targetOffsetSpace = new OffsetSpace();
    [XmlAttribute("faceMovementDirection")]
    public bool faceMovementDirection = true;
}

[System.Serializable]
public class GE_MoveObject : GameEventBase
{
    public GameObjectLink objectToMove = new GameObjectLink();
    public GameObjectLink targetObject = new GameObjectLink();
    public MoveObjectParameters moveParms = new MoveObjectParameters();

    public override IEnumerator Execute()
    {
        // Only the object to move is required. A missing target is passed on as null, a case
        // CalcTargetPos handles by using the offset as a world position.
        GameObject objToMove = GameEventBase.FindObjectFromLink(objectToMove);
        GameObject targetObj = GameEventBase.FindObjectFromLink(targetObject);

        if (objToMove == null)
        {
            Debug.LogError("GE_MoveObject couldn't find object: " + targetObj);
            yield break;
        }

        // The helper is reused if present, and the loop below polls IsMoving once per fixed step,
        // so Execute ends only when the helper reports that the move has finished.
        MoveObjectHelper moveObjComp = objToMove.GetComponent<MoveObjectHelper>();
        if (moveObjComp == null)
            moveObjComp = objToMove.AddComponent<MoveObjectHelper>();

        moveObjComp.DoMovement(targetObj, moveParms);
        while (moveObjComp.IsMoving())
        {
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Local space rotates the offset by the target's rotation through TransformDirection, which
    /// ignores scale; any other space adds the offset unchanged. For example, a target at (10,0,0)
    /// turned 90 degrees about Y, with offset (0,0,1), gives (11,0,0) in Local and (10,0,1)
    /// otherwise. With no target the result is just (0,0,1).
    /// </summary>
    public static Vector3 CalcTargetPos(GameObject targetObj, Vector3 offset, OffsetSpace targetOffsetSpace)
    {
        if (targetObj)
        {
            if (targetOffsetSpace == OffsetSpace.Local)
            {
                return targetObj.transform.position + targetObj.transform.TransformDirection(offset);
            }
            else
            {
                return targetObj.transform.position + offset; // non-local spaces use world math.
            }
        }
        else
            return offset;
    }

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Movement Parameters", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIGameObjectLink("Object To Move:", ref objectToMove);
        GameEventEditor.DoGUIGameObjectLink("Target Object", ref targetObject);
        GameEventEditor.DoGUIVector("Offset:", ref moveParms.offset);
        // DoGUIEnum edits an int by reference, so each enum is copied to an int, edited, and cast
        // back. The cast-back assignment is what stores the choice.
        int offsetSpace = (int)moveParms.targetOffsetSpace;
        GameEventEditor.DoGUIEnum("Offset Space (assumed to be 'world' if there is no target object):", ref offsetSpace, typeof(OffsetSpace));
        moveParms.targetOffsetSpace = (OffsetSpace)offsetSpace;
        GameEventEditor.DoGUIBool("Face Movement Direction: ", ref moveParms.faceMovementDirection);
        int moveType = (int)moveParms.moveType;
        GameEventEditor.DoGUIEnum("Move Type:", ref moveType, typeof(MoveObjectType));
        moveParms.moveType = (MoveObjectType)moveType;
        GameEventEditor.DoGUIFloat("Interpolate Time ('Interpolate' mode only):", ref moveParms.Interpolate_Time);
        GameEventEditor.DoGUIFloat("Acceleration ('Accelerate' mode only):", ref moveParms.Acceleration);
        GameEventEditor.DoGUIFloat("Max Speed ('Accelerate' mode only):", ref moveParms.Accelerate_MaxSpeed);
    }
}
[System.Serializable]
public class GE_PlayAudio : GameEventBase 
{
    [XmlAttribute("loop")]
    public bool loop;
    public GameObjectLink sourceObject = new GameObjectLink(GameObjectType.MainCamera, string.Empty);
    [XmlAttribute("audioReferenceName")]
    public string audioReferenceName = string.Empty;
    [XmlAttribute("volume")]
    public float volume = 1.0f;

    public override IEnumerator Execute()
    {
        // The clip is looked up by name in GameState's asset library, which returns null for an
        // unknown name, so a bad name only logs an error.
        AudioClip clip = GameState.Instance().mAssetLibrary.FindAudioClip(audioReferenceName);
        if (clip)
        {
            GameObject relativeTo = GameEventBase.FindObjectFromLink(sourceObject);
            if (relativeTo)
            {
                // The source object's AudioSource is reused, or one is added if it has none. By
                // default sourceObject links to the main camera.
                AudioSource s = relativeTo.audio;
                if (!s)
                {
                    s = relativeTo.AddComponent<AudioSource>();
                }

                // The loop branch assigns the clip and volume to the source and plays it,
                // replacing whatever that source was playing. The other branch uses PlayOneShot,
                // which leaves the source's own clip alone, and also passes the clip to the
                // player's music generator.
                if (loop)
                {
                    s.clip = clip;
                    s.volume = volume;
                    s.Play();
                }
                else
                {
                    s.PlayOneShot(clip, volume);
                    GameState.Instance().mPlayer.MusicGenerator().PlayOneShotFX(clip, s, volume);
                }
            }
            else            
            {
                Debug.Log("GE_PlayAudio couldn't find source object: " + sourceObject.type);
            }
        }
        else
        {
            Debug.LogError("Couldn't find audio clip: " + audioReferenceName);
        }

        yield break;
    }

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Audio Parameters:", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIAudioReference("Clip:", ref audioReferenceName);
        GameEventEditor.DoGUIGameObjectLink("Source Object: ", ref sourceObject);
        GameEventEditor.DoGUIBool("Loop:", ref loop);
        GameEventEditor.DoGUIFloat("Volume:", ref volume);
    }
}
[System.Serializable]
public class GE_ScreenFade : GameEventBase
{
    [XmlAttribute("transitionTime")]
    public float transitionTime = 0.5f;
    public Color targetColor = new Color(1f,1f,1f,1f);
    [XmlAttribute("attachToRelativeObj")]
    public bool attachToRelativeObj = true;

    public override IEnumerator Execute()
    {
        // Nothing happens when there is no player. The fade starts from the HUD's current fade
        // color, so a new fade continues from whatever tint is showing. Execute ends at once and
        // does not wait out transitionTime.
        Player player = GameState.Instance().mPlayer;
        if (player != null)
        {
            RaceTheSunHUD hud = player.GetComponent<RaceTheSunHUD>();
            Color startColor = hud.mFadeColor;
            hud.DoScreenFade(startColor, targetColor, transitionTime);
        }
        yield break;
    }

    public override void OnGUI()
    {
        base.OnGUI();

        GUILayout.Box("Fade Parameters:", new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
        GameEventEditor.DoGUIColor("Target Color:", ref targetColor);
        GameEventEditor.DoGUIFloat("Transition Time:", ref transitionTime);
    }
}
