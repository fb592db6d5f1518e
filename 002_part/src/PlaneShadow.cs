using UnityEngine;

/// <summary>
/// A flat shadow of an object, cast by theLight onto the shadow plane and seen through cam; the
/// spawn manager fills these in. The shadow is only drawn: the game's own shadow test is a
/// raycast, and nothing else reads it.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public Camera cam;
	public Light theLight;
	public Transform plane;
	public Renderer objToProjectRenderer;

	public bool IsSetup
	{
		get { return cam && theLight && plane; }
	}

	public void SetEnabled(bool isEnabled)
	{
		enabled = isEnabled;
	}
}
